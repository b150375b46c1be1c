using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using CODE.Framework.Core.Utilities;
using CODE.Framework.Services.Client;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Common;
using CalriRen.WPF.Controllers;
using CalriRen.WPF.Models.Clients;
using CalriRen.WPF.Models.Common;
using CalriRen.WPF.Models.FrequencyPair;
using CalriRen.WPF.Properties;
using CalriRen.WPF.Utility;
using Microsoft.Win32;

namespace CalriRen.WPF.Models.Home
{
    /// <summary>
    /// The ViewModel for the Start Function of the App.
    /// </summary>
    public class StartViewModel : ViewModel
    {
        /// <summary>
        /// If set to true the view closing event will not be cancelled.
        /// </summary>
        public static bool AppClosing = false;

        /// <summary>
        /// Visibility of the loading screen.
        /// </summary>
        private Visibility _loadingVisibility;

        /// <summary>
        /// Version number from MSIX Manifest.
        /// This is both the Major.Minor.Build.Revision numbers, up to as high as possible.
        /// Note: It is limited to [0-65535]. So 65535.65535.65535.65535.
        /// </summary>
        private string _version = "Development";

        /// <summary>
        /// Application name.
        /// </summary>
        private string _appName = "CalriRen 3.0";

        /// <summary>
        /// Current App user details: <c>DOMAIN/MACHINE/USERNAME</c>
        /// </summary>
        private string _appUserDetails = "User";

        /// <summary>
        /// Version number from MSIX Manifest.
        /// </summary>
        public string Version
        {
            get => _version;
            set { _version = value; NotifyChanged(nameof(Version)); }
        }

        /// <summary>
        /// Application name.
        /// </summary>
        public string AppName
        {
            get => _appName;
            set { _appName = value; NotifyChanged(nameof(AppName)); }
        }

        /// <summary>
        /// Current App user details: <c>DOMAIN/MACHINE/USERNAME</c>
        /// </summary>
        public string AppUserDetails
        {
            get => _appUserDetails;
            set { _appUserDetails = value; NotifyChanged(nameof(AppUserDetails)); }
        }

        /// <summary>
        /// Copied frequency pairs. Are transferable through sessions of the application, which is different to typical clipboard behaviour.
        /// </summary>
        public List<ClientProtocolFrequencyPairViewModel> CopiedFrequencyPairs { get; private set; } = new List<ClientProtocolFrequencyPairViewModel>();

        /// <summary>
        /// Current number of Copied Frequency Pairs, driven by <see cref="CopiedFrequencyPairs" /> Count.
        /// </summary>
        public int CopiedFrequencyPairCount => CopiedFrequencyPairs == null ? 0 : CopiedFrequencyPairs.Count;

        /// <summary>
        /// Colors that match that of the UI.
        /// </summary>
        public ThemeColors ThemeColors { get; set; } = new ThemeColors();

        /// <summary>
        /// The maximum number of client protocol allowed on a client.
        /// </summary>
        public int MaxClientProtocols { get; set; } = 45;

        /// <summary>
        /// The maximum number of frequency pairs allowed per client protocol.
        /// </summary>
        public int MaxFrequencyPairs { get; set; } = 99;

        /// <summary>
        /// Indicates when a reset of the data base has been requested.
        /// </summary>
        public bool DBClear { get; set; } = false;

        /// <summary>
        /// Flag that indicates the user has opened the edit of a page option.
        /// </summary>
        private bool _editPageOpen = false;

        /// <summary>
        /// Flag that indicates the user has opened the edit of a page option.
        /// </summary>
        public bool EditPageOpen
        {
            get => _editPageOpen;
            set
            {
                _editPageOpen = value;
                // Actions are empty until LoadActions runs, so nothing is invalidated before then.
                if (Actions != null && Actions.Count > 0)
                    InvalidateAllActions();
            }
        }

        /// <summary>
        /// Default static variable to be referenced by any action.
        /// </summary>
        public static StartViewModel Current { get; set; }

        /// <summary>
        /// Text shown on the loading screen, defaults to the database initialisation message.
        /// </summary>
        private string _loadingText = "Initialising database, Please wait...";

        /// <summary>
        /// The current 'view' being shown, be it Protocol Bank or Clients.
        /// </summary>
        private string _currentlyOpen = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public StartViewModel()
        {
            Startup();
        }

        /// <summary>
        /// Sets the current instance, theme colours, user details and version number, then loads the additional actions.
        /// </summary>
        public void Startup()
        {
            // Set before anything else, so code that reads StartViewModel.Current during the rest
            // of startup already sees this instance. The most recently constructed instance wins.
            Current = this;

            FetchResourceColors();

            var hostName = Environment.UserDomainName;
            // On a machine outside a domain, the domain name equals the machine name, so only one
            // of them is used. For example, domain "CORP", machine "PC1" and user "USER" gives
            // "CORP/PC1/USER"; with domain "PC1" it gives "PC1/USER".
            if (!string.IsNullOrWhiteSpace(Environment.UserDomainName) &&
                Environment.UserDomainName != Environment.MachineName)
                hostName = $"{Environment.UserDomainName}/{Environment.MachineName}";
            else
                hostName = Environment.MachineName;
            AppUserDetails = $"{hostName}/{Environment.UserName}";
            LoggingMediator.Log($@"{Environment.NewLine}Local Details: {AppUserDetails}", LogEventType.Information);

            var currentVersion = GetMsixPackageVersion().ToString();
            Version = currentVersion.Equals("0.0.0.0") ? string.Empty : currentVersion;
            LoggingMediator.Log($@"{Environment.NewLine}Software Version: {Version}{Environment.NewLine}", LogEventType.Information);

            LoadOtherActions();
        }

        /// <summary>
        /// Loads the actions for clearing and showing the copied frequency pairs.
        /// </summary>
        private void LoadOtherActions()
        {
            // Clearing reuses the overwrite path with an empty list, so the count, visibility and
            // command state are refreshed the same way.
            ClearFrequencyPairsCommand = new ViewAction("Clear Frequencies",
                viewActionHandler: (a, o) =>
                {
                    CopyFrequencyPairsToClipboard(new List<ClientProtocolFrequencyPairViewModel>());
                },
                canExecuteHandler: (a,o) => LoadingVisibility != Visibility.Visible && CopiedFrequenciesVisibility == Visibility.Visible,
                id: "ClearFrequencies");

            ShowFrequencyPairsCommand = new ViewAction("Show Frequencies",
                    viewActionHandler: (a, o) =>
                    {
                        // This action has no canExecute handler, so the same conditions that
                        // ClearFrequencies uses are checked here instead.
                        if (LoadingVisibility == Visibility.Visible || CopiedFrequenciesVisibility != Visibility.Visible) return;
                        var messageData = new CopiedFrequenciesDialogViewModel();

                        Controller.Message("Copied Frequency Pairs", "Message", MessageBoxButtons.OK, MessageBoxImages.Hand, MessageBoxResults.OK, null, null, messageData, "CopiedFrequenciesDialog", typeof(CommonController));
                    },
                    id: "ShowFrequencies");
        }

        /// <summary>
        /// Method used to fetch the Msix package version, which is used for updating the database.
        /// </summary>
        /// <returns>Version Number of the MSIX package.</returns>
        private Version GetMsixPackageVersion()
        {
            var mainDirectoryPath = Directory.GetCurrentDirectory();

            var assembly = Assembly.GetExecutingAssembly();
            XDocument document = null;

            XDocument GetDevelopmentManifest()
            {
                var mainDirectory = new DirectoryInfo(mainDirectoryPath);

                // This expects the working directory to sit three levels below the folder that
                // holds the CalriRen.WPF.Install project. With fewer than three parent folders
                // this throws, and the outer catch turns that into version 0.0.0.0.
                var winProjectDeployDirectory = mainDirectory
                    .Parent.Parent.Parent.GetDirectories()
                    .FirstOrDefault(x => x.Name.Equals("CalriRen.WPF.Install"));
                if (winProjectDeployDirectory == null) return null;
                var manifestPath = Path.Combine(winProjectDeployDirectory.FullName, "bin", "AnyCPU", "Debug",
                    "AppxManifest.xml");
                return File.Exists(manifestPath) ? XDocument.Load(manifestPath) : null;
            }

            void GetInstalledManifest()
            {
                var mainDirectory = new DirectoryInfo(mainDirectoryPath);
                // A current directory named system32 is taken as the sign of an installed launch.
                // The manifest is then read from the parent of the folder that holds the assembly.
                if (mainDirectory.Name.Equals("system32", StringComparison.OrdinalIgnoreCase))
                {
                    var parentInformation = Directory.GetParent(assembly.Location);

                    LoggingMediator.Log($@"{Environment.NewLine}Parent: {parentInformation.FullName}{Environment.NewLine}", LogEventType.Information);

                    if (parentInformation != null && parentInformation.Exists)
                    {
                        var parentDir = Directory.GetParent(parentInformation.FullName);

                        if (parentDir != null && parentDir.Exists)
                        {
                            var filePath = Path.Combine(parentDir.FullName, "AppxManifest.xml");

                            if (File.Exists(filePath))
                                document = XDocument.Load(filePath);
                        }
                    }
                }
                else
                {
                    LoggingMediator.Log($@"{Environment.NewLine}Development Version", LogEventType.Information);

                    document = GetDevelopmentManifest();
                }
            }

            try
            {
                GetInstalledManifest();

                if (document != null)
                {
                    return new Version(document.Descendants()
                        .First(e => e.Name.LocalName == "Identity")
                        .Attributes().First(a => a.Name.LocalName == "Version").Value);
                }

                LoggingMediator.Log($@"{Environment.NewLine}Unable to fetch version.{Environment.NewLine}{Environment.NewLine}Assembly: {assembly.Location}{Environment.NewLine}Main Directory: {new DirectoryInfo(mainDirectoryPath).Name}", LogEventType.Information);
            }
            catch (Exception e)
            {
                LoggingMediator.Log(e, LogEventType.Exception);
                LoggingMediator.Log($@"{Environment.NewLine}Missing Version Number:{Environment.NewLine}Current: {mainDirectoryPath}{Environment.NewLine}Assembly: {assembly?.Location ?? "null"}", LogEventType.Information);
            }

            // Every path that fails to read a version ends here, so callers always get a Version
            // object and never null.
            return new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Loads actions related to page views.
        /// </summary>
        public void LoadActions()
        {
            // Cleared first so that calling this again does not duplicate the navigation actions.
            // It also removes Database Controls, which InitialiseDB adds back after a successful
            // initialisation.
            Actions.Clear();
            Actions.Add(new ViewAction("Protocol Bank",
                viewActionHandler: (a, o) =>
                {
                    // Choosing the view that is already open does nothing, so the view is not
                    // closed and reopened.
                    if (a.Id != CurrentlyOpen)
                    {
                        // Existing views are closed before the new one opens, so only one normal
                        // view is shown at a time.
                        CloseOpenViews();

                        Controller.Action("ProtocolBank", "ProtocolBankList");
                        CurrentlyOpen = "ProtocolBank";
                    }
                },
                canExecuteHandler: (a, o) => LoadingVisibility != Visibility.Visible && !EditPageOpen && !a.Id.Equals(CurrentlyOpen),
                iconGlyphKey: StandardIcons.Library,
                id: "ProtocolBank"
                ));

            Actions.Add(new ViewAction("Clients",
                viewActionHandler: (a, o) =>
                {
                    if (a.Id != CurrentlyOpen)
                    {
                        CloseOpenViews();

                        Controller.Action("Clients", "ClientList");
                        CurrentlyOpen = "Clients";
                    }
                },
                canExecuteHandler: (a, o) => LoadingVisibility != Visibility.Visible && !EditPageOpen && !a.Id.Equals(CurrentlyOpen),
                iconGlyphKey: StandardIcons.UserGroup,
                id: "Clients"));

            Actions.Add(new ViewAction("Profile",
                viewActionHandler: (a, o) =>
                {
                    if (a.Id != CurrentlyOpen)
                    {
                        CloseOpenViews();

                        Controller.Action("Profile", "Profile");
                        CurrentlyOpen = "Profile";
                    }
                },
                canExecuteHandler: (a, o) => LoadingVisibility != Visibility.Visible && !EditPageOpen && !a.Id.Equals(CurrentlyOpen),
                iconGlyphKey: StandardIcons.Profile,
                id: "Profile"));
            // The write access check blocks in its loop until access is confirmed or the user
            // quits. Database initialisation therefore never starts while the app cannot write its
            // files.
            CheckAppHasWriteAccess();
            InitialiseDB();
        }

        /// <summary>
        /// Text shown on the loading screen.
        /// </summary>
        public string LoadingText
        {
            get => _loadingText;
            set { _loadingText = value; NotifyChanged(nameof(LoadingText)); }
        }

        /// <summary>
        /// Visibility of the loading screen, indicating that the app is still loading.
        /// </summary>
        public Visibility LoadingVisibility
        {
            get => _loadingVisibility;
            set
            {
                _loadingVisibility = value;
                NotifyChanged(nameof(LoadingVisibility));
                //Triggers the CanExecute for opening a view
                InvalidateAllActions();
            }
        }

        /// <summary>
        /// The current 'view' being shown, be it Protocol Bank or Clients.
        /// </summary>
        public string CurrentlyOpen
        {
            get => _currentlyOpen;
            set
            {
                _currentlyOpen = value;
                NotifyChanged(nameof(CurrentlyOpen));
                //Triggers the CanExecute for opening a view
                InvalidateAllActions();
            }
        }

        /// <summary>
        /// The <c>Culture</c> local <see cref="DateTime" />.
        /// </summary>
        public string LocaleDate => DateTime.Now.ToShortDateString();

        /// <summary>
        /// Clears the <see cref="CopiedFrequencyPairs" />.
        /// </summary>
        public IViewAction ClearFrequencyPairsCommand { get; set; }

        /// <summary>
        /// Display the layered view of all the <see cref="CopiedFrequencyPairs" /> contents.
        /// </summary>
        public IViewAction ShowFrequencyPairsCommand { get; set; }

        /// <summary>
        /// Based on the count of <see cref="CopiedFrequencyPairs" />, shows or hides the associated windows.
        /// </summary>
        public Visibility CopiedFrequenciesVisibility =>
            CopiedFrequencyPairs.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Converts the given frequency pairs to <see cref="ClientProtocolFrequencyPairViewModel" /> and copies them,
        /// replacing what was previously copied.
        /// </summary>
        /// <param name="copiedFrequencies">Copied frequenices to mirror.</param>
        internal void CopyFrequencyPairsToClipboard(List<FrequencyPairViewModel> copiedFrequencies)
        {
            // The clipboard gets new ClientProtocolFrequencyPairViewModel objects rather than the
            // source view models, so replacing a source object later does not swap out a clipboard
            // entry. A null list throws here, inside Select.
            CopyFrequencyPairsToClipboard(copiedFrequencies.Select(fp => new ClientProtocolFrequencyPairViewModel
            {
                Ctop = fp.Ctop,
                Current = fp.Current,
                DateCreated = fp.DateCreated,
                DateModified = fp.DateModified,
                Deleted = fp.Deleted,
                Duration = fp.Duration,
                Edited = fp.Edited,
                Enabled = fp.Enabled,
                Frequency1 = fp.Frequency1,
                Frequency2 = fp.Frequency2,
                ID = fp.ID,
                IsSelected = fp.IsSelected,
                Polarity = fp.Polarity,
                ProtocolID = fp.ProtocolID,
                Sequence = fp.Sequence,
                Waveshape = fp.Waveshape
            }).ToList());
        }

        /// <summary>
        /// Copies <see cref="ClientProtocolFrequencyPairViewModel" />, overwriting what was previously copied.
        /// </summary>
        /// <param name="copiedFrequencies">Frequency paris to copy.</param>
        internal void CopyFrequencyPairsToClipboard(List<ClientProtocolFrequencyPairViewModel> copiedFrequencies)
        {
            // The list is cleared before the new items are added, so the argument must be a
            // different list from CopiedFrequencyPairs; passing that same list would leave it
            // empty.
            CopiedFrequencyPairs.Clear();
            CopiedFrequencyPairs.AddRange(copiedFrequencies);

            // CopiedFrequencyPairs is a plain List that raises no change events, so the count,
            // visibility and command state have to be refreshed by hand. Any code that changes the
            // list directly must call this too.
            UpdateCopyFrequencyPairs();
        }

        /// <summary>
        /// Callback for updating the UI after modifications to <see cref="CopiedFrequencyPairs" />.
        /// </summary>
        internal void UpdateCopyFrequencyPairs()
        {
            NotifyChanged(nameof(CopiedFrequenciesVisibility));
            NotifyChanged(nameof(CopiedFrequencyPairCount));
            // Both commands are created in Startup, so they exist once the constructor has
            // finished.
            ClearFrequencyPairsCommand.InvalidateCanExecute();
            ShowFrequencyPairsCommand.InvalidateCanExecute();
        }

        /// <summary>
        /// Check for the name of the vfpoledb. Should return true if its installed.
        /// </summary>
        /// <returns>If OLE DB installed or not.</returns>
        public bool OleDBInstalled()
        {
            var result = false;
            try
            {
                // The presence of this TypeLib key is the only check for an installed OLE DB
                // provider.
                var oledbKey = Registry.ClassesRoot.OpenSubKey(@"TypeLib\{50BAEECA-ED25-11D2-B97B-000000000000}");
                result = oledbKey != null;
                oledbKey?.Close();
            }
            catch (Exception e)
            {
                LoggingMediator.Log("Failed to check for VFPOLEDB:", e, LogEventType.Exception);
            }

            return result;
        }

        /// <summary>
        /// Method will attempt to install the OLE DB onto the device.
        /// </summary>
        /// <returns>Boolean true or false if OLE DB now installed, will return TRUE if previously exists.</returns>
        public bool InstallOleDB()
        {
            try
            {
                if (!OleDBInstalled())
                {
                    var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location ?? "");
                    var oleDBSetupPath = Path.Combine(currentDirectory, "VFPOLEDBSetup.msi");

                    // Shell execute opens the .msi file with its associated installer.
                    using Process process = new Process
                    {
                        StartInfo =
                        {
                            FileName = oleDBSetupPath,
                            UseShellExecute = true
                        }
                    };

                    process.Start();
                    // Blocks until the installer exits. The result is then taken from the registry
                    // check, not from the installer's exit.
                    process.WaitForExit();
                }
            }
            catch (Exception e)
            {
                LoggingMediator.Log("Failed to install VFPOLEDB:", e, LogEventType.Exception);
                return false;
            }

            return OleDBInstalled();
        }

        /// <summary>
        /// Called when a view closes; clears the currently open view.
        /// </summary>
        public void ClosingViewAction()
        {
            // The current view is cleared, so every navigation action can be chosen again.
            CurrentlyOpen = string.Empty;
            InvalidateAllActions();
        }

        /// <summary>
        /// Will close any of the view results normal views.
        /// </summary>
        private void CloseOpenViews()
        {
            // Counts down from the end because closing a view removes it from NormalViews, so
            // counting up would skip the view that moves into the closed slot. Only views whose
            // model is a BaseViewModel are closed; any other view stays open.
            var reverseLoop = Shell.Current.NormalViews.Count;
            while (reverseLoop-- > 0)
            {
                var view = Shell.Current.NormalViews[reverseLoop];
                if (view.Model is BaseViewModel viewModel)
                    Controller.CloseViewForModel(viewModel);
            }
        }

        /// <summary>
        /// Toggles the visibility of the loading screen.
        /// </summary>
        /// <param name="visible">Boolean value indicating if the loading screen will be shown.</param>
        public void LoadingVisibilityToggle(bool visible)
        {
            // Dispatcher.Invoke lets worker threads call this. The setter invalidates actions,
            // which must happen on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Hidden and Collapsed behave the same here, because the action checks only
                // compare against Visible.
                LoadingVisibility = visible ? Visibility.Visible : Visibility.Hidden;
            });
        }

        /// <summary>
        /// Retrospectively updates the loading text based on the Dispatcher thread
        /// </summary>
        /// <param name="text">String value that will display the current call being made to the service </param>
        public void LoadingTextUpdateDispatcher(string text)
        {
            // Use this from worker threads; LoadingTextUpdate sets the property directly and is
            // for the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                LoadingText = text;
            });
        }

        /// <summary>
        /// Updates the loading text at the same time the service is being called 
        /// </summary>
        /// <param name="text">String value that will display the current call being made to the service </param>
        public void LoadingTextUpdate(string text)
        {
            LoadingText = text;
        }

        /// <summary>
        /// Display the initialisation message when the database is initialised 
        /// </summary>
        public void ShowInitialisationMessage()
        {
            LoadingVisibility = Visibility.Visible;
            LoadingText = "Initialising database, Please wait...";
        }

        /// <summary>
        /// Hide initialisation message when database is initialised 
        /// </summary>
        public void HideInitialisationMessage()
        {
            LoadingVisibility = Visibility.Hidden;
            LoadingText = "";
        }

        /// <summary>
        /// Checks the app has write access to its file locations. While it does not, the user is linked to the
        /// `Ransomware protection` settings and asked to check again or quit.
        /// </summary>
        private void CheckAppHasWriteAccess()
        {
            LoadingText = "Checking Application has access to CalriRen 3.0 file locations.";
            LoadingVisibility = Visibility.Visible;

            var isRunning = true;

            // Each pass asks the service again. "Check Again" only closes the prompt, which sends
            // control back here. "Quit" sets isRunning to false, which ends the loop.
            while (isRunning)
            {
                WriteAccessResponse response = null;
                var request = new WriteAccessRequest();
                ServiceClient.Call<ICalriRenService>(s => { response = s.GetWriteAccess(request); });

                const string errorHeadline = "CalriRen 3.0 - Write Access Required";

                if (response == null)
                {
                    Controller.Message("Trouble accessing directories. Please restart CalriRen 3.0.\r\n\r\n CalriRen 3.0 will now close.", errorHeadline, MessageBoxButtons.OK, MessageBoxImages.Error, MessageBoxResults.OK, null, null, null);
                    isRunning = false;
                    // Without any response from the service the app cannot tell whether it may
                    // write, so it shuts down.
                    Application.Current.Shutdown();
                    break;
                }
                else if (response.Success && response.HasWriteAccess) break;

                // The link dialog is optional. If it fails to show, the Check Again / Quit prompt
                // below is still shown.
                try
                {
                    var viewModel = new MessageWithLinkDialogViewModel("windowsdefender://")
                    {
                        Title = errorHeadline,
                        Message = "Insufficient permissions to create or modify the database.\r\n\r\nPlease ensure the application has write access to the User Documents folder.\r\n\r\nIf you have enabled 'Ransomware protection' within the 'Virus & threat protection' settings, please add CalriRen as an 'Allowed app'.",
                        LinkTitle = @"System Settings -> Ransomware protection"
                    };

                    Controller.Message("Link User to Ransomware protection", "Message", MessageBoxButtons.OK, MessageBoxImages.Hand, MessageBoxResults.OK,
                        null, null, viewModel, "MessageWithLinkDialog", typeof(CommonController));
                }
                catch { }

                var actions = new List<IViewAction>
                {
                    new MessageBoxViewAction("Check Again",
                        viewActionHandler: (a, o) =>
                        {
                            if (a is MessageBoxViewAction action)
                            {
                                action.Model.Result = MessageBoxResults.OK;
                                Controller.CloseViewForModel(action.Model);
                            }
                        }),
                    new MessageBoxViewAction("Quit",
                        viewActionHandler: (a, o) =>
                        {
                            if (a is MessageBoxViewAction action)
                            {
                                action.Model.Result = MessageBoxResults.Cancel;
                                Controller.CloseViewForModel(action.Model);
                                LoggingMediator.Log("User requested to quit, rather than change App directory access permissions.", LogEventType.Error);
                                Controller.Message(
                                    "Without permission to create or modify the database within your local user directories, CalriRen 3.0 cannot operate.\r\n\r\nApp will now close. Please contact Harborline Supplies.",
                                    Resources.MessageHeader_ServiceError, MessageBoxButtons.OK,
                                    MessageBoxImages.Error, MessageBoxResults.OK, null, null, null);
                                Application.Current.Shutdown();
                                isRunning = false;
                            }
                        })
                };

                const string message = "How would you like to proceed?\r\n\r\nOptions:\r\n- Check Again: CalriRen 3.0 will check for read and write access to your Documents directory again.\r\n- Quit: CalriRen 3.0 will close.";
                Controller.Message(message, errorHeadline, MessageBoxButtons.OK,
                    MessageBoxImages.Error, MessageBoxResults.OK, null, actions, null);
            }
        }

        /// <summary>
        /// Initialises the Database in the background, then imports protocols, checks preferences and migration,
        /// and adds the Database Controls action. Closes the app if initialisation fails.
        /// </summary>
        private void InitialiseDB()
        {
            ShowInitialisationMessage();

            // The first delegate runs on a worker thread, which is why it changes the loading text
            // only through the dispatcher variant. The second delegate receives what the first
            // returns.
            AsyncWorker.Execute(() =>
            {
                InitialiseDataBaseResponse response = null;
                var request = new InitialiseDataBaseRequest
                {
                    Resetting = DBClear
                };
                ServiceClient.Call<ICalriRenService>(s => { response = s.InitialiseDataBase(request); });

                // A missing response is replaced with a failed one, so there is a single failure
                // path below.
                if (response == null)
                    response = new InitialiseDataBaseResponse
                    {
                        Success = false,
                        FailureInformation = "Failed to communicate with the service."
                    };

                // Schema scripts and standard protocol updates run only after initialisation
                // succeeds. Their own failures are logged and do not change Success.
                if (response.Success)
                {
                    LoadingTextUpdateDispatcher("Checking for database updates...");
                    EnsureDatabaseIsLatestVersion();
                    LoadingTextUpdateDispatcher("Checking for standard protocol updates...");
                    UpdateStandardProtocols();
                }

                // Only Success and FailureInformation are passed on to the completion handler.
                return new { Success = response.Success, response.FailureInformation };
            },
                response =>
                {
                    if (response == null)
                    {
                        Controller.Message("Failed to communicate with the service.", Resources.MessageHeader_ServiceError, MessageBoxButtons.OK,
                            MessageBoxImages.Error, MessageBoxResults.OK, null, null, null);
                    }
                    else if (response.Success)
                    {
                        // These steps need an initialised database. Migration comes last because
                        // it re-runs the scripts and the import against the migrated copy.
                        LoadingTextUpdateDispatcher("Checking for additional protocols...");
                        ImportNewProtocols();
                        LoadingTextUpdateDispatcher("Checking multi-user preferences...");
                        GetDatabaseMultiUserPreference();
                        LoadingTextUpdateDispatcher("Checking database migration settings...");
                        CheckHasMigratedDatabaseToAppData();

                        // Hiding the loading screen invalidates all actions, which enables the
                        // navigation buttons.
                        HideInitialisationMessage();

                        // Database Controls is added only after a successful initialisation, so it
                        // is absent while loading and when initialisation fails.
                        Actions.Add(new ViewAction("Database Controls",
                            viewActionHandler: (a, o) =>
                            {
                                if (a.Id != CurrentlyOpen)
                                {
                                    CloseOpenViews();

                                    Controller.Action("User", "DataControl");
                                    CurrentlyOpen = "DataControl";
                                }
                            },
                            canExecuteHandler: (a, o) => LoadingVisibility != Visibility.Visible && !EditPageOpen && !a.Id.Equals(CurrentlyOpen),
                            iconGlyphKey: StandardIcons.UserSecurity,
                            id: "DataControl"));

                        // DBClear is sent as Resetting in the request above. It is cleared here so
                        // the next initialisation is not treated as a reset.
                        if (DBClear)
                        {
                            //Reset AfterClear and Show user finishing initialisation
                            DBClear = false;
                            Controller.Message("Database Initialisation is now complete.", "Database Initialisation", MessageBoxButtons.OK,
                                MessageBoxImages.Error, MessageBoxResults.OK, null, null, null);
                        }
                    }
                    else
                    {
                        LoggingMediator.Log($"{Environment.NewLine}Failed to initialize database.\nError Message: {response.FailureInformation}", LogEventType.Error);
                        Controller.Message("Failed to initialize database. App will now close. Please contact Harborline Supplies.", Resources.MessageHeader_ServiceError, MessageBoxButtons.OK,
                            MessageBoxImages.Error, MessageBoxResults.OK, null, null, null);
                        // Initialisation failure is fatal. The error has already been logged and
                        // shown to the user.
                        Application.Current.Shutdown();
                    }
                }
            );
        }

        /// <summary>
        /// Specifically runs scripts not required for just Sqlite files on their own.
        /// </summary>
        /// <returns>If the database is up to date or not. Doesn't return WHAT scripts were required, as there may not ALWAYS be new scripts.</returns>
        private bool EnsureDatabaseIsLatestVersion()
        {
            RuntimeScriptsResponse response = null;
            ServiceClient.Call<ICalriRenService>(s =>
            {
                response = s.RuntimeScripts(new RuntimeScriptsRequest());
            });

            if (response == null)
                response = new RuntimeScriptsResponse { Success = false, FailureInformation = "Failed to communicate with service." };

            if (!response.Success)
            {
                LoggingMediator.Log($"{Environment.NewLine}Unable to update database to latest version.\nError Message: {response.FailureInformation}", LogEventType.Error);
            }

            return response.Success;
        }

        /// <summary>
        /// Gets the multi user prerefences based on the network location, whether it is multi user or not.
        /// </summary>
        private void GetDatabaseMultiUserPreference()
        {
            try
            {
                var dbVersionDetailsResponse = new GetDatabaseDetailsResponse();
                ServiceClient.Call<ICalriRenService>(s =>
                {
                    dbVersionDetailsResponse = s.GetDatabaseDetails(new GetDatabaseDetailsRequest());
                });

                if (dbVersionDetailsResponse == null)
                    dbVersionDetailsResponse = new GetDatabaseDetailsResponse { Success = false, FailureInformation = "Unable to communicate with the service." };

                // Without database details the multi-user preference is not checked.
                if (!dbVersionDetailsResponse.Success) return;

                if (dbVersionDetailsResponse.DatabaseDetails.Version < 1)
                    return;

                var response = new GetMultiUserPreferenceResponse();
                ServiceClient.Call<ICalriRenService>(s =>
                {
                    response = s.GetMultiUserPreference(new GetMultiUserPreferenceRequest());
                });

                if (response == null)
                    response = new GetMultiUserPreferenceResponse { Success = false, FailureInformation = "Unable to communicate with the service." };

                // A failed preference call is only logged. Processing continues to the
                // NetworkLocationReset check.
                if (!response.Success)
                {
                    LoggingMediator.Log($"{Environment.NewLine}{response.FailureInformation}");
                }

                if (response.NetworkLocationReset)
                    Controller.Message("Network location was reset to local, as provided path did not lead to a valid database.", "Message",
                        MessageBoxButtons.OK, MessageBoxImages.Error, MessageBoxResults.OK, null, null, null);
            }
            catch (Exception e)
            {
                LoggingMediator.Log(e, LogEventType.Exception);
            }
        }

        /// <summary>
        /// Imports the protocol files found in the Runtime folder when the database is Sqlite.
        /// </summary>
        private void ImportNewProtocols()
        {
            var runtimeFilePaths = new List<string>();
            try
            {
                var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var runtimeFilesDirectory = Path.Combine(currentDirectory, "Runtime");
                // The Runtime folder is created if it is missing, so a missing folder gives an
                // empty file list instead of an exception.
                Directory.CreateDirectory(runtimeFilesDirectory);
                // The extension match is case sensitive: "a.ccprot" is imported, while "a.CCPROT"
                // is not.
                runtimeFilePaths = Directory.GetFiles(runtimeFilesDirectory).Where(f => Path.GetExtension(f).Equals(".ccprot", StringComparison.Ordinal)).ToList();
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("Failed to retrieve runtime directory.", ex, LogEventType.Exception);
                return;
            }

            if (runtimeFilePaths.Count <= 0) return;

            try
            {
                ImportProtocolsResponse response = null;
                var request = new ImportProtocolsRequest
                {
                    StandardImport = true,
                    RuntimeFiles = runtimeFilePaths.Select(f => new RuntimeFileImportInformation { FilePath = f }).ToList()
                };

                ServiceClient.Call<IProtocolImportExportService>(s =>
                {
                    response = s.ImportProtocols(request);
                });

                if (response == null)
                    response = new ImportProtocolsResponse()
                    { Success = false, FailureInformation = "Unable to communicate with the service." };

                if (!response.Success)
                {
                    LoggingMediator.Log($"{Environment.NewLine}{response.FailureInformation}\nImport Log: {response.ImportInformation}");
                    return;
                }

                // Only files that were fully imported are logged; the rest are not reported here.
                foreach (var runtimeFile in response.RuntimeFiles.Where(x => x.FullyImported))
                {
                    LoggingMediator.Log($"{Environment.NewLine}Successfully imported protocol file: {Path.GetFileName(runtimeFile.FilePath)}.", LogEventType.Success);
                }
            }
            catch (Exception e)
            {
                LoggingMediator.Log("Failed to call import protocols service method.", e, LogEventType.Exception);
            }
        }

        /// <summary>
        /// Determine if CalriRen 3.0 should check for a database location migration.
        /// </summary>
        private void CheckHasMigratedDatabaseToAppData()
        {
            // Migration is only considered for a single-user setup whose old root folder exists
            // and still contains a database.
            if (!DatabaseUtilities.MultiUser &&
                Directory.Exists(DatabaseUtilities.OldAppRootPath) &&
                DatabaseUtilities.TryGetDatabasePathUsingDirectory(DatabaseUtilities.OldAppRootPath,
                out _))
            {
                try
                {
                    var dbVersionDetailsResponse = new GetDatabaseDetailsResponse();
                    ServiceClient.Call<ICalriRenService>(s =>
                    {
                        dbVersionDetailsResponse = s.GetDatabaseDetails(new GetDatabaseDetailsRequest());
                    });

                    if (dbVersionDetailsResponse == null)
                        dbVersionDetailsResponse = new GetDatabaseDetailsResponse { Success = false, FailureInformation = "Unable to communicate with the service." };

                    if (dbVersionDetailsResponse.Success)
                    {
                        // Migration is skipped for databases below version 4, and also when the
                        // details cannot be read.
                        if (dbVersionDetailsResponse.DatabaseDetails.Version < 4)
                            return;
                    }
                    else
                    {
                        return;
                    }

                    var hasMigratedDatabaseResponse = new GetHasMigratedToAppDataResponse();
                    ServiceClient.Call<ICalriRenService>(s =>
                    {
                        hasMigratedDatabaseResponse = s.GetHasMigratedToAppData(new GetHasMigratedToAppDataRequest());
                    });

                    if (hasMigratedDatabaseResponse == null)
                        hasMigratedDatabaseResponse = new GetHasMigratedToAppDataResponse { Success = false, FailureInformation = "Unable to communicate with the service." };

                    if (!hasMigratedDatabaseResponse.Success)
                    {
                        LoggingMediator.Log($"{Environment.NewLine}{hasMigratedDatabaseResponse.FailureInformation}");
                        return;
                    }

                    // An already migrated database is left alone, so the migration runs at most
                    // once per database.
                    if (hasMigratedDatabaseResponse.HasMigrated)
                        return;

                    // The failure text is the default. It is replaced only when the copy succeeds,
                    // the flag is stored and the deprecation notice is written.
                    var completedDialogText =
                        $"Attempted to migrate CalriRen 3.0 database to local Application Data, but failed.\r\n\r\nThis migration will be attempted again next time you open CalriRen 3.0.\r\n\r\nReach out to the Harborline Supplies team for assistance should this happen again.";

                    if (DatabaseUtilities.CopyFilesToAppDataAppRoot(out string error, out List<string> filesCopied))
                    {
                        LoggingMediator.Log($"\r\nSuccessfully copied files to: '{DatabaseUtilities.GetLocalAppDataPath()}' from old root: '{DatabaseUtilities.OldAppRootPath}'.\r\n", LogEventType.Information);

                        // Scripts and the protocol import already ran during initialisation,
                        // before the database was copied. They run again here so the copied
                        // database also ends up at the latest version with the runtime protocols.
                        EnsureDatabaseIsLatestVersion();
                        ImportNewProtocols();

                        // If the migration flag cannot be stored, the copied files are deleted and
                        // the exception skips the dialog. HasMigrated stays false, so the whole
                        // migration runs again on the next start.
                        if (!DatabaseUtilities.UpdateHasCompletedAppDataMigration())
                        {
                            DatabaseUtilities.DeleteFiles(filesCopied);
                            throw new Exception("Unable to update DatabaseDetails HasAppDataMigration.");
                        }

                        if (DatabaseUtilities.WriteDeprecationNoticeToOldAppRoot())
                            completedDialogText =
                                $"The CalriRen 3.0 database has been successfully migrated to the local Application Data directory.\r\n\r\nYou can access this location via 'Database Controls' -> 'Open Database Location'.\r\n\r\nYou may delete the old location if you wish: '{DatabaseUtilities.OldAppRootPath}'.";
                    }
                    else
                    {
                        LoggingMediator.Log(error);
                    }

                    //Will continue regardless you MUST acknowledge this message.
                    Controller.Message(completedDialogText, Resources.MessageHeader_AppDataMigration, MessageBoxButtons.OK,
                        MessageBoxImages.Error, MessageBoxResults.OK, null, null, null);
                }
                catch (Exception e)
                {
                    LoggingMediator.Log(e, LogEventType.Exception);
                }
            }
        }

        /// <summary>
        /// Updates the Standard Protocols to match the embedded versions.
        /// </summary>
        private void UpdateStandardProtocols()
        {
            var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var standardRuntimePath = Path.Combine(currentDirectory, "StandardProtocolFiles");
            // Unlike .ccprot, the .sqlite match ignores case. A missing StandardProtocolFiles
            // folder makes GetFiles throw.
            var standardRuntimeFiles = Directory.GetFiles(standardRuntimePath)
                .Where(f => Path.GetExtension(f).Equals(".sqlite", StringComparison.OrdinalIgnoreCase)).ToList();

            // With no standard protocol files, the service is not called.
            if (standardRuntimeFiles.Count <= 0) return;

            StandardProtocolUpdateResponse response = null;
            var request = new StandardProtocolUpdateRequest
            {
                SqliteFiles = standardRuntimeFiles
            };
            ServiceClient.Call<ICalriRenService>(s => { response = s.StandardProtocolUpdate(request); });

            if (response == null)
                response = new StandardProtocolUpdateResponse
                    { Success = false, FailureInformation = "Unable to communicate with the service." };

            if (!response.Success)
                LoggingMediator.Log(
                    $"{Environment.NewLine}Failed to update standard protocols:{Environment.NewLine}{response.FailureInformation}");
            else if (response.Updated)
                LoadingTextUpdateDispatcher("Standard Protocols updated to latest version!");
        }

        /// <summary>
        /// Seeks the theme colors, if based on the theme color, or the resource found within the resource
        /// dictionary, which is the default app theme.
        /// </summary>
        private void FetchResourceColors()
        {
            // An empty lookup result keeps the default ThemeColors. Only a value that converts to
            // a Color replaces BackgroundBrush4.
            var colorDisplay = ClientUtilities.GetResourceColorValue(Application.Current.Resources.MergedDictionaries,
                "Universe-Colors.xaml", "CODE.Framework-Application-BackgroundBrush4");

            if (!colorDisplay.IsNullOrWhiteSpace())
            {
                if (ColorConverter.ConvertFromString(colorDisplay) is Color color)
                {
                    ThemeColors.BackgroundBrush4 = color;
                }
            }
        }
    }
}
