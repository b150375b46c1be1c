/*
 * Partial user control; the constructor loads its XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace CalriRen.WPF.Views.Home
{
    public partial class Start : UserControl
    {
        public Start()
        {
            InitializeComponent();
        }
    }
}
