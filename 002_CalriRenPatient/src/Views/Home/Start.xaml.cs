/*
 * Builds the Start view by loading its markup, and has no other logic.
 */
namespace CalriRen.Patient.Views.Home
{
    public partial class Start
    {
        public Start()
        {
            InitializeComponent();
        }
    }
}
