using System.Windows;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.WPF.Models.User;


namespace CalriRen.WPF.Controllers
{
    /// <summary>
    /// UserController
    /// </summary>
    public class UserController : Controller
    {
        /// <summary>
        /// Opens the login
        /// </summary>
        public ActionResult Login()
        {
            // Login is modal at ViewLevel.Normal with global scope.
            return ViewModal(new LoginViewModel(), ViewLevel.Normal, ViewScope.Global);
        }

        /// <summary>
        /// Opens the data control
        /// </summary>
        public ActionResult DataControl()
        {
            // Not kept in navigation history.
            return View(new DataControlViewModel(), keepHistory: false);
        }
    }
}
