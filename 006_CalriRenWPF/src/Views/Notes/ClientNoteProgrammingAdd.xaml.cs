/*
 * Partial user control whose constructor only runs InitializeComponent to load its XAML.
 */
using System.Windows.Controls;

namespace CalriRen.WPF.Views.Notes
{
    public partial class ClientNoteProgrammingAdd : UserControl
    {
        public ClientNoteProgrammingAdd()
        {
            InitializeComponent();
        }
    }
}
