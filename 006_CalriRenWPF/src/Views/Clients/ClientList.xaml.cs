/*
 * Partial user control; the constructor loads its XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace CalriRen.WPF.Views.Clients
{
    public partial class ClientList : UserControl
    {
        public ClientList()
        {
            InitializeComponent();
        }
    }
}
