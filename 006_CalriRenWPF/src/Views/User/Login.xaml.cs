/*
 * Code-behind of a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace CalriRen.WPF.Views.User
{
    public partial class Login : UserControl
    {
        public Login()
        {
            InitializeComponent();
        }
    }
}
