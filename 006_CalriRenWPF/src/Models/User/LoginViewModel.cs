using System;
using System.Security.Principal;
using CODE.Framework.Wpf.Mvvm;

namespace CalriRen.WPF.Models.User
{
    /// <summary>
    /// Login prompt, as in the patient app: Login makes the user name the thread principal, closes the
    /// prompt and loads the shell's actions; Cancel ends the application.
    /// </summary>
    public class LoginViewModel : ViewModel
    {
        public LoginViewModel()
        {
            Actions.Add(new ViewAction("Login", false, Login));
            Actions.Add(new ApplicationShutdownViewAction("Cancel"));
        }

        public string UserName { get; set; }
        public string Password { get; set; }

        private void Login(IViewAction action, object parameter)
        {
            AppDomain.CurrentDomain.SetThreadPrincipal(new GenericPrincipal(new GenericIdentity(UserName ?? string.Empty, "Custom"), new string[0]));
            Controller.CloseViewForModel(this);
            Home.StartViewModel.Current.LoadActions();
        }
    }
}
