/*
 * Runs a WPF settings tab for the local and multi-user network database: backing up, restoring and
 * clearing it, importing from a .dbc database, exporting standard protocols to CSV, and choosing
 * and saving a network database location. Construction loads the profile and then the database
 * details through the CalriRen service, and the form stays disabled until the details reply
 * arrives. Every command's can-execute includes IsFormEnabled. Operations clear that flag when
 * they start and set it back when they finish or bail out, so only one runs at a time. Invalidate
 * re-evaluates the commands whenever that flag or a multi-user setting changes. Slow work runs
 * through AsyncWorker.Execute as a background function plus a completion callback that shows
 * messages and re-enables the form, while StartViewModel.Current supplies the shared loading
 * overlay and the close and restart hooks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading.Tasks;
using System.IO;
using CODE.Framework.Core.Utilities;
using CODE.Framework.Services.Client;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;
using CalriRen.WPF.Controllers;
using CalriRen.WPF.Models.Common;
using CalriRen.WPF.Models.Home;
using CalriRen.WPF.Utility;
using CalriRen.DataConverter;
using CalriRen.WPF.Views.User;
using CalriRen.Services.Implementation;

namespace CalriRen.WPF.Models.User
{
    /// <summary>
    /// View model for the Data Control Tab
    /// </summary>
    public class DataControlViewModel : BaseViewModel
    {
        /// <summary>
        /// Busy flag and can-execute gate for every command; it starts false, so every command is
        /// disabled until the first database-details reply re-enables the form.
        /// </summary>
        private bool _isFormEnabled;

        /// <summary>
        /// Defaults to true, and AddActions reads it during construction, so the Save command is
        /// only created if this is false at that point.
        /// </summary>
        private bool _hideMultiUserDatabaseOptions = true;
        /// <summary>
        /// Backing field for IsMultiUser; PromptUserToProvideOfficeLocation writes it directly to
        /// turn multi-user off without running the setter's side effects.
        /// </summary>
        private bool _isMultiUser = false;
        /// <summary>
        /// Empty means no network location is chosen; the Save command requires it to be blank
        /// exactly when IsMultiUser is false and non-blank when it is true.
        /// </summary>
        private string _networkDataBaseLocation = string.Empty;
        /// <summary>
        /// Dirty flag for the multi-user settings: the IsMultiUser and NetworkDataBaseLocation
        /// setters raise it, and it is cleared after the settings load and after a successful save.
        /// </summary>
        private bool _changesMadeToMultiUserPreferences = false;
        /// <summary>
        /// Derived flag, recomputed only when details load or a save succeeds: true when multi-user
        /// is on and a non-blank location is set.
        /// </summary>
        private bool _linkedToNetworkDatabase = false;
        /// <summary>
        /// Set by DoBrowse when the user picks a folder for a new network database rather than an
        /// existing file, and sent with the save request as NewDatabase.
        /// </summary>
        private bool _isNewDatabase = false;
        /// <summary>
        /// Starts as an empty instance so Profile.Office can be read before the profile reply
        /// arrives; GetProfile maps the reply onto this same object.
        /// </summary>
        private ProfileInformation _profile = new ProfileInformation();
        /// <summary>
        /// Carries the chosen CSV path from ExportProtocols to ExportToCSV, which reads it inside
        /// its worker and again in its success message.
        /// </summary>
        private string _csvExportFilePath = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public DataControlViewModel()
        {
            // GetProfile goes first so that IsFormEnabled is set false and the profile request
            // starts. Database details are requested only after the profile reply arrives, and
            // their reply enables the form.
            GetProfile();
            // The commands are built after GetProfile has already set IsFormEnabled to false, and
            // that assignment calls Invalidate before any command exists, which is why Invalidate
            // uses null-conditional calls.
            AddActions();
        }

        /// <summary>
        /// Method to retrieve database details
        /// </summary>
        private void GetDatabaseDetails()
        {
            // Disables the form for the two-step query; the completion callback re-enables it
            // whether or not the query succeeded.
            IsFormEnabled = false;
            try
            {
                // The worker folds both service replies into one GetMultiUserPreferenceResponse,
                // so the callback handles a single shape: success with the preference, or failure
                // carrying the first error met.
                AsyncWorker.Execute(() =>
                {
                    GetDatabaseDetailsResponse dbVersionDetailsResponse = new GetDatabaseDetailsResponse();
                    // The response starts as a non-null object, so it can only become null if the
                    // service returns null; that case is turned into a failure below.
                    ServiceClient.Call<ICalriRenService>(s => { dbVersionDetailsResponse = s.GetDatabaseDetails(new GetDatabaseDetailsRequest()); });
                    if (dbVersionDetailsResponse == null)
                        dbVersionDetailsResponse = new GetDatabaseDetailsResponse {Success = false, FailureInformation = "Unable to communicate with the service."};

                    // Three outcomes: details failed, so the failure is passed on; version above
                    // 0, so the preference is fetched; version 0 or below, so the result is
                    // single-user success with no location. Example: version 0 gives Success true
                    // and IsMultiUser false without a second call.
                    if (dbVersionDetailsResponse.Success)
                    {
                        // check if version is greater than 0, only versions greater than 0 are installed as multi user
                        if (dbVersionDetailsResponse.DatabaseDetails.Version > 0)
                        {
                            // if version is greater than 0, get multi-user preference
                            GetMultiUserPreferenceResponse response = new GetMultiUserPreferenceResponse();
                            // Second service call, still on the worker, made only for databases
                            // whose version is above 0.
                            ServiceClient.Call<ICalriRenService>(s => { response = s.GetMultiUserPreference(new GetMultiUserPreferenceRequest()); });
                            if (response == null)
                                response = new GetMultiUserPreferenceResponse {Success = false, FailureInformation = "Unable to communicate with the service."};

                            return response;
                        }
                        else
                            return new GetMultiUserPreferenceResponse
                            {
                                Success = true, // return a successful response
                                IsMultiUser = false // multi user preference will always be false for unsupported versions
                            };
                    }
                    else
                        // return unsuccessful response when getting database version is unsuccessful
                        return new GetMultiUserPreferenceResponse {Success = dbVersionDetailsResponse.Success, FailureInformation = dbVersionDetailsResponse.FailureInformation};
                }, response =>
                {
                    // A failure shows its message but still falls through to clear the dirty flag
                    // and enable the form, so the tab stays usable with its default values.
                    if (!response.Success)
                        Controller.Message(response.FailureInformation);
                    else
                    {
                        // Order matters: the IsMultiUser setter empties NetworkDataBaseLocation
                        // and marks changes, so the location must be assigned after it.
                        // IsFormEnabled is still false here, so the setter's office prompt is
                        // skipped.
                        IsMultiUser = response.IsMultiUser;
                        NetworkDataBaseLocation = response.NetworkDataBaseLocation;
                        // Computed from the values just loaded: multi-user with a non-blank path
                        // counts as linked.
                        LinkedToNetworkDatabase = IsMultiUser && !string.IsNullOrWhiteSpace(NetworkDataBaseLocation);
                    }
                    // Both setters above marked the preferences dirty, but loaded values are not
                    // user edits, so the flag is reset before IsFormEnabled re-evaluates the Save
                    // command.
                    ChangesMadeToMultiUserPreferences = false;
                    IsFormEnabled = true;
                });

            }
            catch (Exception ex)
            {
                // Logs the exception; IsFormEnabled is left as set at the top of the method.
                LoggingMediator.Log(ex);
            }
        }

        /// <summary>
        /// Method to retrieve the profile, then the database details
        /// </summary>
        private void GetProfile()
        {
            // The form stays disabled across both requests: this reply does not enable it but
            // chains to GetDatabaseDetails, whose reply does.
            IsFormEnabled = false;
            try
            {
                AsyncWorker.Execute(() =>
                                    {
                                        GetProfileResponse getProfileResponse = new GetProfileResponse();
                                        ServiceClient.Call<ICalriRenService>(s => { getProfileResponse = s.GetProfile(new GetProfileRequest()); });
                                        if (getProfileResponse == null)
                                            getProfileResponse = new GetProfileResponse {Success = false, FailureInformation = "Unable to communicate with the service."};
                                        return getProfileResponse;
                                    }, response =>
                                       {
                                           // GetDatabaseDetails is called on success and on
                                           // failure, so a failed profile load still ends with the
                                           // form enabled once the details return.
                                           if (!response.Success) Controller.Message(response.FailureInformation);
                                           else
                                           {
                                               // Maps the reply onto the existing Profile object;
                                               // the Profile property is not reassigned, so no
                                               // Profile change notification is raised here.
                                               Mapper.Map(response.Profile, Profile);
                                           }
                                           GetDatabaseDetails();
                                       });
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
            }
        }

        #region Commands

        /// <summary>
        /// Restore database command
        /// </summary>
        public IViewAction RestoreCommand { get; set; }

        /// <summary>
        /// Restore database from archive command
        /// </summary>
        public IViewAction RestoreFromArchiveCommand { get; set; }

        /// <summary>
        /// Backup database command
        /// </summary>
        public IViewAction BackupCommand { get; set; }

        /// <summary>
        /// Import database command
        /// </summary>
        public IViewAction ImportCommand { get; set; }

        /// <summary>
        /// Clear database command
        /// </summary>
        public IViewAction ClearCommand { get; set; }

        /// <summary>
        /// Close view command
        /// </summary>
        public IViewAction CloseCommand { get; set; }

        /// <summary>
        /// Multi-User preference save command
        /// </summary>
        public IViewAction SaveMultiUserPreferenceCommand { get; set; }

        /// <summary>
        /// Browse for multi-user database command
        /// </summary>
        public IViewAction BrowseCommand { get; set; }

        /// <summary>
        /// Export Standard protocols with frequencies command
        /// </summary>
        public IViewAction ExportStandardProtocolsWithFrequenciesCommand { get; set; }

        /// <summary>
        ///  Export Standard protocols w/o frequencies command
        /// </summary>
        public IViewAction ExportStandardProtocolsCommand { get; set; }

        /// <summary>
        /// Open App Data command
        /// </summary>
        public IViewAction OpenAppDataLocationCommand { get; set; }

        /// <summary>
        /// Runs DoNetworkImport; like Browse and NetworkBackup, it is enabled only while the form
        /// is enabled and multi-user is on.
        /// </summary>
        public IViewAction NetworkImportCommand { get; set; }

        /// <summary>
        /// Runs DoNetworkBackup, which copies the file at GetDatabasePath rather than the local
        /// database path.
        /// </summary>
        public IViewAction NetworkBackupCommand { get; set; }


        /// <summary>
        /// Creates all the commands and adds the actions
        /// </summary>
        private void AddActions()
        {
            // Every can-execute lambda includes IsFormEnabled, so a running operation disables
            // every command; Invalidate has to run after any value these lambdas read changes.
            ImportCommand = new ViewAction("Import Database", false, (a, o) => ImportPrompt(), (a, o) => IsFormEnabled, id: "Import");
            // Both export commands share the id Export and differ only in whether frequency pairs
            // are fetched and written.
            ExportStandardProtocolsWithFrequenciesCommand = new ViewAction("Export Standard Protocols w Freq.", false, (a, o) => ExportProtocols(true), (a, o) => IsFormEnabled, id: "Export");
            ExportStandardProtocolsCommand = new ViewAction("Export Standard Protocols", false, (a, o) => ExportProtocols(false), (a, o) => IsFormEnabled, id: "Export");
            BackupCommand = new ViewAction("Backup Database", false, (a, o) => DoBackup(), (a, o) => IsFormEnabled, id: "Backup");
            RestoreCommand = new ViewAction("Restore Backup", false, (a, o) => DoRestore(), (a, o) => IsFormEnabled, id: "Restore");
            // Same restore flow as RestoreCommand, except the open dialog starts in the Archive
            // folder under the local app-data path.
            RestoreFromArchiveCommand = new ViewAction("Restore From Archive", false, (a, o) => DoRestore(Path.Combine(DatabaseUtilities.GetLocalAppDataPath(), "Archive")), (a, o) => IsFormEnabled, id: "RestoreArchive");
            ClearCommand = new ViewAction("Clear Database", false, (a, o) => DoClear(), (a, o) => IsFormEnabled, id: "Clear");
            // Browse and the two network commands also need IsMultiUser, which is why the
            // IsMultiUser setter calls Invalidate.
            BrowseCommand = new ViewAction("Browse", false, (a, o) => DoBrowse(), (a, o) => IsFormEnabled && IsMultiUser, id: "Browse");
            NetworkImportCommand = new ViewAction("Network Import", false, (a, o) => DoNetworkImport(), (a, o) => IsFormEnabled && IsMultiUser, id: "NW-Import");
            NetworkBackupCommand = new ViewAction("Network Backup", false, (a, o) => DoNetworkBackup(), (a, o) => IsFormEnabled && IsMultiUser, id: "NW-Backup");
            // Opens the local app-data folder directly, without changing IsFormEnabled or any
            // other state.
            OpenAppDataLocationCommand = new ViewAction("Open App Data Location", false, (a, o) => ClientUtilities.OpenFolderInFileExplorer(DatabaseUtilities.GetLocalAppDataPath()), (a, o) => IsFormEnabled, id: "OpenAppDataLocation");
            CloseCommand = new ViewAction("Close", false, (a, o) => DoClose(), (a, o) => IsFormEnabled, id: "Close");

            // With the field's default of true, Save is not created,
            // SaveMultiUserPreferenceCommand stays null, and Invalidate skips it through its
            // null-conditional call.
            if (!HideMultiUserDatabaseOptions)
            {
                // Save needs pending changes plus a consistent pair: multi-user with a non-blank
                // location, or single-user with a blank one. Example: IsMultiUser true with an
                // empty location keeps Save disabled until Browse fills the location in.
                SaveMultiUserPreferenceCommand = new ViewAction("Save", false, (a, o) => DoSaveMultiUserPreference(), (a, o) => IsFormEnabled && ChangesMadeToMultiUserPreferences && 
                                                                ((IsMultiUser && !string.IsNullOrWhiteSpace(NetworkDataBaseLocation)) || (!IsMultiUser && string.IsNullOrWhiteSpace(NetworkDataBaseLocation))), id: "Save");
                Actions.Add(SaveMultiUserPreferenceCommand);
            }
            // Only Save and Close are put into Actions; the other commands are reachable only
            // through their properties.
            Actions.Add(CloseCommand);
        }

        #endregion

        #region Execute Command Functions

        /// <summary>
        /// Method to prompt for import options
        /// </summary>
        private void ImportPrompt()
        {
            // Repeats the can-execute check, so a call that arrives while another operation is
            // running does nothing.
            if (IsFormEnabled)
            {
                IsFormEnabled = false;                
                // The worker shows the loading overlay and runs InstallOleDB, and its bool result
                // gates the rest: false ends the import with an error message and re-enables the
                // form.
                AsyncWorker.Execute(() =>
                {
                    StartViewModel.Current.LoadingTextUpdate("Importing database, Please wait...");
                    StartViewModel.Current.LoadingVisibilityToggle(true);
                    return StartViewModel.Current.InstallOleDB();
                }, success =>
                {
                    // check if db converter is installed
                    if (!success)
                    {
                        Controller.Message("Import unsuccessful.\r\n\r\nInstallation of OLE DB is required to import from a CalriRen 2.0 database.", "Import Error");
                        IsFormEnabled = true;
                    }
                    else
                    {
                        // Only .dbc files are offered, matching the file the converter receives as
                        // foxProDatbaseLocation.
                        var fileFilter = FileFilterX.FileFilterBuilder(false, new[]
                                                                              {
                                                                                  new Filter { Extension = new[] { "dbc", "DBC" }, FileName = "Database File" },                                                                                  
                                                                              });
                        string filepath;
                        // Cancelling the dialog leads to the else branch at the end, which hides
                        // the overlay and re-enables the form.
                        if (FileSelectX.OpenDialog("Please select your existing database.", fileFilter, string.Empty, Environment.SpecialFolder.Personal, out filepath))
                        {
                            // check if file selected is wrong file
                            if (Path.GetFileName(filepath).Contains("Upsize"))
                            {
                                // Any file name containing Upsize is rejected. IsFormEnabled is
                                // set true before ImportPrompt is called again because its guard
                                // would otherwise return at once, and the user is taken back
                                // through the OLE DB check and the file dialog.
                                Controller.Message("The selected file is incorrect, the Database file which you need to select is likely named 'calriren.dbc'.", "Incorrect File Selected");
                                IsFormEnabled = true;
                                ImportPrompt();
                            }
                            else
                            {
                                // reuse database import prompt
                                #region Message Box
                                var vm = new DatabaseImportMessageViewModel {CanImportProfile = true };
                                // The message box hosts DatabaseImportMessageViewModel, whose
                                // Import flags feed the converter; CanImportProfile true lets this
                                // local import include the profile. The callback runs when the box
                                // closes and goes on only if the result is Yes.
                                Controller.Message("Database Import", "Message", MessageBoxButtons.OK, MessageBoxImages.Information, MessageBoxResults.OK, s =>
                                    {
                                        // A null result or missing ModelMessageBox is treated like
                                        // a cancel: the overlay is hidden and the form re-enabled.
                                        if (s != null && s.ModelMessageBox != null)
                                        {
                                            // import confirmed just call the data converter
                                            if (s.ModelMessageBox.Result == MessageBoxResults.Yes && vm != null)
                                            {
                                                AsyncWorker.Execute(() =>
                                                {
                                                    // The conversion runs on the worker with isMultiUser
                                                    // false, using the import choices read from the
                                                    // dialog's view model.
                                                    var converter = new DataConverter.DataConverter();
                                                    KeyValuePair<string, bool> convertResult = converter.ConvertData(new DataConverterParameters
                                                                                                                     {
                                                                                                                         foxProDatbaseLocation = filepath,
                                                                                                                         importProfile = vm.ImportProfile,
                                                                                                                         importClients = vm.ImportClients,
                                                                                                                         importProtocols = vm.ImportProtocols,
                                                                                                                         isMultiUser = false
                                                                                                                     });
                                                    return convertResult;
                                                }, convertResponse =>
                                                {
                                                    // The overlay is hidden and the form enabled on
                                                    // every conversion outcome, before any result
                                                    // message.
                                                    StartViewModel.Current.LoadingVisibilityToggle(false);
                                                    IsFormEnabled = true;
                                                    // there is error message
                                                    if (convertResponse.Value)
                                                    {
                                                        // display error message here
                                                        DatabaseImportErrorMessageViewModel errorMessageViewModel = new DatabaseImportErrorMessageViewModel(convertResponse.Key);
                                                        // The converter's bool Value set to true marks an
                                                        // error, and its Key string is passed to the
                                                        // error-message view for display.
                                                        Controller.Message("Database Restore", "Message", MessageBoxButtons.OK, MessageBoxImages.Information,
                                                                                   MessageBoxResults.OK, null, null, errorMessageViewModel, "DatabaseImportErrorMessage", typeof(CommonController));
                                                    }
                                                    else
                                                    {
                                                        // A false Value means the conversion reported no
                                                        // error, so only a plain completion message is
                                                        // shown.
                                                        Controller.Message("Database import completed.",
                                                                               Properties.Resources.MessageHeader_RestoreDatabase, MessageBoxButtons.OK, MessageBoxImages.Information, MessageBoxResults.OK);
                                                    }
                                                }, this);
                                            }
                                            else
                                            {
                                                StartViewModel.Current.LoadingVisibilityToggle(false);
                                                IsFormEnabled = true;
                                            }
                                        }
                                        else
                                        {
                                            StartViewModel.Current.LoadingVisibilityToggle(false);
                                            IsFormEnabled = true;
                                        }
                                    }, null, vm, "DatabaseImportMessage", typeof(CommonController));
                                #endregion
                            }
                        }
                        else
                        {
                            StartViewModel.Current.LoadingVisibilityToggle(false);
                            IsFormEnabled = true;
                        }
                    }
                }, this);                
            }
        }

        /// <summary>
        /// Method to prompt export of protocols
        /// </summary>
        /// <param name="includeFrequencyPairs">Flag to include frequency pairs in export or not.</param>
        private void ExportProtocols(bool includeFrequencyPairs)
        {
            // Mirrors the command's can-execute. Unlike most operations, the form is disabled only
            // after a path is chosen, while PromptCSVSaveLocation has already shown the overlay.
            if (IsFormEnabled)
            {
                // Cleared first, so a cancelled prompt leaves no path from an earlier export.
                _csvExportFilePath = string.Empty;
                string outputFile;
                if (PromptCSVSaveLocation(out outputFile))
                {
                    IsFormEnabled = false;
                    // Stored in the field because ExportToCSV reads the path later, inside its own
                    // worker.
                    _csvExportFilePath = outputFile;
                    // Fetch Standard protocols
                    AsyncWorker.Execute(() => FetchStandardProtocols(includeFrequencyPairs), response => ExportToCSV(response, includeFrequencyPairs), this);
                }
                else
                    StartViewModel.Current.LoadingVisibilityToggle(false);
            }
        }

        /// <summary>
        /// Shows the overlay before the dialog, then a SaveFileDialog filtered to .csv that starts
        /// on the desktop. It returns true only when ShowDialog returns true; false and null both
        /// mean cancel, and the caller then hides the overlay.
        /// </summary>
        private bool PromptCSVSaveLocation(out string filePath)
        {
            StartViewModel.Current.LoadingTextUpdate("Exporting Protocols, Please wait...");
            StartViewModel.Current.LoadingVisibilityToggle(true);
            
            var filter = FileFilterX.FileFilterBuilder(false, new[]{new Filter { Extension = new[] { "csv", "CSV" }, FileName = "CalriRen Protocol" }});
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog
                                                 {
                                                     Filter = filter,
                                                     InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                                                     Title = "Select location where to export protocols"
                                                 };
            var showdialog = sfd.ShowDialog();
            // filePath has to be assigned on every path because it is an out parameter; callers
            // use it only when the result is true.
            filePath = sfd.FileName;
            return showdialog.HasValue && showdialog.Value;
        }

        /// <summary>
        /// Runs on the worker thread; the request tells the service whether to include frequency
        /// pairs.
        /// </summary>
        private GetStandardProtocolsResponse FetchStandardProtocols(bool includeFrequencyPairs)
        {
            GetStandardProtocolsResponse response = null;
            GetStandardProtocolsRequest request = new GetStandardProtocolsRequest {IncludeFrequencyPairs = includeFrequencyPairs};
            ServiceClient.Call<ICalriRenService>(s => { response = s.GetStandardProtocols(request); });
            // A response left null by the call is replaced with a failure, so ExportToCSV never
            // receives null.
            if (response == null)
                response = new GetStandardProtocolsResponse {FailureInformation = "Unable to communicate with the server.", Success = false};

            return response;
        }

        /// <summary>
        /// Runs as the fetch's completion callback. A failed fetch ends the export here; otherwise
        /// a second worker sends the fetched protocols and the stored path to the report service,
        /// which writes the CSV.
        /// </summary>
        private void ExportToCSV(GetStandardProtocolsResponse response, bool includeFrequencyPairs)
        {
            if (!response.Success)
            {
                Controller.Message(response.FailureInformation, Properties.Resources.MessageHeader_ExportProtocol);
                // On this failure path the overlay is hidden and the form re-enabled, matching the
                // end of the success path.
                StartViewModel.Current?.LoadingVisibilityToggle(false);
                IsFormEnabled = true;
            }
            else
            {
                // Save to CSV
                AsyncWorker.Execute(() =>
                                    {
                                        SaveProtocolsToCsvResponse saveResponse = null;
                                        // The protocols go from the fetch response straight into
                                        // the save request, with the same IncludeFrequencyPairs
                                        // flag used to fetch them.
                                        ServiceClient.Call<IReportService>(s => { saveResponse = s.SaveProtocolsToCsv(new SaveProtocolsToCsvRequest {FilePath = _csvExportFilePath, Protocols = response.Protocols, IncludeFrequencyPairs = includeFrequencyPairs}); });
                                        if (saveResponse == null)
                                            saveResponse = new SaveProtocolsToCsvResponse {Success = false, FailureInformation = "Unable to export protocols."};
                                        
                                        return saveResponse;
                                    }, saveResponse =>
                                       {
                                           // Whether the save succeeded or failed, the overlay is
                                           // hidden and the form re-enabled afterwards, which ends
                                           // the export.
                                           if (!saveResponse.Success)
                                               Controller.Message(saveResponse.FailureInformation, Properties.Resources.MessageHeader_ExportProtocol);
                                           else
                                           {
                                               Controller.Message("Standard Protocols exported to: '" + _csvExportFilePath + "'");
                                           }

                                           StartViewModel.Current?.LoadingVisibilityToggle(false);
                                           IsFormEnabled = true;
                                       }, this);
            }
        }

        /// <summary>
        /// Function to backup database
        /// </summary>
        private void DoBackup()
        {
            // Guard mirrors can-execute; the flag is cleared immediately so the dialogs below run
            // with every command disabled.
            if (IsFormEnabled)
            {
                IsFormEnabled = false;

                string saveLocation;
                // SaveDialog here yields a folder; cancelling it re-enables the form without a
                // message.
                if (FileSelectX.SaveDialog(out saveLocation))
                {
                    string db = DatabaseUtilities.GetLocalDatabasePath(DatabaseUtilities.DataBaseName);
                    // The backup name is the local database file name without its extension plus
                    // -Local.db. Example: a file named Data.db is saved as Data-Local.db in the
                    // chosen folder.
                    var newLoc = Path.Combine(saveLocation, Path.GetFileNameWithoutExtension(db) + "-Local.db");
                    bool canSave = true;

                    // An existing file with that name needs the user's consent; declining ends
                    // with Database Backup cancelled.
                    if (File.Exists(newLoc))
                    {
                        bool choice = ClientUtilities.SimpleMessagePrompt("The selected location already has a file of this name. Overwrite?", "Database Backup");
                        if (!choice)
                        {
                            canSave = false;
                        }
                    }

                    if (canSave)
                    {
                        // The copy runs on the worker with overwrite on, since consent was already
                        // given; canSave is captured by the lambda, so the catch can mark the
                        // failure.
                        AsyncWorker.Execute(() =>
                                            {
                                                try
                                                {
                                                    File.Copy(db, newLoc, true);
                                                }
                                                catch (Exception ex)
                                                {
                                                    LoggingMediator.Log(ex);
                                                    canSave = false;
                                                }
                                                // Success is reported only when the copy ran without
                                                // error and the target file exists after it.
                                                return new { BackupSuccess = canSave && File.Exists(newLoc), NewLoc = newLoc };
                                            }, response =>
                                               {
                                                   // BackupSuccess chooses between the two messages,
                                                   // and the form is re-enabled either way.
                                                   if (response.BackupSuccess)
                                                   {
                                                       Controller.Message("Backup complete. Saved backup can be located at:\r\n" + response.NewLoc + ".");
                                                   }
                                                   else
                                                   {
                                                       Controller.Message("Backup was unsuccessful.\r\n\r\nDatabase was not able to be copied to selected location.");
                                                   }
                                                   IsFormEnabled = true;
                                               }, this);
                    }
                    else
                    {
                        Controller.Message("Database Backup cancelled.");
                        IsFormEnabled = true;
                    }
                }
                else
                    IsFormEnabled = true;
            }
        }

        /// <summary>
        /// Function to restore database
        /// </summary>
        private void DoRestore(string initialOpenDialogDirectory = "")
        {
            // Guard mirrors can-execute; the form is disabled before the confirmation and file
            // dialogs open.
            if (IsFormEnabled)
            {
                IsFormEnabled = false;

                // Confirmation comes first because restoring replaces the current local database;
                // declining re-enables the form.
                if (!ClientUtilities.SimpleMessagePrompt("Are you sure you wish to restore? Doing so will clear the current local database.", "Restore database backup"))
                    IsFormEnabled = true;
                else
                {
                    // Shows open-file-dialog that lets user select file to open
                    string openDialogDirectory = string.IsNullOrWhiteSpace(initialOpenDialogDirectory) ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop) : initialOpenDialogDirectory;
                    var fileFilter = FileFilterX.FileFilterBuilder(false, new[]
                                                                          {
                                                                              new Filter {Extension = new[] {"db", "DB"}, FileName = "Database File"},                                                                              
                                                                          });

                    string filepath;
                    // An empty initialOpenDialogDirectory falls back to the desktop, as
                    // RestoreCommand uses it; RestoreFromArchiveCommand passes the Archive folder.
                    // Cancelling the dialog re-enables the form.
                    bool isOpen = FileSelectX.OpenDialog("Please select your Database file", fileFilter, "db", openDialogDirectory, out filepath);
                    if (!isOpen)
                        IsFormEnabled = true;
                    else
                        AsyncWorker.Execute(() =>
                                            {
                                                // Snapshots the multi-user state before anything
                                                // changes, so the catch block can reconnect to the
                                                // same network location if a later step throws.
                                                bool wasMultiUser = IsMultiUser;
                                                string networkLocation = NetworkDataBaseLocation ?? "";

                                                // Every return in this worker builds an anonymous
                                                // type with the same Success and Message members in
                                                // the same order, which lets C# infer a single
                                                // result type for the completion callback.
                                                try
                                                {
                                                    #region Validate and Restore Local DB

                                                    // check if selected database is a network db
                                                    if (DatabaseUtilities.IsNetworkDB(filepath).IsNetworkDatabase)
                                                        return new
                                                               {
                                                                   Success = false,
                                                                   Message = "Selected database is for use with a network environment. Please select a different database."                                                                   
                                                               };

                                                    // defaults multi user connection to false and network location to empty
                                                    if (IsMultiUser)
                                                        DatabaseUtilities.LoadMultiUserDatabase(false);                                            

                                                    // The local database folder is cleaned up before the
                                                    // copy. The copy has no overwrite flag, so it throws
                                                    // if a file is still at the target, and the catch
                                                    // then reports failure.
                                                    DatabaseUtilities.DatabaseFolderCleanup();
                                                    // The chosen file becomes the local database, named
                                                    // DataBaseName plus .db.
                                                    File.Copy(filepath, DatabaseUtilities.GetLocalDatabasePath(DatabaseUtilities.DataBaseName + ".db"));
                                                    
                                                    // update database to latest version
                                                    RuntimeScriptsResponse runtimeScriptResponse = null;
                                                    // Asks the service to run its runtime scripts
                                                    // against the restored file; a failure is logged and
                                                    // the restore is reported as incomplete.
                                                    ServiceClient.Call<ICalriRenService>(s => { runtimeScriptResponse = s.RuntimeScripts(new RuntimeScriptsRequest()); });
                                                    if (runtimeScriptResponse == null)
                                                        runtimeScriptResponse = new RuntimeScriptsResponse {Success = false, FailureInformation = "Unable to update database to latest version."};

                                                    if (!runtimeScriptResponse.Success)
                                                    {
                                                        LoggingMediator.Log("\r\nUnable to update database to latest version.\nError Message: " + runtimeScriptResponse.FailureInformation, LogEventType.Error);
                                                        return new {Success = false, Message = "Unable to complete the database restore process. Please try again. Upon further failure, contact the Harbor Lane Supplies team."};                                                        
                                                    }

                                                    // update that the migration has been completed for the backwards compatible database
                                                    if (!DatabaseUtilities.UpdateHasCompletedAppDataMigration())
                                                    {
                                                        // The restored file must also be flagged as having
                                                        // completed the app-data migration; if that flagging
                                                        // fails, the restore is reported as incomplete.
                                                        LoggingMediator.Log("\r\nFailed to flag database as having completed the AppData migration following Database Restore.");
                                                        return new { Success = false, Message = "Unable to complete the database restore process. Please try again. Upon further failure, contact the Harbor Lane Supplies team."};
                                                    }
                                                    #endregion
                                                }
                                                catch (Exception ex)
                                                {
                                                    // On an exception, a setup that was multi-user is
                                                    // reconnected to the location captured at the start,
                                                    // and then the error is logged.
                                                    if (wasMultiUser)
                                                        DatabaseUtilities.LoadMultiUserDatabase(true, networkLocation);

                                                    LoggingMediator.Log(ex);
                                                    return new {Success = false, Message = "Unable to complete the database restore process. Please try again. Upon further failure, contact the Harbor Lane Supplies team."};
                                                }
                                                return new {Success = true, Message = string.Empty};
                                            }, response =>
                                               {
                                                   // On success the tab closes, and Startup and
                                                   // LoadActions run again on the start view so the
                                                   // clients tab is reinitialised; the message is shown
                                                   // after that.
                                                   string finalReply = "Restore complete.";
                                                   if (response.Success)
                                                   {
                                                       DoClose();

                                                       // clients tab needs to be reinitialized, here is the perfect place and all related to this function
                                                       StartViewModel.Current.Startup();
                                                       StartViewModel.Current.LoadActions();
                                                   }
                                                   else
                                                   {
                                                       // On failure the worker's message is appended to the
                                                       // generic text.
                                                       finalReply = "Restore did not successfully complete.\r\n" + response.Message;
                                                   }
                                                   Controller.Message(finalReply);
                                                   // The form is re-enabled on both paths, including
                                                   // after the view has been closed on success.
                                                   IsFormEnabled = true;
                                               }, this);
                }
            }
        }

        /// <summary>
        /// Function to clear database
        /// </summary>
        private void DoClear()
        {
            // The lock test runs before the IsFormEnabled guard and before any prompt, so a
            // database in use is refused with a message even while another operation is running.
            string db = DatabaseUtilities.GetLocalDatabasePath(DatabaseUtilities.DataBaseName);

            #region Check if file is in use first

            if (FileUtilities.IsFileLocked(new FileInfo(db)))
            {
                Controller.Message("Unable to clear Database as it is currently in use.");
                return;
            }

            #endregion

            if (IsFormEnabled)
            {
                IsFormEnabled = false;

                // A clear always backs up first; a declined prompt, a cancelled folder dialog or a
                // declined overwrite each end with the form re-enabled.
                if (ClientUtilities.SimpleMessagePrompt("Are you sure you wish to clear the database? Doing so will clear all current data.\r\n\r\nA backup will be created prior to clear.", "Clear Database"))
                {
                    string location;
                    if (FileSelectX.SaveDialog(out location))
                    {
                        // Builds the backup name: -Local is appended to the extension-less name
                        // unless it already contains Local, and then the original extension is
                        // added back. Example: Data.db gives Data-Local.db, while Data-Local.db
                        // stays Data-Local.db.
                        string appendStart = Path.GetFileNameWithoutExtension(db);
                        if (!appendStart.Contains("Local"))
                            appendStart += "-Local";
                        appendStart += Path.GetExtension(db);

                        var newLoc = Path.Combine(location, appendStart);
                        bool canBackup = true;

                        if (File.Exists(newLoc))
                        {
                            bool choice = ClientUtilities.SimpleMessagePrompt("The selected location already has a file of this name. Overwrite?", "Database Backup");
                            if (!choice)
                            {
                                canBackup = false;
                            }
                        }

                        if (canBackup)
                        {
                            AsyncWorker.Execute(() =>
                                                {
                                                    // Snapshots the multi-user state, as the restore
                                                    // does, so the catch can reconnect if the copy or
                                                    // the cleanup throws.
                                                    var wasMultiUser = IsMultiUser;
                                                    string networkLocation = NetworkDataBaseLocation ?? "";

                                                    try
                                                    {
                                                        // defaults multi user connection to false and network location to empty
                                                        if (IsMultiUser)
                                                            DatabaseUtilities.LoadMultiUserDatabase(false);

                                                        // The folder cleanup that clears the database runs
                                                        // only after the backup file is confirmed present;
                                                        // if the copy throws, nothing is cleared.
                                                        File.Copy(db, newLoc, true);
                                                        if (File.Exists(newLoc))
                                                            DatabaseUtilities.DatabaseFolderCleanup();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        if (wasMultiUser)
                                                            DatabaseUtilities.LoadMultiUserDatabase(true, networkLocation);

                                                        LoggingMediator.Log(ex);
                                                        canBackup = false;
                                                    }
                                                    // CanBackup turns false only when something in the
                                                    // try threw; if the copy ran but the file check
                                                    // failed, the cleanup was skipped yet CanBackup
                                                    // stays true.
                                                    return new { CanBackup = canBackup, NewLoc = newLoc };
                                                }, response =>
                                                   {
                                                       // On success the tab closes, the start view shows
                                                       // its initialisation message, the clear is logged,
                                                       // the actions are reloaded, and DBClear is set last.
                                                       if (response.CanBackup)
                                                       {
                                                           DoClose();
                                                           StartViewModel.Current.ShowInitialisationMessage();
                                                           Controller.Message("Database Clear is complete." + "\r\n\r\nSaved backup can be located at:\n\n" + response.NewLoc + ".\r\n\r\nDatabase will now initialise.");
                                                           // Centres the timestamp between the log box's bars.
                                                           // For a 22-character stamp, PadLeft(31) adds 9
                                                           // leading spaces and PadRight(42) adds 11 trailing
                                                           // ones, so the text between the bars is 42
                                                           // characters wide.
                                                           string header = string.Format("{0:yyyy/MM/dd HH:mm:ss tt}", DateTime.Now).PadLeft(31).PadRight(42);
                                                           LoggingMediator.Log("\r\n"
                                                               + "*------------------------------------------*" + "\r\n"
                                                               + "| Database cleared. Restarting CalriRen |" + "\r\n"
                                                               + "|" + header + "|" + "\r\n"
                                                               + "*------------------------------------------*" + "\r\n"
                                                           );
                                                           // clients tab needs to be reinitialized, here is the perfect place
                                                           StartViewModel.Current.LoadActions();

                                                           // The start view's DBClear flag is set only after
                                                           // the clear and the reload have both run.
                                                           StartViewModel.Current.DBClear = true;
                                                       }
                                                       else
                                                       {
                                                           // The else branch is reached only when the worker
                                                           // caught an exception, and the message says the
                                                           // database was not cleared.
                                                           Controller.Message("Database backup could not be created. Database was not cleared.");
                                                       }
                                                       IsFormEnabled = true;
                                                   }, this);
                        }
                        else
                        {
                            Controller.Message("Database Clear cancelled.");
                            IsFormEnabled = true;
                        }
                    }
                    else
                        IsFormEnabled = true;
                }
                else
                    IsFormEnabled = true;
            }
        }

        /// <summary>
        /// Function to close the view finally
        /// </summary>
        private void DoClose()
        {
            // Notifies the start view before the controller closes this view; restore and clear
            // call this from their completion callbacks after success.
            StartViewModel.Current.ClosingViewAction();
            Controller.CloseViewForModel(this);
        }

        /// <summary>
        /// Function to select an existing network database or a folder for a new one
        /// </summary>
        private void DoBrowse()
        {
            // Guard mirrors can-execute; every early return below sets the flag back to true.
            if (IsFormEnabled)
            {
                IsFormEnabled = false;
                // Reset so that only a new-folder choice below marks the location as a new
                // database.
                IsNewDatabase = false;

                // The prompt's return value is compared against these same strings, so the button
                // texts and the comparisons below must stay in step.
                string[] btns = { "Yes", "No, I want to create a new network database", "Cancel" };
                string choice = ClientUtilities.CustomMessagePrompt("Would you like to select an existing network database?", "Create new network location?", btns);
                string networkDataBaseLocation = string.Empty;

                // Cancel leaves the current location untouched; a return that matches none of the
                // three buttons falls through and clears the location at the end.
                if (btns[2] == choice)
                {
                    IsFormEnabled = true;
                    return;
                }
                
                if (btns[0] == choice)
                {
                    var fileFilter = FileFilterX.FileFilterBuilder(false, new[]
                                                                          {
                                                                              new Filter {Extension = new[] {"db", "DB"}, FileName = "Database File"},                                                                              
                                                                          });
                    // A cancelled dialog leaves the path blank, which skips the checks and clears
                    // the location at the end.
                    FileSelectX.OpenDialog("Please select your Database file...", fileFilter, "db", Environment.SpecialFolder.Desktop, out networkDataBaseLocation);
                    if (!String.IsNullOrWhiteSpace(networkDataBaseLocation))
                    {
                        // check if file location is a network location
                        if (!ClientUtilities.IsNetworkPath(networkDataBaseLocation))
                        {
                            // A file on the local PC is refused before the database itself is
                            // inspected.
                            Controller.Message("The selected file is located on your local PC, and is not a valid location for use as a Multi-User Network location.");
                            IsFormEnabled = true;
                            return;
                        }

                        // check if the database is a valid network database structure, table count is less than expected or more than expected
                        var validationResult = DatabaseUtilities.IsNetworkDB(networkDataBaseLocation);
                        // IsNetworkDB reports both the table structure and the network flag; the
                        // structure is checked first and its failure logged, then the flag.
                        if (!validationResult.IsValidStructure)
                        {
                            LoggingMediator.Log("\r\nSelected database had insufficient table data (less or more than required number of tables.");
                            Controller.Message("The selected database is not a multiuser database file. Please select another.");
                            IsFormEnabled = true;
                            return;
                        }

                        // check if the database is a network database file
                        if (!validationResult.IsNetworkDatabase)
                        {
                            Controller.Message("The selected database is not a multiuser database file. Please select another.");
                            IsFormEnabled = true;
                            return;
                        }

                        // reset the location based on path of the database file selected
                        string root = networkDataBaseLocation;
                        // The selected file is mapped to a root folder two levels above its
                        // "CalriRen" folder. Example: A\B\CalriRen\file.db gives A\B\Custom
                        // Care, whose parent is A\B, and the directory name of that is A. If the
                        // folder name does not end in "CalriRen", root stays as the file path,
                        // and the Directory.Exists check below rejects it.
                        if (File.Exists(networkDataBaseLocation) && Path.GetExtension(networkDataBaseLocation).Equals(".db", StringComparison.OrdinalIgnoreCase))
                        {
                            // first try getting parent directory, System.IO.Directory.GetParent throws exception for root paths
                            if (Path.GetDirectoryName(root) == null)
                            {
                                Controller.Message("Unable to determine the correct network database root path from the selected file. Ensure file is contained within a 'CalriRen' folder.");
                                IsFormEnabled = true;
                                return;
                            }

                            if (Path.GetDirectoryName(root).EndsWith("CalriRen", StringComparison.OrdinalIgnoreCase))
                            {
                                root = Directory.GetParent(Path.GetDirectoryName(root)).FullName;
                                root = Path.GetDirectoryName(root);
                            }

                            if (!Directory.Exists(root))
                            {
                                Controller.Message("Unable to determine the correct network database root path from the selected file. Ensure the the file is contained within a 'CalriRen' folder.");
                                IsFormEnabled = true;
                                return;
                            }

                            // show confirm dialog box
                            bool confirmRootPath = ClientUtilities.SimpleMessagePrompt("Selected file is: " + networkDataBaseLocation + "\r\n\r\nRoot Path will be: " + root + "\r\n\r\nProceed with these settings?", "Network Path Selected");
                            // Declining the confirmation blanks root, so the location is cleared
                            // rather than set to the chosen file.
                            if (!confirmRootPath)
                                root = string.Empty;
                        }
                        else
                            root = string.Empty;


                        // The stored location is the derived root folder, not the path of the
                        // selected file.
                        networkDataBaseLocation = root;
                    }
                }

                else if (btns[1] == choice)
                {
                    // For a new database the dialog picks a folder, and that folder must pass the
                    // same network-path check as an existing file.
                    FileSelectX.SaveDialog("Select a folder location for your new database...", Environment.SpecialFolder.MyComputer, out networkDataBaseLocation);
                    if (!ClientUtilities.IsNetworkPath(networkDataBaseLocation))
                    {
                        Controller.Message("The selected folder is located on your local PC, and is not a valid location for use as a Multi-User Network location.");
                        IsFormEnabled = true;
                        return;
                    }

                    // Marked as new only after the network-path check has passed.
                    IsNewDatabase = true;
                }

                // Assigning through the setter raises the dirty flag even when the value is empty
                // or unchanged, which is what lets Save become available.
                NetworkDataBaseLocation = networkDataBaseLocation;
                IsFormEnabled = true;
            }
        }

        /// <summary>
        /// Function to import database from network
        /// </summary>
        private void DoNetworkImport()
        {
            // Same flow as ImportPrompt with three differences: the dialog text, CanImportProfile
            // false so the profile option is not offered, and a converter run with importProfile
            // false and isMultiUser true.
            if (IsFormEnabled)
            {
                IsFormEnabled = false;
                AsyncWorker.Execute(() =>
                                    {
                                        StartViewModel.Current.LoadingTextUpdate("Importing database, Please wait...");
                                        StartViewModel.Current.LoadingVisibilityToggle(true);
                                        return StartViewModel.Current.InstallOleDB();
                                    }, 
                success =>
                {
                    // check if db converter is installed
                    if (!success)
                    {
                        Controller.Message("Import unsuccessful.\r\n\r\nInstallation of OLE DB is required to import from a CalriRen 2.0 database.", "Import Error");
                        IsFormEnabled = true;
                    }
                    else
                    {
                        var fileFilter = FileFilterX.FileFilterBuilder(false, new[]
                                                                              {
                                                                                  new Filter { Extension = new[] { "dbc", "DBC" }, FileName = "Database File" },                                                                                  
                                                                              });
                        string filepath;
                        if (FileSelectX.OpenDialog("Please select your existing CalriRen 2.0 database.", fileFilter, string.Empty, Environment.SpecialFolder.Personal, out filepath))
                        {
                            // check if file selected is wrong file
                            if (Path.GetFileName(filepath).Contains("Upsize"))
                            {
                                Controller.Message("The selected file is incorrect, the Database file which you need to select is likely named 'calriren.dbc'.", "Incorrect File Selected");
                                IsFormEnabled = true;
                                // Re-entry after a rejected Upsize file; the form is re-enabled
                                // first so the guard lets the call through.
                                DoNetworkImport();
                            }
                            else
                            {
                                // reuse database import prompt
                                #region Message Box
                                var vm = new DatabaseImportMessageViewModel {CanImportProfile = false };
                                Controller.Message("Database Import", "Message", MessageBoxButtons.OK, MessageBoxImages.Information, MessageBoxResults.OK, s =>
                                    {
                                            if (s != null && s.ModelMessageBox != null)
                                            {
                                                // import confirmed just call the data converter
                                                if (s.ModelMessageBox.Result == MessageBoxResults.Yes && vm != null)
                                                {
                                                    AsyncWorker.Execute(() =>
                                                                        {
                                                                            var converter = new DataConverter.DataConverter();
                                                                            // Profile import is forced off here regardless of
                                                                            // the dialog, and isMultiUser true is passed to the
                                                                            // converter for this network import.
                                                                            KeyValuePair<string, bool> convertResult = converter.ConvertData(new DataConverterParameters
                                                                                                                                             {
                                                                                                                                                 foxProDatbaseLocation = filepath,
                                                                                                                                                 importProfile = false,
                                                                                                                                                 importClients = vm.ImportClients,
                                                                                                                                                 importProtocols = vm.ImportProtocols,
                                                                                                                                                 isMultiUser = true
                                                                                                                                             });
                                                                            return convertResult;
                                                                        }, 
                                                        convertResponse =>
                                                        {
                                                            // The overlay is hidden and the form enabled on
                                                            // every conversion outcome, as in ImportPrompt.
                                                            StartViewModel.Current.LoadingVisibilityToggle(false);
                                                            IsFormEnabled = true;
                                                            // there is error message
                                                            if (convertResponse.Value)
                                                            {
                                                                // display error message here
                                                                DatabaseImportErrorMessageViewModel errorMessageViewModel = new DatabaseImportErrorMessageViewModel(convertResponse.Key);
                                                                Controller.Message("Database Restore", "Message", MessageBoxButtons.OK, MessageBoxImages.Information,
                                                                                   MessageBoxResults.OK, null, null, errorMessageViewModel, "DatabaseImportErrorMessage", typeof(CommonController));
                                                            }
                                                            else
                                                            {
                                                                Controller.Message("Database import completed.",
                                                                                   Properties.Resources.MessageHeader_RestoreDatabase, MessageBoxButtons.OK, MessageBoxImages.Information, MessageBoxResults.OK);
                                                            }
                                                        }, this);
                                                }
                                                else
                                                {
                                                    StartViewModel.Current.LoadingVisibilityToggle(false);
                                                    IsFormEnabled = true;
                                                }
                                            }
                                            else
                                            {
                                                StartViewModel.Current.LoadingVisibilityToggle(false);
                                                IsFormEnabled = true;
                                            }
                                    }, null, vm, "DatabaseImportMessage", typeof(CommonController));
                                #endregion
                            }
                        }
                        else
                        {
                            StartViewModel.Current.LoadingVisibilityToggle(false);
                            IsFormEnabled = true;
                        }
                    }

                }, this);
            }
        }

        /// <summary>
        /// Mirrors DoBackup but copies the file at GetDatabasePath instead of the local path and
        /// names the copy with -Network.db. Example: a source named Data.db becomes Data-Network.db
        /// in the chosen folder.
        /// </summary>
        private void DoNetworkBackup()
        {
            if (IsFormEnabled)
            {
                IsFormEnabled = false;

                string saveLocation;
                if (FileSelectX.SaveDialog(out saveLocation))
                {
                    string db = DatabaseUtilities.GetDatabasePath(DatabaseUtilities.DataBaseName);
                    var newLoc = Path.Combine(saveLocation, Path.GetFileNameWithoutExtension(db) + "-Network.db");
                    bool canSave = true;

                    if (File.Exists(newLoc))
                    {
                        bool choice = ClientUtilities.SimpleMessagePrompt("The selected location already has a file of this name. Overwrite?", "Database Backup");
                        if (!choice)
                        {
                            canSave = false;
                        }
                    }

                    if (canSave)
                    {
                        AsyncWorker.Execute(() =>
                                            {
                                                try
                                                {
                                                    File.Copy(db, newLoc, true);
                                                }
                                                catch (Exception ex)
                                                {
                                                    LoggingMediator.Log(ex);
                                                    canSave = false;
                                                }
                                                // As in DoBackup, success needs both a copy that did
                                                // not throw and the target file existing afterwards.
                                                return new { BackupSuccess = canSave && File.Exists(newLoc), NewLoc = newLoc };
                                            }, response =>
                                               {
                                                   if (response.BackupSuccess)
                                                   {
                                                       Controller.Message("Backup complete. Saved backup can be located at:\r\n" + response.NewLoc + ".");
                                                   }
                                                   else
                                                   {
                                                       Controller.Message("Backup was unsuccessful.\r\n\r\nDatabase was not able to be copied to selected location.");
                                                   }
                                                   IsFormEnabled = true;
                                               }, this);
                    }
                    else
                    {
                        Controller.Message("Database Backup cancelled.");
                        IsFormEnabled = true;
                    }
                }
                else
                    IsFormEnabled = true;
            }
        }

        /// <summary>
        /// Function to save multi-user preference to server
        /// </summary>
        private void DoSaveMultiUserPreference()
        {
            // Guard mirrors can-execute; the form stays disabled across the confirmation and the
            // service call.
            if (IsFormEnabled)
            {
                IsFormEnabled = false;
                // The overlay is hidden first and then shown again with new text by the first
                // worker, which does nothing else and returns true.
                StartViewModel.Current.LoadingVisibilityToggle(false);
                AsyncWorker.Execute(() =>
                                    {
                                        StartViewModel.Current.LoadingTextUpdate("Creating Network Database, Please wait...");
                                        StartViewModel.Current.LoadingVisibilityToggle(true);
                                        return true;
                                    }, 
                                    loadResponse =>
                {
                    // The confirmation is asked after the overlay is up; declining re-enables the
                    // form and hides the overlay again.
                    if (ClientUtilities.SimpleMessagePrompt("You have made changes to multi-user preferences.\r\n\r\nAre you sure you wish to continue with save?", "Alert"))
                    {
                        // switching to multi-user or from one multi-user location to another
                        try
                        {
                            AsyncWorker.Execute(() =>
                                                {
                                                    // Turning multi-user off logs the disconnect before
                                                    // the save call, using the profile's office and the
                                                    // Windows user name.
                                                    if (!IsMultiUser)
                                                    {                                                        
                                                        LoggingMediator.Log($"\r\n{DateTime.Now:yyyy/MM/dd HH:mm:ss tt}: Office '{Profile.Office}' (User: '{Environment.UserName}') disconnected from network database.");
                                                    }

                                                    SaveMultiUserPreferenceResponse response = new SaveMultiUserPreferenceResponse();
                                                    // The request carries the three values the tab
                                                    // holds: IsMultiUser, NetworkDataBaseLocation, and
                                                    // IsNewDatabase as set by DoBrowse.
                                                    SaveMultiUserPreferenceRequest request = new SaveMultiUserPreferenceRequest {IsMultiUser = IsMultiUser, NetworkDataBaseLocation = NetworkDataBaseLocation, NewDatabase = IsNewDatabase};
                                                    ServiceClient.Call<ICalriRenService>(s => { response = s.SaveMultiUserPreference(request); });
                                                    if (response == null)
                                                        response = new SaveMultiUserPreferenceResponse {Success = false, FailureInformation = "Unable to communicate with the service."};

                                                    return response;
                                                }, response =>
                                                   {
                                                       if (!response.Success)
                                                           Controller.Message(response.FailureInformation);
                                                       else
                                                       {
                                                           // LinkedToNetworkDatabase and the dirty flag change
                                                           // only on success; a failure leaves the edits
                                                           // pending, so they can be saved again.
                                                           LinkedToNetworkDatabase = IsMultiUser && !string.IsNullOrWhiteSpace(NetworkDataBaseLocation);
                                                           ChangesMadeToMultiUserPreferences = false;
                                                           if (LinkedToNetworkDatabase)
                                                           {    
                                                               LoggingMediator.Log($"\r\n{DateTime.Now:yyyy/MM/dd HH:mm:ss tt}: Office '{Profile.Office}' (User: '{Environment.UserName}') connected to network database '{NetworkDataBaseLocation}'.");
                                                           }
                                                           Controller.Message("Multi-User Preference Successfully Saved.");
                                                       }
                                                       StartViewModel.Current.LoadingVisibilityToggle(false);
                                                       IsFormEnabled = true;
                                                   }, this);
                        }
                        catch (Exception ex)
                        {

                            // The try covers only the call that schedules the save worker; the
                            // catch re-enables the form after logging.
                            LoggingMediator.Log(ex);
                            IsFormEnabled = true;
                        }
                    }
                    else
                    {
                        IsFormEnabled = true;
                        StartViewModel.Current.LoadingVisibilityToggle(false);
                    }
                });
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Invalidates all the commands
        /// </summary>
        private void Invalidate()
        {
            // Null-conditional calls are needed because IsFormEnabled is first set, and this runs,
            // before AddActions creates the commands, and Save may never be created at all.
            ImportCommand?.InvalidateCanExecute();
            ExportStandardProtocolsCommand?.InvalidateCanExecute();
            ExportStandardProtocolsWithFrequenciesCommand?.InvalidateCanExecute();
            BackupCommand?.InvalidateCanExecute();
            CloseCommand?.InvalidateCanExecute();
            ClearCommand?.InvalidateCanExecute();
            RestoreCommand?.InvalidateCanExecute();
            RestoreFromArchiveCommand?.InvalidateCanExecute();
            SaveMultiUserPreferenceCommand?.InvalidateCanExecute();
            BrowseCommand?.InvalidateCanExecute();
            NetworkImportCommand?.InvalidateCanExecute();
            NetworkBackupCommand?.InvalidateCanExecute();
            OpenAppDataLocationCommand?.InvalidateCanExecute();
        }

        /// <summary>
        /// Function to check if office is provided if no office provided, prompt user for office
        /// </summary>
        private void PromptUserToProvideOfficeLocation()
        {
            // Called from the IsMultiUser setter; skipped while the form is disabled, which covers
            // the load in GetDatabaseDetails, and skipped when an office is already set.
            if (IsFormEnabled && string.IsNullOrWhiteSpace(Profile.Office))
            {
                IsFormEnabled = false;

                // The overlay toggle is queued on a task rather than run inline.
                Task.Factory.StartNew(() => { StartViewModel.Current.LoadingVisibilityToggle(true); });

                // The dialog view model gets the same Profile object, and its OfficeText is copied
                // back into the profile when the box closes.
                NetworkOfficeLocationViewModel dialog = new NetworkOfficeLocationViewModel {Profile = Profile };
                Controller.Message("Database Import", "Message"
                    , MessageBoxButtons.OK, MessageBoxImages.Information, MessageBoxResults.OK, s =>
                    {
                        Profile.Office = dialog.OfficeText;
                        // A still-blank office turns multi-user off through the field, so the
                        // setter does not clear the location or prompt again; Invalidate then
                        // refreshes the commands that depend on IsMultiUser.
                        if (string.IsNullOrWhiteSpace(Profile.Office))
                            _isMultiUser = false;
                        Invalidate();

                        StartViewModel.Current.LoadingVisibilityToggle(false);
                        IsFormEnabled = true;
                    }, null, dialog, "NetworkOfficeLocation", typeof(CommonController));
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Flag for multi-user database options.
        /// </summary>
        public bool HideMultiUserDatabaseOptions
        {
            get { return _hideMultiUserDatabaseOptions; }
            set { _hideMultiUserDatabaseOptions = value; NotifyChanged("HideMultiUserDatabaseOptions"); }
        }

        /// <summary>
        /// Flag if database is multi user or not
        /// </summary>
        public bool IsMultiUser
        {
            get { return _isMultiUser; }
            set
            {
                // Every assignment, even of the same value, clears the location, marks changes,
                // refreshes the commands and may prompt for an office.
                _isMultiUser = value;
                NotifyChanged("IsMultiUser");
                // Clearing the location here is why callers set IsMultiUser before
                // NetworkDataBaseLocation, as GetDatabaseDetails does.
                NetworkDataBaseLocation = string.Empty;
                ChangesMadeToMultiUserPreferences = true;

                Invalidate();
                // The office prompt comes last, after the state and the commands are already
                // updated.
                PromptUserToProvideOfficeLocation();
            }
        }

        /// <summary>
        /// Network data base location
        /// </summary>
        public string NetworkDataBaseLocation
        {
            get { return _networkDataBaseLocation; }
            set
            {
                _networkDataBaseLocation = value;
                NotifyChanged("NetworkDataBaseLocation");
                // Any assignment marks the preferences dirty; GetDatabaseDetails resets the flag
                // after loading, and a successful save resets it too.
                ChangesMadeToMultiUserPreferences = true;

                Invalidate();
            }
        }

        /// <summary>
        /// Changes have been made to multi user preferences since last checked.
        /// </summary>
        public bool ChangesMadeToMultiUserPreferences
        {
            get { return _changesMadeToMultiUserPreferences; }
            // There is no Invalidate here; the Save command picks up a new value only when another
            // setter or IsFormEnabled invalidates it.
            set { _changesMadeToMultiUserPreferences = value; NotifyChanged("ChangesMadeToMultiUserPreferences"); }
        }

        /// <summary>
        /// Whether to users local client database is  linked to a network database
        /// </summary>
        public bool LinkedToNetworkDatabase
        {
            get { return _linkedToNetworkDatabase; }
            set { _linkedToNetworkDatabase = value; NotifyChanged("LinkedToNetworkDatabase"); }
        }

        /// <summary>
        /// Is new network database or selected from existing.
        /// </summary>
        public bool IsNewDatabase
        {
            get { return _isNewDatabase; }
            set { _isNewDatabase = value; NotifyChanged("IsNewDatabase"); }
        }

        /// <summary>
        /// Flag to fade the form when performing operations.
        /// </summary>
        public bool IsFormEnabled
        {
            get { return _isFormEnabled; }
            // Every change re-evaluates all the commands, which is how the busy state disables and
            // re-enables the whole tab.
            set
            {
                _isFormEnabled = value;
                NotifyChanged("IsFormEnabled");
                Invalidate();
            }
        }

        /// <summary>
        /// Profile Information
        /// </summary>
        public ProfileInformation Profile
        {
            get { return _profile; }
            // Replacing the object notifies bindings, but GetProfile maps into the existing object
            // instead and never calls this setter.
            set { _profile = value; NotifyChanged("Profile"); }
        }
        #endregion
    }
}
