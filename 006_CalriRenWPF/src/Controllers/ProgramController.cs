/*
 * Opens the program editor from a client program model as a view kept out of navigation history.
 */
using CODE.Framework.Wpf.Mvvm;
using CalriRen.WPF.Models.Clients;
using CalriRen.WPF.Models.Home;
using CalriRen.WPF.Models.Program;


namespace CalriRen.WPF.Controllers
{
    /// <summary>
    /// ProgramController
    /// </summary>
    public class ProgramController : Controller
    {
        /// <summary>
        /// Opens a program for editing
        /// </summary>
        public ActionResult ProgramEdit(ClientProgramViewModel parent)
        {
            // Flags an edit page as open on the shared start model first.
            StartViewModel.Current.EditPageOpen = true;
            return View(new ProgramEditViewModel(parent), keepHistory: false);
        }
    }
}
