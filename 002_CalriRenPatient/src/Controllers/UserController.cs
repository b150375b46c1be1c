/*
 * Opens user dialogs as modal views: a fresh login dialog, and a profile dialog built for the
 * given client that is shown at critical view level.
 */
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Patient.Models.User;
using CalriRen.Services.Contracts;

namespace CalriRen.Patient.Controllers
{
    public class UserController : Controller
    {
        public ActionResult Login()
        {
            return ViewModal(new LoginViewModel());
        }

        public ActionResult Profile(ClientInformation client)
        {
            return ViewModal(new ProfileViewModel(client), level: ViewLevel.Critical);
        }
    }
}
