/*
 * Partial user control; the constructor loads its XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace CalriRen.WPF.Views.Notes
{
    public partial class ClientNoteAdd : UserControl
    {
        public ClientNoteAdd()
        {
            InitializeComponent();
        }
    }
}
