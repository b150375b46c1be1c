using System.Windows;
using System.Windows.Controls;
using CalriRen.Patient.Models.User;

namespace CalriRen.Patient.Views.User
{
    public partial class Login
    {
        public Login()
        {
            InitializeComponent();
        }

        // A PasswordBox cannot be bound, so its text is handed to the model here.
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginViewModel model) model.Password = ((PasswordBox)sender).Password;
        }
    }
}
