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
        static Mutex _mutex;
        #region Public Constructor
        /// <summary>
        /// Default constructor for the Application
        /// </summary>
        public App()
        {
            SetAddRemoveProgramsIcon();
            Startup += ApplicationStartup;
        }
        #endregion

        /// <summary>
        /// Called when the application's startup.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            _mutex = new Mutex(true, "RenraVexCalriRen3.0Patient", out var createdNew);

            if (!createdNew)
            {
                Application.Current.Shutdown();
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

            CalriRen.Patient.Models.Home.StartViewModel.Current.LoadActions();
        }
        #endregion

        /// <summary>
        /// This will change Control Panel's program icon to Software's icon
        /// </summary>
        private void SetAddRemoveProgramsIcon()
        {
            //We only want to do this for deployed stuff, not if running from VS or something
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed &&
                System.Deployment.Application.ApplicationDeployment.CurrentDeployment.IsFirstRun)
            {
                try
                {
                    var imagePath = Path.Combine(System.Windows.Forms.Application.StartupPath, "calrirennew.ico");
                    if (!File.Exists(imagePath)) return;

                    var uninstallRegistryRootKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
                    if (uninstallRegistryRootKey == null) return;

                    var subKeyNames = uninstallRegistryRootKey.GetSubKeyNames();
                    foreach (var subKeyName in subKeyNames)
                    {
                        var registryKey = uninstallRegistryRootKey.OpenSubKey(subKeyName, true);
                        var displayNameRaw = registryKey.GetValue("DisplayName");
                        if (displayNameRaw == null || displayNameRaw.ToString() != "CalriRen 3.0 - Patient") continue;

                        registryKey.SetValue("DisplayIcon", imagePath);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LoggingMediator.Log("\r\nError while setting Program Icon.", ex, LogEventType.Exception);
                }
            }
        }
    }
}
