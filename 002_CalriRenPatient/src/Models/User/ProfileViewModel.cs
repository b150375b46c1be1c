/*
 * Shows one client's details and protocols and lets the user choose how the COM port is found,
 * storing that choice through ICalriRenService. The constructor copies the client fields, fills
 * port choices 1 to 6, then starts a chain: GetComPortPreference loads the stored port, then
 * GetProtocols loads protocols and finally enables the form. IsFormEnabled is the shared gate:
 * while it is false, the AutoFind, ManualFind and SelectedPort setters update state without
 * saving, so loading values never writes them back. ComPort holds the last loaded or saved port,
 * where 0 means automatic.
 */
using CODE.Framework.Services.Client;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
namespace CalriRen.Patient.Models.User
{
    /// <summary>
    /// Main view model for providing a profile view of the client
    /// </summary>
    public class ProfileViewModel : ViewModel
    {
        #region Internal Variables
        /// <summary>
        /// Upper bound for the port list LoadDropdown builds; ports run from 1 to this value
        /// inclusive.
        /// </summary>
        private int _maxPortNumber = 6; // default to 6
        private int _clientId = 0;
        private string _firstName = string.Empty;
        private string _lastName = string.Empty;
        private string _doctorName = string.Empty;
        private string _scriptExpiry = null;
        /// <summary>
        /// Last port loaded from or saved to the profile; 0 stands for automatic detection and is
        /// compared against in SaveComPortPreference to skip redundant saves.
        /// </summary>
        private int _comPort = 0;
        /// <summary>
        /// AutoFind and ManualFind are kept mutually exclusive by their setters, each clearing the
        /// other when set to true.
        /// </summary>
        private bool _autoFind = true;
        private bool _manualFind = false;
        private ObservableCollection<PatientProtocol> _protocols = new ObservableCollection<PatientProtocol>();
        private PatientProtocol _selectedProtocol = null;
        private ObservableCollection<SelectListItemInt> _ports = new ObservableCollection<SelectListItemInt>();
        private int _selectedPort = 0;
        private ClientInformation _client = new ClientInformation();
        private Visibility _comPortVisibility = Visibility.Collapsed;
        /// <summary>
        /// Stays false until GetProtocols finishes, which keeps the save logic inert during
        /// loading.
        /// </summary>
        private bool _isFormEnabled = false;
        #endregion
        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="client"></param>
        public ProfileViewModel(ClientInformation client)
        {
            IsFormEnabled = false;

            // With no client, only the error message is shown: Close is never assigned, nothing is
            // loaded and the form stays disabled.
            if (client == null)
            {
                CODE.Framework.Wpf.Mvvm.Controller.Message("The provided client did not provide sufficient data.", "Invalid Client", CODE.Framework.Wpf.Mvvm.MessageBoxButtons.Ok, CODE.Framework.Wpf.Mvvm.MessageBoxImages.Error);
            }
            else
            {
                Close = new ViewAction("Close", false, (a, o) => Controller.CloseViewForModel(this));
                LoadDropdown();
                Client = client;

                ClientId = client.ID;
                FirstName = client.FirstName;
                LastName = client.LastName;
                DoctorName = client.DoctorName;
                // A missing expiry date becomes an empty string; otherwise the date is shown in
                // the current culture's short format.
                ScriptExpiry = client.ScriptExpires != null ? client.ScriptExpires.Value.ToShortDateString() : string.Empty;

                // Starts the asynchronous load chain; the form is enabled only at its end, in
                // GetProtocols.
                GetComPortPreference();
            }
        }

        #region Public Properties
        /// <summary>
        /// Action for closing the dialog
        /// </summary>
        public IViewAction Close { get; set; }

        /// <summary>
        /// Id of the client
        /// </summary>
        public int ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                NotifyChanged("ClientId");
            }
        }
        /// <summary>
        /// First name of the client
        /// </summary>
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                NotifyChanged("FirstName");
            }
        }
        /// <summary>
        /// Last name of the client
        /// </summary>
        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                NotifyChanged("LastName");
            }
        }
        /// <summary>
        /// Name of the client's doctor
        /// </summary>
        public string DoctorName
        {
            get { return _doctorName; }
            set
            {
                _doctorName = value;
                NotifyChanged("DoctorName");
            }
        }
        /// <summary>
        /// Expiry date of the script
        /// </summary>
        public string ScriptExpiry
        {
            get { return _scriptExpiry; }
            set
            {
                _scriptExpiry = value;
                NotifyChanged("ScriptExpiry");
            }
        }
        /// <summary>
        /// Com port stored in the profile
        /// </summary>
        public int ComPort
        {
            get { return _comPort; }
            set
            {
                _comPort = value;
                NotifyChanged("ComPort");
            }
        }
        /// <summary>
        /// Whether the com port is found automatically
        /// </summary>
        public bool AutoFind
        {
            get { return _autoFind; }
            set
            {
                _autoFind = value;
                NotifyChanged("AutoFind");
                // Turning AutoFind on clears ManualFind, which collapses the port selector, then
                // asks to store 0; that save is skipped while the form is disabled or when ComPort
                // is already 0.
                if (value)
                {
                    ManualFind = false;
                    SaveComPortPreference(0);
                }
            }
        }
        /// <summary>
        /// Whether the com port is chosen manually
        /// </summary>
        public bool ManualFind
        {
            get { return _manualFind; }
            set
            {
                _manualFind = value;
                NotifyChanged("ManualFind");
                // Setting AutoFind to false here does not recurse into a save, because the
                // AutoFind setter only acts on true.
                if (value)
                {
                    AutoFind = false;
                    // Stores the currently selected port; for example, switching from automatic
                    // (ComPort 0) with SelectedPort 1 saves port 1.
                    SaveComPortPreference(SelectedPort);
                }
                // Runs for both true and false, so the selector is hidden whenever ManualFind is
                // cleared, including when AutoFind clears it.
                ComPortVisibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Protocols of the client
        /// </summary>
        public ObservableCollection<PatientProtocol> Protocols
        {
            get { return _protocols; }
            set
            {
                _protocols = value;
                NotifyChanged("Protocols");
            }
        }
        /// <summary>
        /// Currently selected protocol
        /// </summary>
        public PatientProtocol SelectedProtocol
        {
            get { return _selectedProtocol; }
            set
            {
                _selectedProtocol = value;
                NotifyChanged("SelectedProtocol");
            }
        }
        /// <summary>
        /// Available com ports
        /// </summary>
        public ObservableCollection<SelectListItemInt> Ports
        {
            get { return _ports; }
            set
            {
                _ports = value;
                NotifyChanged("Ports");
            }
        }
        /// <summary>
        /// Currently selected com port
        /// </summary>
        public int SelectedPort
        {
            get { return _selectedPort; }
            set
            {
                _selectedPort = value;
                NotifyChanged("SelectedPort");
                // Every selection change requests a save; SaveComPortPreference drops it while the
                // form is disabled or if the port equals ComPort.
                SaveComPortPreference(value);
            }
        }
        /// <summary>
        /// Client shown in the profile
        /// </summary>
        public ClientInformation Client
        {
            get { return _client; }
            set
            {
                _client = value;
                NotifyChanged("Client");
            }
        }
        /// <summary>
        /// Visibility of the com port selection
        /// </summary>
        public Visibility ComPortVisibility
        {
            get { return _comPortVisibility; }
            set
            {
                _comPortVisibility = value;
                NotifyChanged("ComPortVisibility");
            }
        }
        /// <summary>
        /// Whether the form accepts input
        /// </summary>
        public bool IsFormEnabled
        {
            get { return _isFormEnabled; }
            set
            {
                _isFormEnabled = value;
                NotifyChanged("IsFormEnabled");
                // Re-evaluates all view actions so their availability follows the enabled state.
                InvalidateAllActions();
            }
        }
       
        #endregion
        #endregion

        #region Private Methods
        private void LoadDropdown()
        {
            // Initially will load 6 dropdown item. 
            // We can modify for further extension.

            for(int i =1 ; i<= _maxPortNumber; i++)
            {
                Ports.Add(new SelectListItemInt { Text = i.ToString(), Value = i });
            }
            // Selects the first port, 1 with the default maximum of 6; if the list were empty the
            // fallback is 0. The save this triggers returns early because the form is still
            // disabled.
            SelectedPort = Ports.FirstOrDefault()?.Value ?? 0;
        }

        /// <summary>
        /// Gets the protocols associated with this client
        /// </summary>
        void GetProtocols()
        {
            // The first delegate calls the service in the background and shapes the result; the
            // second handles it, and the model is marked as updating meanwhile.
            AsyncWorker.Execute(() =>
            {
                GetClientProtocolsByIDResponse response = null;
                var request = new GetClientProtocolsByIDRequest {ID = ClientId};

                ServiceClient.Call<ICalriRenService>(s => { response = s.GetClientProtocolsByID(request); });

                // If the service call leaves response unassigned, a failed response with a fixed
                // message is substituted so the completion handler has one failure path.
                if (response == null)
                    response = new GetClientProtocolsByIDResponse
                    {
                        Success = false,
                        FailureInformation = "Unable to communicate with the service."
                    };

                return new
                {
                    response.Success,
                    response.FailureInformation,
                    Protocols = from x in response.Protocols
                                select new PatientProtocol
                                {
                                    // Each service protocol is mapped to a PatientProtocol, with
                                    // its duration computed and formatted by Utilities, and the
                                    // rows are then sorted by Sequence ascending.
                                    Id = x.ID,
                                    Sequence = x.Sequence,
                                    Name = x.ProtocolName,
                                    Note = x.Note,
                                    Duration = Utilities.HourMinuteFormat(Utilities.GetProtocolDuration(x))
                                } into y
                                orderby y.Sequence
                                select y
                };
            }, response =>
            {
                if (!response.Success)
                    Controller.Message(response.FailureInformation, "Message", CODE.Framework.Wpf.Mvvm.MessageBoxButtons.Ok, CODE.Framework.Wpf.Mvvm.MessageBoxImages.Error);
                else
                {
                    // The list is replaced rather than appended to, so a reload never duplicates
                    // rows.
                    Protocols.Clear();
                    ObservableCollectionHelper.AddRange(Protocols, response.Protocols);
                }
                // Enabled whether or not loading succeeded; from this point the port setters save
                // changes.
                IsFormEnabled = true;
            }, this, ModelStatus.Updating);
        }
        /// <summary>
        /// Gets the comm port preference from the database
        /// </summary>
        void GetComPortPreference()
        {
            AsyncWorker.Execute(() =>
            {
                GetProfileResponse response = null;

                ServiceClient.Call<ICalriRenService>(s => { response = s.GetProfile(new GetProfileRequest()); });

                return response;
            }, response =>
            {
                // On failure the message is shown but the chain still continues to GetProtocols,
                // leaving the defaults: AutoFind on, SelectedPort 1, ComPort 0.
                if (response == null || !response.Success)
                {
                    Controller.Message("Unable to retrieve Profile Information.", "Message", CODE.Framework.Wpf.Mvvm.MessageBoxButtons.Ok, CODE.Framework.Wpf.Mvvm.MessageBoxImages.Error);
                }
                else
                {
                    ComPort = response.Profile.ComPort;

                    // Only a stored port present in the list is selected; a stored 0 matches
                    // nothing (values are 1 to 6), so SelectedPort stays at 1.
                    var item = Ports.FirstOrDefault(x => x.Value == ComPort);
                    if (item != null)
                        SelectedPort = item.Value;


                    // Example: stored port 3 selects item 3 and sets ManualFind, making the
                    // selector visible; stored 0 sets AutoFind. None of these setters save,
                    // because the form is still disabled.
                    if (ComPort == 0)
                        AutoFind = true;
                    else
                        ManualFind = true;
                }

                GetProtocols();
            }, this, ModelStatus.Updating);
        }
        /// <summary>
        /// Saves the com port preference to the database
        /// </summary>
        /// <param name="port"></param>
        void SaveComPortPreference(int port)
        {
            // Skips saving while values are being loaded or another save is in progress.
            if (IsFormEnabled == false)
                return;
            // Skips a save that would not change anything, such as choosing the port already
            // stored.
            if (ComPort == port)
                return;

            // The form is disabled around the service call so that setter changes made in the
            // meantime return at the first guard instead of starting nested saves.
            IsFormEnabled = false;

            SaveComPortPreferenceResponse response = null;
            var request = new SaveComPortPreferenceRequest { Port = port };

            ServiceClient.Call<ICalriRenService>(s => { response = s.SaveComPortPreference(request); });

            IsFormEnabled = true;

            if (response == null || !response.Success)
            {
                // The service's failure text is logged when available, while the user sees a
                // generic message; ComPort is left unchanged, so choosing the same port again will
                // retry the save.
                CODE.Framework.Core.Utilities.LoggingMediator.Log(response?.FailureInformation ?? "Unable to update Com Port.", CODE.Framework.Core.Utilities.LogEventType.Information);
                Controller.Message("Unable to update Com Port.", "Message", CODE.Framework.Wpf.Mvvm.MessageBoxButtons.Ok, CODE.Framework.Wpf.Mvvm.MessageBoxImages.Error);
            }
            else
                ComPort = port;

        }
        #endregion
    }
}
