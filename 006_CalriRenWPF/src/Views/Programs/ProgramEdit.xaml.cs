/*
 * Code-behind of a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace CalriRen.WPF.Views.Programs
{
    public partial class ProgramEdit : UserControl
    {
        public ProgramEdit()
        {
            InitializeComponent();
        }
    }
}
