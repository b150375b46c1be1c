using System;
using System.Security.Principal;
using System.Windows;


namespace CalriRen.Patient.Models.User
{
    public class LoginViewModel : CODE.Framework.Wpf.Mvvm.ViewModel
    {
        public LoginViewModel()
        {
            Actions.Add(new CODE.Framework.Wpf.Mvvm.ViewAction("Login", false, Login));

            // Cancel shuts the whole application down rather than only closing the dialog.
            Actions.Add(new CODE.Framework.Wpf.Mvvm.ApplicationShutdownViewAction("Cancel"));
        }
        public string UserName { get; set; }
        public string Password { get; set; }

        private void Login(CODE.Framework.Wpf.Mvvm.IViewAction action, object parameter)
        {
            // AppDomain.SetThreadPrincipal throws PolicyException once a default principal has
            // been set for the domain, so this can succeed only once per run.
            AppDomain.CurrentDomain.SetThreadPrincipal(new CODEFrameworkPrincipal(new CODEFrameworkUser(UserName)));
            // The principal is set before the dialog closes and the start view reloads its
            // actions.
            CODE.Framework.Wpf.Mvvm.Controller.CloseViewForModel(this);
            Models.Home.StartViewModel.Current.LoadActions();
        }
    }
    /// <summary>
    /// Defines a sample user for demonstration purposes
    /// </summary>
    public class CODEFrameworkUser : IIdentity
    {
        /// <summary>
        /// Defined a user for the framework
        /// </summary>
        /// <param name="username">User name</param>
        public CODEFrameworkUser(string username)
        {
            Name = username;
            AuthenticationType = "Custom";
            // Every identity made here reports itself authenticated, whatever the name, including
            // null or empty.
            IsAuthenticated = true;
        }

        /// <summary>
        /// User Name
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Authentication Type
        /// </summary>
        public string AuthenticationType { get; private set; }
        /// <summary>
        /// Whether or not the user has been authenticated
        /// </summary>
        public bool IsAuthenticated { get; private set; }
    }

    /// <summary>
    /// Provides a principal for the demo user to be used within the framework
    /// </summary>
    public class CODEFrameworkPrincipal : IPrincipal
    {
        /// <summary>
        /// Instantiates a principal
        /// </summary>
        /// <param name="user">User to be associated with the principal</param>
        public CODEFrameworkPrincipal(CODEFrameworkUser user)
        {
            // Stores the given user as is; a null user leaves Identity null.
            Identity = user;
        }

        /// <summary>
        /// Checks whether or not a user is in a given role
        /// </summary>
        /// <param name="role">Role to check for</param>
        /// <returns>true if the user is in the specified role</returns>
        public bool IsInRole(string role)
        {
            // Every role check fails for this principal.
            return false;
        }

        /// <summary>
        /// Identity object describing the user
        /// </summary>
        public IIdentity Identity { get; private set; }
    }
}
