// Stand-in for CODE.Framework.Wpf.Mvvm (not served here): ApplicationEx, the application class 002's App.xaml derives from.
using System.Windows;

namespace CODE.Framework.Wpf.Mvvm
{
    /// <summary>
    /// WPF application that ends when its main window (the shell) closes.
    /// </summary>
    public class ApplicationEx : Application
    {
        public ApplicationEx()
        {
            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }
    }
}
