/*
 * Code-behind of a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace CalriRen.WPF.Views.Profile
{
    public partial class Profile : UserControl
    {
        public Profile()
        {
            InitializeComponent();
        }
    }
}
