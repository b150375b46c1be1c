using CODE.Framework.Core.Utilities;
using CODE.Framework.Services.Client;
using CalriRen.Patient.Models.Home;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;

namespace CalriRen.Patient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : CODE.Framework.Wpf.Mvvm.ApplicationEx
    {
        /// <summary>
        /// Static so the named mutex stays referenced for the whole life of the process; while it
        /// is held, later starts find it already existing.
        /// </summary>
        static Mutex _mutex;
        #region Public Constructor
        /// <summary>
        /// Default constructor for the Application
        /// </summary>
        public App()
        {
            // Raised from base.OnStartup, so this runs only in the first instance.
            Startup += ApplicationStartup;
        }
        #endregion

        /// <summary>
        /// Called when the application's startup.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // createdNew is false when another process already holds a mutex of this name, so
            // every copy that should count as one instance must use the same name.
            _mutex = new Mutex(true, "RenraVexCalriRen3.0Patient", out var createdNew);

            if (!createdNew)
            {
                // Returning before base.OnStartup means the Startup event never fires in a second
                // instance, so ApplicationStartup does not run there.
                Application.Current.Shutdown();
                return;
            }

            base.OnStartup(e);
        }
        #region Application Startup
        /// <summary>
        /// Event handler for application's startup event
        /// </summary>
        /// <param name="sender">Originator of the event</param>
        /// <param name="e">Event arguments</param>
        void ApplicationStartup(object sender, StartupEventArgs e)
        {
            // Initialize service router
            ServiceGardenLocal.AddServiceHost(typeof(CalriRenService), typeof(ICalriRenService));

            // Initialize service router
            ServiceGardenLocal.AddServiceHost(typeof(ReportService), typeof(IReportService));

            // Initialize service router
            ServiceGardenLocal.AddServiceHost(typeof(ProtocolImportExportService), typeof(IProtocolImportExportService));


            // Log when a new instance of the application starts
            LoggingMediator.Log(string.Format("\r\n*-----------------------------------------*\r\n| Starting CalriRen Client Application |\r\n|         {0:yyyy/MM/dd HH:mm:ss tt}          |\r\n*-----------------------------------------*\r\n", DateTime.Now), LogEventType.Information);

            // Kick off the first view
            CODE.Framework.Wpf.Mvvm.Controller.Action("Home", "Start");

            // Runs after the service hosts are registered, since view models call those services
            // through ServiceClient.
            CalriRen.Patient.Models.Home.StartViewModel.Current.LoadActions();
        }
        #endregion
    }
}
