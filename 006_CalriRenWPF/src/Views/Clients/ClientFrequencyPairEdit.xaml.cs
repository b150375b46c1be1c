/*
 * Partial user control whose constructor only runs InitializeComponent to load its XAML.
 */
using System.Windows.Controls;

namespace CalriRen.WPF.Views.Clients
{
    public partial class ClientFrequencyPairEdit : UserControl
    {
        public ClientFrequencyPairEdit()
        {
            InitializeComponent();
        }
    }
}
