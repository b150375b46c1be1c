using CODE.Framework.Wpf.Mvvm;
using CalriRen.WPF.Models.Profile;

namespace CalriRen.WPF.Controllers
{
    /// <summary>
    /// ProfileController
    /// </summary>
    public class ProfileController : Controller
    {
        /// <summary>
        /// Opens the profile, or activates it if already open
        /// </summary>
        public ActionResult Profile()
        {
            // Reuses an already open profile so that this action opens at most one.
            var openProfile = GetOpenModel<ProfileViewModel>();
            return openProfile == null ? View(new ProfileViewModel(), keepHistory: false) : ActivateView(openProfile);
        }
    }
}
