/*
 * Edits one client record. It loads the record from the service on a background worker, exposes
 * its fields, devices and notes for binding, and sends the whole record back in one save request,
 * including devices marked for deletion. The constructor builds the view actions, and a negative
 * id starts a new record without loading anything. Note and device screens are opened through
 * Action with this view model passed in, and their results are merged through the public AddNote
 * overload and AddClientDevice. Device and note selections are kept mutually exclusive, and both
 * saving and closing clear StartViewModel.Current.EditPageOpen.
 */
using CODE.Framework.Core.Utilities;
using CODE.Framework.Services.Client;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Models.ClientDevice;
using CalriRen.WPF.Models.ClientNote;
using CalriRen.WPF.Models.Home;
using CalriRen.WPF.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using static CODE.Framework.Core.Utilities.LoggingMediator;
using static CODE.Framework.Core.Utilities.Mapper;
using static CODE.Framework.Wpf.Mvvm.Controller;
using ClientDeviceInformation = CalriRen.Services.Contracts.ClientDeviceInformation;
using ClientNoteInformation = CalriRen.Services.Contracts.ClientNoteInformation;

namespace CalriRen.WPF.Models.Clients
{
    /// <summary>A view model that allows editing clients</summary>
    public class ClientEditViewModel : BaseEditViewModel
    {
        #region Private variables...
        /// <summary>
        /// List screen that opened this editor; DoSave calls its GetClients after every save
        /// response, successful or not, so the list is reloaded.
        /// </summary>
        private readonly ClientListViewModel _parent;
        /// <summary>
        /// Records which of the two lists currently has a selection; the CurrentSelection setter
        /// uses it to clear the other list's selection.
        /// </summary>
        private ClientSelection _currentSelection = ClientSelection.None;

        /// <summary>
        /// Backing store for Notes; it starts as an empty collection so a note can be added to a
        /// new client before anything is loaded, and GetNotes replaces it wholesale.
        /// </summary>
        public ObservableCollection<ClientNoteInformation> _notes = new ObservableCollection<ClientNoteInformation>();
        private ClientNoteInformation _selectedNote;
        private ObservableCollection<ClientDeviceInformation> _devices = new ObservableCollection<ClientDeviceInformation>();
        private ClientDeviceInformation _selectedDevice;
        /// <summary>
        /// Devices the user removed; they are flagged Deleted and kept here so SaveClientData can
        /// still send them to the service after they disappear from Devices.
        /// </summary>
        private List<ClientDeviceInformation> _forDelete = new List<ClientDeviceInformation>();

        /// <summary>
        /// -1 marks a client that has not been saved; UpdateFormTitle only rewrites the title for
        /// exactly -1, and GetNotes only queries the server when ID is greater than 0.
        /// </summary>
        private int _ID = -1;
        private string _patientNumber;
        private string _firstName;
        private string _lastName;
        private string _address;
        private string _city;
        private string _state;
        private string _zipCode;
        private string _country;
        private string _homePhone;
        private string _workPhone;
        private string _cellPhone;
        /// <summary>
        /// Unlike the other text fields, Email starts as an empty string rather than null.
        /// </summary>
        private string _email = string.Empty;
        private string _doctorName;
        private string _dateCreated;
        private string _dateModified;
        #endregion
        private enum ClientSelection
        {
            None,
            Device,
            Note
        }
        #region Construction and Initialization...
        public ClientEditViewModel(int clientId, ClientListViewModel parent)
        {
            _parent = parent;

            // Kept in a property instead of Actions; enabled only while a note is selected, and
            // re-checked because the SelectedNote setter calls InvalidateAllActions.
            DisplayNote = new ViewAction("View Note",
                action: (a, o) => ViewNote(SelectedNote.ID),
                enabled: (a, o) => SelectedNote != null,
                name: "Display");

            Actions.Add(new ViewAction("Add Device",
                action: (a, o) => AddDevice(),
                name: nameof(ClientEditViewModel.AddDevice), icon: (StandardIcons)20));

          // Same pattern as DisplayNote: exposed as a property and enabled only while
          // SelectedDevice is set.
          UpdateDevice = new ViewAction("Edit Device",
                action: (a, o) => EditDevice(),
                enabled: (a, o) => SelectedDevice != null,
                name: nameof(UpdateDevice));

            Actions.Add(new ViewAction("Delete Device",
                action: (a, o) => DeleteDevice(),
                enabled: (a, o) => SelectedDevice != null,
                name: nameof(ClientEditViewModel.DeleteDevice), icon: StandardIcons.Delete));

            Actions.Add(new ViewAction(" Add  Note",
                action: (a, o) => AddNote(),
                name: "Add", icon: StandardIcons.Add));

            // Save is enabled only while HasChanges is true, so it stays disabled right after
            // loading and becomes available once a field, note or device changes.
            Actions.Add(new ViewAction("Save Client",
                action: (a, o) => DoSave(),
                enabled: (a, o) => HasChanges,
                name: "Save", icon: StandardIcons.Save));
            Actions.Add(new ViewAction("Close",
                action: (a, o) => DoCancel(),
                icon: StandardIcons.Cancel));

            // Load existing object
            if (clientId < 0)
            {
                // Add mode: nothing is loaded, and ID takes the passed negative value, so name
                // edits only update the title when that value is -1.
                FormTitle = "Add Client";
                ID = clientId;
            }
            else
            {
                // GetClient returns before the data arrives; "Edit Client" is shown until its
                // completion callback replaces the title with the client's name.
                GetClient(clientId);
                FormTitle = "Edit Client";
            }

            // Clears anything flagged while the actions and ID were set up; a loaded client resets
            // HasChanges again in GetClient's callback, after mapping.
            HasChanges = false;
        }
        #endregion
        #region Properties...

        /// <summary>
        /// The setter clears the selection in the other list. For example, selecting a device sets
        /// Device, which sets SelectedNote to null; because that setter only changes
        /// CurrentSelection for a non-null value, the chain stops there.
        /// </summary>
        private ClientSelection CurrentSelection
        {
            get => _currentSelection;
            set
            {
                _currentSelection = value;
                switch (value)
                {
                    case ClientSelection.None:
                        SelectedDevice = null;
                        SelectedNote = null;
                        break;
                    case ClientSelection.Device:
                        SelectedNote = null;
                        break;
                    case ClientSelection.Note:
                        SelectedDevice = null;
                        break;
                }
            }
        }
        public IViewAction DisplayNote { get; set; }
        public IViewAction UpdateDevice { get; set; }
        /// <summary>
        /// Runs SaveClientData on the worker. In the callback the edit page is marked closed only
        /// on success, while HandleSaveResponse and the parent refresh run for any response,
        /// including null.
        /// </summary>
        private void DoSave()
        {
            AsyncWorker.Execute(() => 
            {
                return SaveClientData();
            },
                response =>
                {
                    if (response != null && response.Success)
                        StartViewModel.Current.EditPageOpen = false;
                    HandleSaveResponse(response);
                    _parent.GetClients();
                }, this);
        }

        /// <summary>
        /// Builds the request by copying this view model's properties onto request.Client. The
        /// notes and devices are then replaced with new lists taken from the bound collections.
        /// </summary>
        private SaveClientResponse SaveClientData()
        {
            SaveClientResponse response = null;
            var request = new SaveClientRequest();
            Map(this, request.Client);
            // The loaded client's script dates are kept; only a client without them (a new
            // client) gets the current time.
            request.Client.ScriptDate ??= DateTime.Now;
            request.Client.ScriptExpires ??= DateTime.Now;
            request.Client.Notes = new List<ClientNoteInformation>(Notes);
            // Deleted devices were removed from Devices, so the Union normally just appends them;
            // the service receives them with Deleted set to true.
            request.Client.Devices = new List<ClientDeviceInformation>(Devices.Union(_forDelete));

          // response stays null unless the service call assigns it, and DoSave treats null as an
          // unsuccessful save.
          ServiceClient.Call<ICalriRenService>(s => { response = s.SaveClient(request); });
                
            return response;
        }

        /// <summary>
        /// With no changes the editor closes at once. Otherwise Yes starts a save and No discards
        /// the edits, and both then close; DoSave only starts the asynchronous save, so closing
        /// does not wait for its response.
        /// </summary>
        private void DoCancel()
        {
            if (HasChanges)
                Message("Data has changed. Save changes?", Resources.MessageHeader_SaveChanges, MessageBoxButtons.YesNoCancel, MessageBoxImages.Warning,
                    MessageBoxResults.OK, s =>
                    {
                        // Cancel (or closing the box) leaves the screen open.
                        if (s?.ModelMessageBox == null || s.ModelMessageBox.Result == MessageBoxResults.Cancel) return;
                        // Only Yes saves; No falls through to closing, so unsaved edits are
                        // dropped.
                        if (s.ModelMessageBox.Result == MessageBoxResults.Yes)
                            DoSave();
                        StartViewModel.Current.EditPageOpen = false;
                        DoClose(this);
                    });
            else
            {
                StartViewModel.Current.EditPageOpen = false;
                DoClose(this);
            }

                
        }

        private void AddNote()
        {
            // Opens the note-add screen with this editor and the client ID; its result comes back
            // through the public AddNote overload.
            Action("ClientNote", "ClientNoteAdd", new { Client = this, ID }, null, true);
        }
        private void ViewNote(int id)
        {
            // Opens the display screen with the current SelectedNote, which DisplayNote's enabled
            // check keeps non-null.
            Action("ClientNote", "ClientNoteDisplay", new { Note = SelectedNote }, null, true);
        }
        private void AddDevice()
        {          
            // Passes a blank device. When it returns through AddClientDevice, a model with ID -1
            // and no DateCreated is treated as a new device.
            Action("ClientDevice", "ClientDeviceEdit", new {Device = new ClientDeviceInformation(), ClientEditViewModel = this}, null, true);

        }

        private void EditDevice()
        {
            if (SelectedDevice != null)
            {
                // Passes the selected device object itself, so AddClientDevice can find it again
                // by ID or by its DateCreated stamp.
                Action("ClientDevice", "ClientDeviceEdit", new { Device = SelectedDevice, ClientEditViewModel = this }, null, true);
            }
        }

        /// <summary>
        /// Only a Yes answer deletes. The device is flagged, moved to _forDelete and removed from
        /// the visible list, and then HasChanges enables Save. Nothing reaches the service until
        /// the client is saved.
        /// </summary>
        private void DeleteDevice()
        {
            if (SelectedDevice != null)
            {
                Message("Are you sure you want to remove this device?", Resources.MessageHeader_DeleteDevice,
                    MessageBoxButtons.YesNoCancel, MessageBoxImages.Warning,
                    MessageBoxResults.OK, x =>
                    {
                        if (x?.ModelMessageBox == null) return;
                        if (x.ModelMessageBox.Result != MessageBoxResults.Yes) return;
                        
                        SelectedDevice.Deleted = true;
                        _forDelete.Add(SelectedDevice);
                        Devices.Remove(SelectedDevice);

                        SelectedDevice = null;
                        HasChanges = true;
                    });

            }
        }

        /// <summary>
        /// Fetches the client on the worker. The callback shows a service-contact message for a
        /// null response and the failure text for an unsuccessful one, and only a successful
        /// response fills the editor.
        /// </summary>
        private void GetClient(int id)
        {
            AsyncWorker.Execute(() =>
                {
                    GetClientResponse response = null;
                    var request = new GetClientRequest() { ID = id };
                    ServiceClient.Call<ICalriRenService>(s => { response = s.GetClient(request); });
                    return response;
                },
                response => 
                {
                    if (response == null)
                        Message("Could not contact service!", Resources.MessageHeader_ServiceError, MessageBoxButtons.OK, MessageBoxImages.Warning);
                    else if (!response.Success)
                        Message(response.FailureInformation, Resources.MessageHeader_ServiceError, MessageBoxButtons.OK, MessageBoxImages.Warning);
                    else
                    {
                       
                        // Mapping runs the property setters, and the editable ones report a field
                        // change.
                        Map(response.Client, this);
                        // Reset after mapping so that loaded values do not count as user changes.
                        HasChanges = false;                        
                        FormTitle = "Edit: " + FirstName + " " + LastName;
                        GetClientDevices(response.Client.Devices);
                        // When the response carries no notes, GetNotes falls back to a synchronous
                        // server query.
                        GetNotes(response.Client.Notes);
                        
                    }


                }, this);
        }

        /// <summary>
        /// Merges a finished note-add screen into Notes. A null model is ignored, and a null
        /// collection is recreated first. Setting HasChanges is needed because adding to the
        /// collection does not pass through FieldHasChanged.
        /// </summary>
        public void AddNote(ClientNoteAddViewModel noteViewModel)
        {
            if (noteViewModel != null)
            {
                // create new ClientNoteInformation object and map the properties to it
                var note = new ClientNoteInformation();
                Map(noteViewModel, note);
                if (Notes == null)
                    Notes = new ObservableCollection<ClientNoteInformation>();
                Notes.Add(note);
                HasChanges = true;
            }
        }

        /// <summary>
        /// Sorts the devices newest first by DateCreated. A null or empty list leaves the current
        /// collection as it is.
        /// </summary>
        public void GetClientDevices(List<ClientDeviceInformation> devices)
        {
            if (devices != null && devices.Count > 0)
            {
                Devices = new ObservableCollection<ClientDeviceInformation>(from x in devices orderby x.DateCreated descending select x);
            }
        }

        /// <summary>
        /// Given notes are shown newest first. With none, and a saved client (ID &gt; 0), the notes
        /// are requested synchronously on the calling thread, which is GetClient's completion
        /// callback there. A null or failed reply leaves Notes unchanged without a message.
        /// </summary>
        public void GetNotes(List<ClientNoteInformation> notes)
        {
            if (notes != null && notes.Count > 0)
            {
                Notes = new ObservableCollection<ClientNoteInformation>(from x in notes orderby x.DateCreated descending select x);
            }
            else
            { 
                // Get notes from server based on client's ID
                if (ID > 0)
                {
                    GetClientNotesResponse response = null;
                    var request = new GetClientNotesRequest() { ClientID = ID };
                    ServiceClient.Call<ICalriRenService>(s => { response = s.GetClientNotes(request); });

                    if (response != null && response.Success)
                    {
                        Notes = new ObservableCollection<ClientNoteInformation>(from x in response.Notes orderby x.DateCreated descending select x);                        
                    }
                }
            }
        }
        /// <summary>
        /// Merges an edited device back into Devices. A model with ID -1 and no DateCreated is new:
        /// it gets a fresh object and DateCreated is stamped now, and that stamp identifies it on
        /// later edits before saving. ID -1 with a DateCreated finds that unsaved entry by date,
        /// and a positive ID finds the saved entry by ID. Any other combination, or no match,
        /// leaves oldDevice null and is reported as an error.
        /// </summary>
        public void AddClientDevice(ClientDeviceEditViewModel deviceModel)
        {
            if (deviceModel != null)
            {
                ClientDeviceInformation oldDevice = null;
                if (Devices == null)
                    Devices = new ObservableCollection<ClientDeviceInformation>();
                if (deviceModel.ID == -1 && deviceModel.DateCreated == default(DateTime))
                {
                    oldDevice = new ClientDeviceInformation();
                    deviceModel.DateCreated = DateTime.Now;
                }
                else if (deviceModel.ID == -1 && deviceModel.DateCreated != default(DateTime))
                {
                    // We need to find the entry we added using the temporary DateCreated
                    oldDevice = Devices.Where(x => x.DateCreated == deviceModel.DateCreated).FirstOrDefault();
                    Devices.Remove(oldDevice);
                }
                else if (deviceModel.ID > 0)
                {
                    // We need to remove the item because we need to apply the changes to the object and re-add it, which should flag
                    // the client as having changes.
                    oldDevice = Devices.Where(x => x.ID == deviceModel.ID).FirstOrDefault();
                    Devices.Remove(oldDevice);
                }

              // The edited object is removed and re-added after mapping, so it appears at the end
              // of the list rather than in date order.
              if (oldDevice != null)
              {
                // Map the values
                Map(deviceModel, oldDevice);
                // Set the date modified property to now
                oldDevice.DateModified = DateTime.Now;
                // Re-add it to the collection
                Devices.Add(oldDevice);
                // Needed because changes to the collection do not mark the record as changed.
                HasChanges = true;
              }
              else
              {
                Log("Failed to add Client Device.", LogEventType.Error);
                Message("Unable to save Client Device.", Resources.MessageHeader_SaveError, MessageBoxButtons.OK, MessageBoxImages.Warning);
              }
            }
        }
        #endregion
        #region INotifyChanged members...
        /// <summary>Called whenever a property changes</summary>
        /// <param name="propertyName">Name of the property that got changed (generally, this should be omitted in the property implementation)</param>
        protected override void NotifyChanged([CallerMemberName] string propertyName = "") => base.NotifyChanged(propertyName);

        #endregion
        #region Target object properties...

        /// <summary>
        /// Replacing the collection only raises change notification; it does not set HasChanges.
        /// </summary>
        public ObservableCollection<ClientNoteInformation> Notes
        {
            get => _notes;
            set
            {
                _notes = value;
                NotifyChanged(nameof(Notes));
            }
        }

        /// <summary>
        /// Re-evaluates every action's enabled state, so View Note follows the selection. A
        /// non-null note switches CurrentSelection, which clears SelectedDevice.
        /// </summary>
        public ClientNoteInformation SelectedNote
        {
            get => _selectedNote;
            set
            {
                _selectedNote = value;
                NotifyChanged(nameof(SelectedNote));
                InvalidateAllActions();
                if (_selectedNote != null)
                    CurrentSelection = ClientSelection.Note;
            }
        }

        public ObservableCollection<ClientDeviceInformation> Devices
        {
            get => _devices;
            set
            {
                _devices = value;
                NotifyChanged(nameof(Devices));
            }
        }

        /// <summary>
        /// Mirrors SelectedNote: it refreshes the Edit and Delete Device enabled states, and a
        /// non-null device clears the note selection.
        /// </summary>
        public ClientDeviceInformation SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                _selectedDevice = value;
                NotifyChanged(nameof(SelectedDevice));
                InvalidateAllActions();
                if (_selectedDevice != null)
                    CurrentSelection = ClientSelection.Device;
            }
        }

        /// <summary>
        /// Uses NotifyChanged rather than FieldHasChanged, so setting the ID does not count as an
        /// edit; DateCreated and DateModified below follow the same rule.
        /// </summary>
        public int ID
        {
            get => _ID;
            set
            {
                _ID = value;
                NotifyChanged(nameof(ID));
            }
        }

        public string PatientNumber
        {
            get => _patientNumber;
            set
            {
                _patientNumber = value;
                FieldHasChanged(nameof(PatientNumber));
            }
        }

        /// <summary>
        /// Besides flagging the change, FirstName and LastName refresh the add-mode title as the
        /// user types.
        /// </summary>
        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                FieldHasChanged(nameof(FirstName));
                UpdateFormTitle();
            }
        }

        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                FieldHasChanged(nameof(LastName));
                UpdateFormTitle();
            }
        }

        public string Address
        {
            get => _address;
            set
            {
                _address = value;
                FieldHasChanged(nameof(Address));
            }
        }

        public string City
        {
            get => _city;
            set
            {
                _city = value;
                FieldHasChanged(nameof(City));
            }
        }

        public string State
        {
            get => _state;
            set
            {
                _state = value;
                FieldHasChanged(nameof(State));
            }
        }

        public string ZipCode
        {
            get => _zipCode;
            set
            {
                _zipCode = value;
                FieldHasChanged(nameof(ZipCode));
            }
        }

        public string Country
        {
            get => _country;
            set
            {
                _country = value;
                FieldHasChanged(nameof(Country));
            }
        }

        public string HomePhone
        {
            get => _homePhone;
            set
            {
                _homePhone = value;
                FieldHasChanged(nameof(HomePhone));
            }
        }

        public string WorkPhone
        {
            get => _workPhone;
            set
            {
                _workPhone = value;
                FieldHasChanged(nameof(WorkPhone));
            }
        }

        public string CellPhone
        {
            get => _cellPhone;
            set
            {
                _cellPhone = value;
                FieldHasChanged(nameof(CellPhone));
            }
        }

        public string DoctorName
        {
            get => _doctorName;
            set
            {
                _doctorName = value;
                FieldHasChanged(nameof(DoctorName));
            }
        }
        public string DateCreated
        {
            get => _dateCreated;
            set
            {
                _dateCreated = value;
                NotifyChanged(nameof(DateCreated));
            }
        }
        public string DateModified
        {
            get => _dateModified;
            set
            {
                _dateModified = value;
                NotifyChanged(nameof(DateModified));
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                FieldHasChanged(nameof(Email));
            }
        }

        /// <summary>
        /// The loaded client's prescription dates (null for a new client), carried through Map so a
        /// save keeps them.
        /// </summary>
        public DateTime? ScriptDate { get; set; }
        public DateTime? ScriptExpires { get; set; }

        #endregion
        #region Private methods
        /// <summary>
        /// Builds the add-mode title from whichever names are filled in. FirstName "A" alone gives
        /// "Add Client: A", LastName "B" alone gives "Add Client: B", and both give "Add Client: A
        /// B". For any ID other than -1 the title is left as GetClient set it.
        /// </summary>
        private void UpdateFormTitle()
        {
            if (ID == -1)
            {
                var name = string.Empty;
                if (!FirstName.IsNullOrWhiteSpace())
                {
                    name = ": " + FirstName;
                }
                if (!LastName.IsNullOrWhiteSpace())
                {
                    if (name.IsNullOrWhiteSpace())
                    {
                        name = ": " + LastName;
                    }
                    else
                    {
                        name = ": " + FirstName + " " + LastName;
                    }
                }
                FormTitle = "Add Client" + name;
            }
        }
        #endregion

    }
}
