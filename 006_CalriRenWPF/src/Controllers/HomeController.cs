using CODE.Framework.Wpf.Mvvm;
using CalriRen.WPF.Models.Home;

namespace CalriRen.WPF.Controllers
{
    /// <summary>
    /// HomeController
    /// </summary>
    public class HomeController : Controller
    {
        /// <summary>
        /// Opens the application shell.
        /// </summary>
        public ActionResult Start()
        {
            // Current is read after the new StartViewModel is built; a null AppName becomes an
            // empty title.
            return Shell(new StartViewModel(), StartViewModel.Current.AppName ?? "");
        }
    }
}
