/*
 * Starts the application by showing a new start view model as the shell, titled with the current
 * app name and version joined by a dash.
 */
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Patient.Models.Home;
using System.Windows;
using CalriRen.Services.Contracts;

namespace CalriRen.Patient.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Start()
        {
            return Shell(new StartViewModel(), StartViewModel.Current.AppName + " - " + StartViewModel.Current.Version);
        }
    }
}
