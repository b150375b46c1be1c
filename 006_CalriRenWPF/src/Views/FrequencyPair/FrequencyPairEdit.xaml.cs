/*
 * Partial user control whose constructor only runs InitializeComponent to load its XAML.
 */
using System.Windows.Controls;

namespace CalriRen.WPF.Views.FrequencyPair
{
    public partial class FrequencyPairEdit : UserControl
    {
        public FrequencyPairEdit()
        {
            InitializeComponent();
        }
    }
}
