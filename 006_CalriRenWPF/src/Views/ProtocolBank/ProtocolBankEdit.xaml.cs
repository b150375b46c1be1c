/*
 * Code-behind of a WPF user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace CalriRen.WPF.Views.ProtocolBank
{
    public partial class ProtocolBankEdit : UserControl
    {
        public ProtocolBankEdit()
        {
            InitializeComponent();
        }
    }
}
