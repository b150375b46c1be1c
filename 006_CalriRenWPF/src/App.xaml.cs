using CODE.Framework.Services.Client;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using System.Windows;

namespace CalriRen.WPF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : CODE.Framework.Wpf.Mvvm.ApplicationEx
    {
        public App()
        {
            Startup += ApplicationStartup;
        }

        /// <summary>
        /// Hosts the three services in-process, opens the shell and loads its actions (which check write
        /// access and initialise the database).
        /// </summary>
        void ApplicationStartup(object sender, StartupEventArgs e)
        {
            ServiceGardenLocal.AddServiceHost(typeof(CalriRenService), typeof(ICalriRenService));
            ServiceGardenLocal.AddServiceHost(typeof(ReportService), typeof(IReportService));
            ServiceGardenLocal.AddServiceHost(typeof(ProtocolImportExportService), typeof(IProtocolImportExportService));

            CODE.Framework.Wpf.Mvvm.Controller.Action("Home", "Start");

            Models.Home.StartViewModel.Current.LoadActions();
        }
    }
}
