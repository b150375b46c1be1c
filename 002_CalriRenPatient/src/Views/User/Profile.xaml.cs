/*
 * Builds the Profile view by loading its markup, and has no other logic.
 */
namespace CalriRen.Patient.Views.User
{
    public partial class Profile
    {
        public Profile()
        {
            InitializeComponent();
        }
    }
}
