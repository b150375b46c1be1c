/*
 * Partial user control whose constructor only runs InitializeComponent to load its XAML.
 */
using System.Windows.Controls;

namespace CalriRen.WPF.Views.ClientDevice
{
    public partial class ClientDeviceEdit : UserControl
    {
        public ClientDeviceEdit()
        {
            InitializeComponent();
        }
    }
}
