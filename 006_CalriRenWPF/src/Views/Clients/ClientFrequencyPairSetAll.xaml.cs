/*
 * Partial user control whose constructor only runs InitializeComponent to load its XAML.
 */
using System.Windows.Controls;

namespace CalriRen.WPF.Views.Clients
{
    public partial class ClientFrequencyPairSetAll : UserControl
    {
        public ClientFrequencyPairSetAll()
        {
            InitializeComponent();
        }
    }
}
