/*
 * Partial user control whose constructor only runs InitializeComponent to load its XAML.
 */
using System.Windows.Controls;

namespace CalriRen.WPF.Views.Messages
{
    public partial class CopiedFrequenciesDialog : UserControl
    {
        public CopiedFrequenciesDialog()
        {
            InitializeComponent();
        }
    }
}
