/*
 * Drives the form that edits one client's prescription: an ordered list of client protocols, each
 * carrying frequency pairs, plus the client's details, notes and script expiry date. The
 * constructor builds the commands and starts GetClient. GetClient's callback maps the client into
 * the properties, loads notes synchronously, then starts GetClientProtocols on a background
 * worker. Moves, drops, deletes, clears, imports and additions change the in-memory Protocols
 * collection, renumber it through Resequence and queue removed stored protocols in _forDelete.
 * DoSave sends the list and that queue together; on success it chains SaveExpirationDate and a
 * fresh GetClientProtocols, and Loading, which disables the commands and the form, stays set until
 * that reload ends.
 */
using System;
using System.Media;
using System.Collections.Generic;
using System.Linq;
using CODE.Framework.Core.Utilities;
using CODE.Framework.Wpf.Mvvm;
using CODE.Framework.Services.Client;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Properties;
using CalriRen.WPF.Utility;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.IO;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using GongSolutions.Wpf.DragDrop;
using System.Windows;
using CalriRen.WPF.Views.Clients;
using CalriRen.WPF.Views.Programs;
using CalriRen.WPF.Models.Home;
using CalriRen.WPF.Views.Notes;
using System.Windows.Input;
using CalriRen.Serial;
using CalriRen.WPF.Views.Messages;

namespace CalriRen.WPF.Models.Clients
{
    /// <summary>
    ///     ClientProgram Detail Form ViewModel
    /// </summary>
    /// <seealso cref="ClientProgramView"/>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
    public class ClientProgramViewModel : BaseEditViewModel, IDropTarget
    {
        #region Private Members

        /// <summary>
        /// Parent list view model handed to the constructor and kept for the life of this form.
        /// </summary>
        private ClientListViewModel _parent;
        private ClientProtocolViewModel _selectedProtocol;
        private string _fullName;
        private ObservableCollection<ClientProtocolViewModel> _protocols = new ObservableCollection<ClientProtocolViewModel>();
        /// <summary>
        /// Deletion queue holding protocols taken off the list that already had a stored ID (ID
        /// &gt; 0), each flagged Deleted. DoSave sends these alongside the live list, and a
        /// successful save clears the queue. Protocols never saved (ID of zero or less) are dropped
        /// from the list without being queued.
        /// </summary>
        private List<ClientProtocolViewModel> _forDelete = new List<ClientProtocolViewModel>();
        private ICommand _addNote;
        private bool _loading;
        private bool _formEnabled;
        /// <summary>
        /// Raised by GetClient when the stored expiry is missing or not after today, read once by
        /// the GetClientProtocols callback to prompt for a new date, and then lowered so later
        /// reloads do not prompt again.
        /// </summary>
        private bool _scriptExpiryAlert;
        /// <summary>
        /// Holds the moment this view model was constructed; it is not changed anywhere in this
        /// class.
        /// </summary>
        private DateTime _minDate = DateTime.Now;
        /// <summary>
        /// True after a load finds any protocol without frequency pairs; the Program Unit action
        /// stays disabled while it is set.
        /// </summary>
        private bool _hasError = false;

        /// <summary>
        /// Replaced in the constructor by the client ID; GetAllNotes fetches nothing while this is
        /// zero or less.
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
        /// The only client string field that starts non-null; the others stay null until GetClient
        /// maps the client in.
        /// </summary>
        private string _email = string.Empty;
        private string _doctorName;
        /// <summary>
        /// Text form of the creation date for display; the DateTime copy below is what
        /// ExportPrescription sends.
        /// </summary>
        private string _dateCreated;
        private DateTime _dateCreatedDT;
        private string _dateModified;
        private DateTime _dateModifiedDT;
        private string _notes;
        private string _duration;
        private DateTime _scriptExpires;
        private DateTime _scriptDate;
        /// <summary>
        /// Note records loaded by GetAllNotes; the export copies this list into the client it
        /// sends.
        /// </summary>
        private List<ClientNoteInformation> _notesList = new List<ClientNoteInformation>();
        #endregion Private Members

        #region Public Members
        /// <summary>
        /// Set when the user agrees to save before unit programming. DoSave does not navigate
        /// itself; the GetClientProtocols callback that ends the save chain navigates when this is
        /// set and no protocol lacks frequencies, and NavigateToUnitProgramming clears it.
        /// </summary>
        public bool NavigateAfterLoad { get; set; } = false;
        #endregion Public Members

        #region Constructor
        /// <summary>
        /// Parent and ID are stored first, then the commands are built, and only then does the
        /// asynchronous load start, so its callback finds the commands in place.
        /// </summary>
        public ClientProgramViewModel(int clientId, ClientListViewModel parent)
        {
            _parent = parent;
            ID = clientId;
            AddActions();
            // Returns at once; the client fields, notes and protocols are filled later by worker
            // callbacks.
            GetClient(clientId);
        }

        #endregion Constructor

        #region NotifyChanged

        /// <summary>
        /// property changed notification
        /// </summary>
        protected override void NotifyChanged([CallerMemberName] string propertyName = "")
        {
            // Forwards to the base; the CallerMemberName default supplies the calling member's
            // name when none is passed.
            base.NotifyChanged(propertyName);
        }
        #endregion NotifyChanged

        #region Commands
        /// <summary>
        /// Row-level commands kept apart from the Actions bar; AddActions creates them and
        /// Invalidate refreshes each one's can-execute state.
        /// </summary>
        public IViewAction MoveUp { get; set; }
        public IViewAction MoveDown { get; set; }
        public IViewAction Edit { get; set; }
        public IViewAction Delete { get; set; }
        public IViewAction Clear { get; set; }
        public IViewAction Convert { get; set; }

        public IViewAction AddDays { get; set; }

        #region Add Actions

        /// <summary>
        /// Configure the actions/buttons which will appear along the bottom of the form
        /// </summary>
        private void AddActions()
        {
            // Programming needs at least one protocol and no protocol lacking frequencies, as
            // recorded in HasError by the last load.
            Actions.Add(new ViewAction("Program Unit",
                                               false,
                                               (a, o) => DoProgramming(),
                                               (a, o) => !Loading && Protocols.Count > 0 && !HasError,
                                               standard: StandardIcons.Lightning));

            // Both print actions go through DoPrint and differ only in the report type passed.
            Actions.Add(new ViewAction("Print Protocols",
                                                false,
                                                (a, o) => DoPrint(ReportType.ProgramActual),
                                                (a, o) => !Loading,
                                                standard: StandardIcons.Printer,
                                                codeTag: "PrintPrograms"));

            Actions.Add(new ViewAction("Print Rx",
                                            false,
                                            (a, o) => DoPrint(ReportType.PrescriptionActual),
                                            (a, o) => !Loading,
                                            standard: StandardIcons.Pill,
                                            codeTag: "PrintPrescription"));

            // CanAdd blocks this once the protocol count reaches the configured maximum.
            Actions.Add(new ViewAction("Create Rx",
                                   false,
                                   (a, o) => DoAdd(),
                                   (a, o) => CanAdd(),
                                   standard: StandardIcons.Add,
                                   codeTag: "AddProtocol"));

            Actions.Add(new ViewAction("Import",
                                           false,
                                           (a, o) => ImportPrescription(),
                                           (a, o) => !Loading,
                                           standard: StandardIcons.Download,
                                           codeTag: "Import"));

            // Export needs at least one protocol in the list; import only needs the form to be
            // idle.
            Actions.Add(new ViewAction("Export",
                                           false,
                                           (a, o) => ExportPrescription(),
                                           (a, o) => !Loading && Protocols.Count > 0,
                                           standard: StandardIcons.Upload,
                                           codeTag: "Export"));

            // Save is offered only when something has changed since the last load.
            Actions.Add(new ViewAction("Save",
                                               false,
                                               (a, o) => DoSave(),
                                               (a, o) => !Loading && HasChanges,
                                               standard: StandardIcons.Save));

            Actions.Add(new ViewAction("Close",
                                                false,
                                                (a, o) => DoCancel(),
                                                (a, o) => !Loading,
                                                standard: StandardIcons.Save));

            // Edit, Delete and Convert all act on SelectedProtocol, so each is enabled only while
            // a row is selected.
            Edit = new ViewAction("Edit",
                                     false,
                                     (a, o) => DoEdit(),
                                     (a, o) => SelectedProtocol != null && !Loading,
                                     standard: StandardIcons.Edit,
                                     codeTag: "EditProtocol");

            Delete = new ViewAction("Delete",
                                     false,
                                     (a, o) => DoDelete(),
                                     (a, o) => SelectedProtocol != null && !Loading,
                                     standard: StandardIcons.Delete,
                                     codeTag: "Delete");

            Clear = new ViewAction("Clear",
                                     false,
                                     (a, o) => DoClear(),
                                     (a, o) => !Loading,
                                     standard: StandardIcons.Save);

            Convert = new ViewAction("Convert",
                                     false,
                                     (a, o) => DoConvert(),
                                     (a, o) => SelectedProtocol != null && !Loading,
                                     standard: StandardIcons.Forward);

            // Sequence is treated as the 1-based list position, so the first row (Sequence 1)
            // cannot move up.
            MoveUp = new ViewAction("Move Up",
                                    false,
                                    (a, o) => DoMove(true),
                                    (a, o) => !Loading && Protocols.Count > 0 &&
                                              SelectedProtocol != null &&
                                              !(SelectedProtocol.Sequence == 1));

            // The last row, whose Sequence equals the count, cannot move down.
            MoveDown = new ViewAction("Move Down",
                                      false,
                                      (a, o) => DoMove(false),
                                      (a, o) => !Loading && Protocols.Count > 0 &&
                                                SelectedProtocol != null &&
                                                !(SelectedProtocol.Sequence == Protocols.Count));

            // The command parameter is passed through to DoAddDays as the number of days to add.
            AddDays = new ViewAction("AddDays",
                                     false,
                                     (a, o) => DoAddDays(o),
                                     (a, o) => !Loading);

            #endregion Add Actions

            // Refreshes can-execute state now that every action exists.
            Invalidate();
        }

        /// <summary>
        /// The parameter must be a string holding a positive integer: "14" moves ScriptExpires on
        /// by 14 days, while null, non-numeric, zero or negative values leave it alone. The
        /// ScriptExpires setter marks the form changed.
        /// </summary>
        private void DoAddDays(object o)
        {
            var ButtonText = o as string;
            int result;
            if (ButtonText != null && Int32.TryParse(ButtonText, out result))
            {
                if (result > 0)
                {
                    ScriptExpires = ScriptExpires.AddDays(result);
                }
            }
        }

        /// <summary>
        /// Invalidate irder to redisplay properly
        /// </summary>
        protected override void Invalidate()
        {
            base.Invalidate();
            // These commands are not in Actions, so each is refreshed here; the null-conditional
            // calls cover any call made before AddActions has created them.
            MoveUp?.InvalidateCanExecute();
            MoveDown?.InvalidateCanExecute();
            Clear?.InvalidateCanExecute();
            Delete?.InvalidateCanExecute();
            Edit?.InvalidateCanExecute();
            Convert?.InvalidateCanExecute();
            AddDays?.InvalidateCanExecute();
        }

        /// <summary>
        /// Moves the selected row one place by removing it and reinserting it, then renumbers.
        /// Example: with five rows, Sequence 3 moving up is removed from 0-based position 2 and
        /// inserted at 1, and Resequence makes it 2; moving down it is inserted at 3 and becomes 4.
        /// A move past either end only beeps.
        /// </summary>
        private void DoMove(bool up)
        {
            if (SelectedProtocol != null)
            {
                var index = SelectedProtocol.Sequence;
                // Relies on Sequence matching list position, so this row is the selected one
                // itself; it is the object reinserted and reselected below.
                var protocol = Protocols[(index - 1)];
                if (up)
                {
                    if (index == 1)
                    {
                        SystemSounds.Beep.Play();
                        return;
                    }
                    Protocols.Remove(SelectedProtocol);
                    Protocols.Insert(index - 2, protocol);
                }
                else
                {
                    // At or beyond the last position there is nowhere to go down.
                    if (Protocols.Count <= index)
                    {
                        SystemSounds.Beep.Play();
                        return;
                    }
                    Protocols.Remove(SelectedProtocol);
                    Protocols.Insert(index, protocol);
                }
                // Resequence renumbers and swaps in a new collection instance, which is why
                // Protocols is announced and the selection set again afterwards.
                Resequence();
                NotifyChanged(nameof(Protocols));
                HasChanges = true;
                SelectedProtocol = protocol;
            }
        }

        /// <summary>
        /// Empties the list only after a Yes answer. Nothing is sent to the service here; stored
        /// protocols wait in the deletion queue for the next save.
        /// </summary>
        private void DoClear()
        {
            Controller.Message("Are you sure you want to remove ALL protocols?",
                               "Clear All?",
                               MessageBoxButtons.YesNo,
                               MessageBoxImages.Information,
                               MessageBoxResults.OK,
                               x =>
                               {
                                   if (x?.ModelMessageBox != null) if (x.ModelMessageBox.Result == MessageBoxResults.Yes)
                                       {

                                           Loading = true;
                                           Invalidate();
                                           // Walks backwards so removing an item does not shift
                                           // the indexes still to be visited.
                                           var i = Protocols.Count;
                                           while (i-- > 0)
                                           {
                                               if (_forDelete == null) _forDelete = new List<ClientProtocolViewModel>();
                                               var item = Protocols[i];
                                               if (item.ID > 0)
                                               {
                                                   item.Deleted = true;
                                                   _forDelete.Add(item);
                                               }
                                               Protocols.Remove(item);
                                           }
                                           // Recomputed from the now empty list so the total shown
                                           // matches.
                                           Duration = ProtocolUtilities.GetProtocolsDuration(Protocols.ToList());
                                           HasChanges = true;
                                           Loading = false;
                                       }
                               });
        }

        /// <summary>
        /// Copies the selected client protocol into the protocol bank as a new non-standard
        /// protocol, links the client protocol to it through ProtocolID and then saves the
        /// prescription. The name must be valid and at least one frequency pair present, or a
        /// message is shown and nothing is sent.
        /// </summary>
        private void DoConvert()
        {
            if (!Loading && SelectedProtocol != null)
            {
                if (!Utilities.ValidProtocolName(SelectedProtocol.ProtocolName))
                {
                    Controller.Message($"Protocol Names cannot be empty or contain the following characters:{Environment.NewLine}{Utilities.InvalidProtocolCharacters()}", "Invalid input");
                    return;
                }
                if ((SelectedProtocol.Frequencies.Count == 0))
                {
                    Controller.Message($@"You cannot save an empty Protocol. Please add at least one (1) Frequency Pair.", "Message");
                    return;
                }
                if (ClientUtilities.SimpleMessagePrompt($"You have selected the Protocol '{SelectedProtocol.ProtocolName}'{Environment.NewLine}{Environment.NewLine}Would you like to add this protocol to the Protocol Bank?", "Convert selected protocol"))
                {
                    Loading = false;

                    SaveProtocolResponse response = null;

                    var request = new SaveProtocolRequest();
                    // Frequencies are left out of the mapping because the pairs are rebuilt below
                    // with their IDs reset.
                    Mapper.Map(SelectedProtocol, request.Protocol, new MappingOptions { ExcludedFields = new List<string> { "Frequencies" } });
                    // -1 is the ID this form uses for records not yet stored; stored ones are
                    // recognised by ID > 0 elsewhere in the class.
                    request.Protocol.ID = -1;
                    request.Protocol.IsStandard = false;

                    foreach (var fp in SelectedProtocol.Frequencies)
                    {
                        var freqPair = new FrequencyPairInformation();
                        Mapper.Map(fp, freqPair);
                        freqPair.ID = -1;
                        freqPair.ProtocolID = -1;
                        // The service stores only pairs flagged Edited.
                        freqPair.Edited = true;
                        request.Protocol.FrequencyPairs.Add(freqPair);
                    }

                    try
                    {
                        // The call leaves response null when no reply arrives; the next line turns
                        // that into a failure with a message.
                        ServiceClient.Call<ICalriRenService>(s => response = s.SaveProtocol(request));

                        if (response == null) response = new SaveProtocolResponse { Success = false, FailureInformation = "Unable to communicate with the service." };
                        if (response.Success)
                        {
                            // The new bank ID becomes the protocol's ProtocolID, and DoSave then
                            // stores that link with the prescription.
                            SelectedProtocol.ProtocolID = response.Id;

                            DoSave();
                            Controller.Message("Successfully inserted protocol into Protocol Bank.", "Convert selected protocol");
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingMediator.Log($"{Environment.NewLine}Convert Client Protocol to Protocol failed.", ex, LogEventType.Critical);
                    }
                    finally
                    {
                        // Shared failure path: a failure reply, a missing reply, or an exception
                        // thrown before a reply was assigned all end in one message here.
                        if (response == null) response = new SaveProtocolResponse { Success = false, FailureInformation = "Unable to communicate with the service." };
                        if (response.Success == false)
                        {
                            Controller.Message(response.FailureInformation, "Message");
                            Loading = false;
                        }
                    }
                }
            }
        }

        private bool CanAdd()
        {
            // The limit comes from the start view model; at the maximum count the Create Rx action
            // is disabled.
            return Protocols.Count < StartViewModel.Current.MaxClientProtocols && !Loading;
        }

        /// <summary>
        ///     Handles ExportPrecription Importing
        /// </summary>
        private void ExportPrescription()
        {
            // Passed as false to the filter builder, which combines it with the two entries below.
            bool useCCFiles = false;

            var appendableFilters = new[] {
                new Filter { Extension = new[] {"ccpres"}, FileName = "CalriRen Prescription" },
                new Filter { Extension = new[] {"ccpres"}, FileName = "CalriRen Prescription (iCare)" },
            };
            // Both entries share the ccpres extension; only their position in the built filter
            // tells the encryption choice apart.
            var filter = FileFilterX.FileFilterBuilder(useCCFiles, appendableFilters);

            var dialog = new SaveFileDialog
            {
                DefaultExt = "ccpres",
                Filter = filter,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Title = "Select location where to export Prescription",
            };

            // ShowDialog returns a nullable bool; only an explicit true, the user confirming a
            // file, goes on.
            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // FilterIndex is 1-based. The second entry of the built filter (iCare) selects
                // ICare encryption; any other entry selects BlowFish.
                var cryptographyType = dialog.FilterIndex == 2 ? CryptographyType.ICare : CryptographyType.BlowFish;
                // Every protocol is copied into a transfer object, and each frequency pair is
                // copied field by field with Deleted, Edited and IsSelected set to false.
                var export = new List<ClientProtocolInformation>();
                var client = new ClientInformation();
                // Copies this form's client properties, such as names, address and phones, onto
                // the transfer object.
                Mapper.Map(this, client);
                foreach (var protocol in Protocols)
                {
                    var exportProtocol = new ClientProtocolInformation();
                    Mapper.Map(protocol, exportProtocol, new MappingOptions { ExcludedFields = new List<string> { "Frequencies" } });
                    foreach (var fp in protocol.Frequencies)
                    {
                        exportProtocol.Frequencies.Add(new ClientFrequencyPairInformation
                        {
                            ID = fp.ID,
                            Active = fp.Active,
                            ClientID = fp.ClientID,
                            Ctop = fp.Ctop,
                            Current = fp.Current,
                            DateCreated = fp.DateCreated,
                            DateModified = fp.DateModified,
                            Deleted = false,
                            Duration = fp.Duration,
                            Edited = false,
                            Frequency1 = fp.Frequency1,
                            Frequency2 = fp.Frequency2,
                            IsSelected = false,
                            Mode = fp.Mode,
                            Polarity = fp.Polarity,
                            ProtocolID = fp.ProtocolID,
                            Sequence = fp.Sequence,
                            Waveshape = fp.Waveshape,
                        });
                    }

                    export.Add(exportProtocol);
                }

                var request = new ClientProtocolExportRequest
                {
                    FilePath = dialog.FileName,
                    Protocols = export,
                    Client = client,
                    CryptographyType = cryptographyType,
                };

                // Set after the request is built; they still reach the service because the request
                // holds this same client object.
                client.DateCreated = DateCreatedDT;
                client.DateModified = DateModifiedDT;
                client.Notes = new List<ClientNoteInformation>(NotesList);

                GetClientDevicesByClientIDResponse devicesResponse = null;
                // Devices are fetched synchronously before the export starts; a missing or failed
                // reply just leaves Devices unset on the exported client.
                ServiceClient.Call<ICalriRenService>(s => devicesResponse = s.GetClientDevicesByClientID(new GetClientDevicesByClientIDRequest { ClientID = ID }));
                if (devicesResponse != null && devicesResponse.Success)
                {
                    client.Devices = devicesResponse.Devices;
                }

                // The export runs on a background worker; the callback reports only failures, with
                // no message on success.
                AsyncWorker.Execute(() =>
                {
                    ClientProtocolExportResponse response = null;
                    ServiceClient.Call<IProtocolImportExportService>(s => response = s.ExportClientPrescription(request));
                    return response;
                },
                response =>
                {
                    if (response == null)
                    {
                        Controller.Message("Unable to export Prescription.", Resources.MessageHeader_ExportPrescription);
                    }
                    else if (!response.Success)
                    {
                        Controller.Message(response.FailureInformation, Resources.MessageHeader_ExportPrescription);
                    }
                },
               this,
               ModelStatus.Ready);
            }
        }

        /// <summary>
        ///     Handles Prescription Importing
        /// </summary>
        private void ImportPrescription()
        {
            // A single file is picked, restricted by the filter to ccpres files.
            var dialog = new OpenFileDialog
            {
                DefaultExt = "ccprot",
                Filter = "CalriRen Prescription (*.ccpres) | *.ccpres",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Multiselect = false,
                Title = "Select Prescription to be imported",
            };

            var result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // Set before the worker starts; both branches of the callback clear it again.
                Loading = true;
                Invalidate();
                AsyncWorker.Execute(() =>
                {
                    ClientProtocolImportResponse response = null;
                    var request = new ClientProtocolImportRequest
                    {
                        ClientID = ID,
                        FilePath = dialog.FileName,
                    };

                    ServiceClient.Call<IProtocolImportExportService>(s => response = s.ImportClientPrescription(request));

                    if (response == null) response = new ClientProtocolImportResponse { Success = false, FailureInformation = "Unable to communicate with the service." };

                    // The worker converts the reply into view models off the UI thread and returns
                    // an anonymous object carrying the outcome, messages, client and protocols.
                    return new
                    {
                        response.Success,
                        response.FailureInformation,
                        response.ImportInformation,
                        response.Client,
                        Protocols = response.Protocols.Select(x => new ClientProtocolViewModel
                        {
                            ID = x.ID,
                            ClientID = x.ClientID,
                            ProtocolID = x.ProtocolID,
                            ProtocolName = x.ProtocolName,
                            ProtocolFullName = x.ProtocolFullName,
                            Instr2 = x.Instr2,
                            Note = x.Note,
                            Sequence = x.Sequence,
                            DateCreated = x.DateCreated,
                            DateModified = x.DateModified,
                            Frequencies = x.Frequencies.Select(y => new ClientProtocolFrequencyPairViewModel
                            {
                                ID = y.ID,
                                ProtocolID = y.ProtocolID,
                                ClientID = y.ClientID,
                                Ctop = y.Ctop,
                                Sequence = y.Sequence,
                                Active = y.Active,
                                Waveshape = y.Waveshape,
                                Frequency1 = y.Frequency1,
                                Frequency2 = y.Frequency2,
                                Current = y.Current,
                                Duration = y.Duration,
                                Polarity = y.Polarity,
                                Mode = y.Mode,
                                DateCreated = y.DateCreated,
                                DateModified = y.DateModified,
                                Edited = y.Edited
                            }).ToList(),
                            Duration = x.Duration
                        })
                    };
                },
                response =>
                {
                    // On failure the current list is left as it was and only the message is shown.
                    if (!response.Success)
                    {
                        Controller.Message(response.FailureInformation, Resources.MessageHeader_ImportPrescription);
                        Loading = false;
                    }
                    else
                    {
                        // Remove all Protocols
                        int i = Protocols.Count;
                        // Import replaces the whole list: stored protocols go to the deletion
                        // queue as in DoClear, unsaved ones are simply dropped.
                        while (i-- > 0)
                        {
                            if (_forDelete == null) _forDelete = new List<ClientProtocolViewModel>();
                            var item = Protocols[i];
                            if (item.ID > 0)
                            {
                                item.Deleted = true;
                                _forDelete.Add(item);
                            }
                            Protocols.Remove(item);
                        }

                        // Append Protocols
                        foreach (var protocol in response.Protocols)
                        {
                            // Each imported protocol's duration is recomputed from its frequency
                            // pairs and formatted as hours and minutes before it is listed.
                            protocol.Duration =
                                Utilities.HourMinuteFormat(ProtocolUtilities.GetProtocolDuration(protocol));
                            Protocols.Add(protocol);
                        }

                        // The total for the prescription is recomputed from the rebuilt list.
                        Duration = ProtocolUtilities.GetProtocolsDuration(Protocols.ToList());

                        // With no import information a short message is shown; otherwise the
                        // protocols are listed as bullet points, with the plural "s" added when
                        // more than one was imported.
                        if (String.IsNullOrWhiteSpace(response.ImportInformation))
                        {
                            Controller.Message("Successfully imported Prescription.", Resources.MessageHeader_ImportPrescription);
                        }
                        else
                        {
                            Controller.Message($"Successfully imported Prescription{(response.Protocols.Count() > 1 ? "s" : String.Empty)}:{Environment.NewLine}{ProtocolUtilities.ToDotPointList(response.Protocols.ToList())}", Resources.MessageHeader_ImportPrescription);
                        }

                        // The import is only in memory until the user saves, so the form is marked
                        // changed.
                        HasChanges = true;
                        Loading = false;
                    }
                },
               this,
               ModelStatus.Ready);
            }
        }

        /// <summary>
        /// Unit programming works on saved data. With unsaved changes, a Yes sets NavigateAfterLoad
        /// and starts DoSave; navigation then happens in the GetClientProtocols callback at the end
        /// of the save chain. A No does nothing, and with no changes the form navigates at once.
        /// </summary>
        private void DoProgramming()
        {
            var navigate = false;
            if (HasChanges)
            {
                Controller.Message("Data has changed. Navigating to Unit Programming will save the current Prescription.\r\n\r\nWould you like to proceed with the Save?", Resources.MessageHeader_DiscardChanges, MessageBoxButtons.YesNo, MessageBoxImages.Information, MessageBoxResults.OK
                  , x =>
                  {
                      if (x?.ModelMessageBox != null)
                          if (x.ModelMessageBox.Result == MessageBoxResults.Yes)
                          {
                              NavigateAfterLoad = true;
                              DoSave();
                          }
                  });
            }
            else
            {
                navigate = true;
            }

            // Skips direct navigation while a save-then-navigate is already pending.
            if (navigate && !NavigateAfterLoad)
            {
                NavigateToUnitProgramming();
            }
        }

        /// <summary>
        /// Builds the chosen report on a background worker, writes the returned bytes to a PDF
        /// under the temp folder and opens it. With no protocols it only shows a message.
        /// </summary>
        public void DoPrint(ReportType reportType)
        {
            if (Protocols.Count > 0)
            {
                // The Loading setter also runs Invalidate, so every action is disabled while the
                // report is built.
                Loading = true;

                // Captured by the worker closure; each report case appends its own file name.
                var path = Path.Combine(Path.GetTempPath(), Resources.PrintFolder);

                AsyncWorker.Execute(() =>
                {
                    BaseReportResponse reportResponse = null;
                    switch (reportType)
                    {
                        case ReportType.PrescriptionActual:
                            // The prescription file name carries a
                            // month-day-year-hour-minute-second stamp, so each print gets its own
                            // file.
                            path = Path.Combine(path, $"{Resources.ReportName_Prescription}{DateTime.Now:MMddyyyyHHmmss}").AppendExtension(".pdf");
                            var prescriptionResponse = default(GetProtocolsPrescriptionReportResponse);
                            var prescriptionRequest = new GetProtocolsPrescriptionReportRequest
                            {
                                Protocols = new List<ClientProtocolInformation>(),
                                ShowClient = true,
                                PatientReport = false,
                            };
                            foreach (var protocol in Protocols)
                            {
                                var pro = new ClientProtocolInformation();
                                Mapper.Map(protocol, pro);
                                // The pair list is replaced with a new one and filled pair by pair
                                // below.
                                pro.Frequencies = new List<ClientFrequencyPairInformation>();
                                prescriptionRequest.Protocols.Add(pro);

                                foreach (var freqPair in protocol.Frequencies)
                                {
                                    var pair = new ClientFrequencyPairInformation();
                                    Mapper.Map(freqPair, pair);
                                    pro.Frequencies.Add(pair);
                                }
                            }

                            // The report also carries the client details from this form and the
                            // joined notes text built by GetAllNotes.
                            Mapper.Map(this, prescriptionRequest.Client);
                            prescriptionRequest.Note = Notes;

                            ServiceClient.Call<IReportService>(s => prescriptionResponse = s.GetProtocolPrescriptionReport(prescriptionRequest));
                            // The specific reply is reduced to the common report shape; a missing
                            // reply stays null.
                            reportResponse = prescriptionResponse == null ? null : new BaseReportResponse { Success = prescriptionResponse.Success, FailureInformation = prescriptionResponse.FailureInformation, ReportBytes = prescriptionResponse.ReportBytes };
                            break;
                        case ReportType.ProgramActual:
                            // The program report uses a fixed file name, so each print writes to
                            // the same path.
                            path = Path.Combine(path, $"{Resources.ReportName_Program}").AppendExtension(".pdf");
                            var programsResponse = default(GetClientProtocolsReportResponse);
                            var programsRequest = new GetClientProtocolsReportRequest
                            {
                                Protocols = new List<ClientProtocolInformation>(),
                                IsSummary = false,
                                PatientReport = false,
                            };
                            foreach (var protocol in Protocols)
                            {
                                var pro = new ClientProtocolInformation();
                                Mapper.Map(protocol, pro);
                                pro.Frequencies = new List<ClientFrequencyPairInformation>();
                                programsRequest.Protocols.Add(pro);

                                foreach (var freqPair in protocol.Frequencies)
                                {
                                    var pair = new ClientFrequencyPairInformation();
                                    Mapper.Map(freqPair, pair);
                                    pro.Frequencies.Add(pair);
                                }
                            }

                            Mapper.Map(this, programsRequest.Client);
                            programsRequest.Note = Notes;
                            ServiceClient.Call<IReportService>(s => programsResponse = s.GetClientProtocolsReport(programsRequest));
                            reportResponse = programsResponse == null ? null : new BaseReportResponse { Success = programsResponse.Success, FailureInformation = programsResponse.FailureInformation, ReportBytes = programsResponse.ReportBytes };
                            break;
                    }

                    // The path is reassigned inside the worker, and the completion callback reads
                    // that reassigned value. A report type not handled above, or no reply from the
                    // service, leaves reportResponse null, so nothing is written.
                    if (reportResponse != null && path.MakeFilePathwayAvailable())
                    {
                        try
                        {
                            // Opens the written file through the shell's handler for its type; any
                            // exception while writing or opening becomes a failed report with a
                            // generic message.
                            File.WriteAllBytes(path, reportResponse.ReportBytes);
                            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                        }
                        catch
                        {
                            reportResponse.FailureInformation = "Error while generating report.";
                            reportResponse.Success = false;
                        }
                    }
                    return reportResponse;
                },
                response =>
                {
                    // The shared handler gets the reply and the final path, then the form is
                    // enabled again.
                    HandleReportResponse(response, path);
                    Loading = false;
                },
               this,
               ModelStatus.Ready);
            }
            else
            {
                Controller.Message("No Protocols. Please create at least one (1) Protocol to generate a Report.", Resources.MessageHeader_ReportError);
            }
        }

        /// <summary>
        /// Closes the form, first offering to save when there are changes. Both answers close the
        /// form and mark the edit page as no longer open.
        /// </summary>
        private void DoCancel()
        {
            if (HasChanges)
            {
                Controller.Message("Data has changed. Save changes?", Resources.MessageHeader_SaveChanges, MessageBoxButtons.YesNo, MessageBoxImages.Information, MessageBoxResults.OK, s =>
                {
                    if (s?.ModelMessageBox != null)
                    {
                        if (s.ModelMessageBox.Result == MessageBoxResults.Yes)
                        {
                            // DoSave only starts the background save; the close below follows
                            // without waiting for it.
                            DoSave();
                        }
                        StartViewModel.Current.EditPageOpen = false;
                        DoClose(this);
                    }
                });
            }
            else
            {
                StartViewModel.Current.EditPageOpen = false;
                DoClose(this);
            }
        }

        /// <summary>
        /// Adds protocols chosen from the bank, each with its frequency pairs fetched from the
        /// service, and then saves. The whole batch is checked before anything is added: the first
        /// invalid protocol or failed pair lookup aborts it with a message and leaves the list
        /// unchanged. The limit is checked only against the count before adding.
        /// </summary>
        public void AddProtocol(List<ClientProtocolInformation> clientProtocols)
        {
            if (Protocols.Count < StartViewModel.Current.MaxClientProtocols)
            {
                if (clientProtocols == null) return;
                HasChanges = true;

                var addList = new List<ClientProtocolViewModel>();
                foreach (var item in clientProtocols)
                {
                    // The check returns a pair whose Key says whether the protocol is valid and
                    // whose Value gives the reason when it is not.
                    var check = Utilities.ValidClientProtocol(item);
                    if (!check.Key)
                    {
                        Controller.Message($"No Protocols added. Protocol: '{item.ProtocolName}' was invalid due to the following issue: {check.Value}.", "Protocol Selection Failure");
                        return;
                    }

                    #region Copying

                    var protocol = new ClientProtocolViewModel();
                    Mapper.Map(item, protocol);

                    #region Get FrequencyPair

                    var response = default(GetFrequencyPairsByProtocolIDResponse);
                    var request = new GetFrequencyPairsByProtocolIDRequest
                    {
                        ProtocolID = item.ProtocolID
                    };
                    // One synchronous service call per protocol, made on the calling thread.
                    ServiceClient.Call<ICalriRenService>(s => response = s.GetFrequencyPairsByProtocolID(request));
                    if (response == null || response.Success == false)
                    {
                        Controller.Message($"Protocol: '{item.ProtocolName}' was unable to retrieve it's associated frequency pairs. No Protocols added.", "Protocol Selection Failure");
                        return;
                    }

                    #region Add frequencies to protocol

                    // Bank pairs become new client pairs: ID and ProtocolID of -1, Edited true,
                    // active, mode "Auto", owned by this client and dated now.
                    foreach (var frequencyPair in response.FrequencyPairs.Select(fp => new ClientProtocolFrequencyPairViewModel
                    {
                        Active = true,
                        ClientID = ID,
                        Ctop = fp.Ctop,
                        Current = fp.Current,
                        DateCreated = DateTime.Now,
                        DateModified = DateTime.Now,
                        Deleted = false,
                        Duration = fp.Duration,
                        Edited = true,
                        Frequency1 = fp.Frequency1,
                        Frequency2 = fp.Frequency2,
                        ID = -1,
                        Mode = "Auto",
                        Polarity = fp.Polarity,
                        ProtocolID = -1,
                        Sequence = fp.Sequence,
                        Waveshape = fp.Waveshape,
                    }).ToList())
                    {
                        protocol.Frequencies.Add(frequencyPair);
                    }

                    #endregion Add frequencies to protocol

                    #endregion Get FrequencyPair

                    addList.Add(protocol);

                    #endregion Copying
                }

                // The batch is added only after every protocol passed, so a failure part-way adds
                // none.
                Protocols.AddRange(addList);

                // Durations are recomputed for every row, not just the new ones, before the total
                // is refreshed.
                foreach (var protocol in Protocols)
                {
                    protocol.Duration =
                        Utilities.HourMinuteFormat(ProtocolUtilities.GetProtocolDuration(protocol));
                }

                Duration = ProtocolUtilities.GetProtocolsDuration(Protocols.ToList());

                Invalidate();
                // Added protocols are stored at once instead of waiting for the user to press
                // Save.
                DoSave();
            }
        }

        private void DoAdd()
        {
            if (Protocols.Count < StartViewModel.Current.MaxClientProtocols)
            {
                // Highest Sequence present, or 0 for an empty list; sequences 1, 2 and 3 give 3,
                // which the add view receives as its starting point.
                var startSequence = Protocols.Count > 0 ? Protocols.Aggregate((highest, next) => highest.Sequence > next.Sequence ? highest : next).Sequence : 0;
                Controller.Action("Clients", nameof(ClientProgramAdd), new { Parent = this, StartSequence = startSequence }, forceNewInstance: true);
            }
            else
            {
                Controller.Message($"Unable to add any more Client Protocols, as have reached the {StartViewModel.Current.MaxClientProtocols} max limit.", "Client Protocol Limit");
            }
        }
        /// <summary>
        /// Copies the selected protocol and its pairs into a transfer object and opens the edit
        /// view with this form as its parent.
        /// </summary>
        private void DoEdit()
        {
            if (SelectedProtocol != null)
            {
                var protocolInformation = new ClientProtocolInformation();
                Mapper.Map(SelectedProtocol, protocolInformation);

                foreach (var fp in SelectedProtocol.Frequencies)
                {
                    var freqPair = new ClientFrequencyPairInformation();
                    Mapper.Map(fp, freqPair);
                    protocolInformation.Frequencies.Add(freqPair);
                }
                Controller.Action("Clients", nameof(ClientProgramEdit), new { Content = protocolInformation, Parent = this }, forceNewInstance: true);
            }
        }

        /// <summary>
        /// Asks before removing the selected row. On Yes a stored protocol is queued for deletion
        /// and the rest renumbered; either answer clears Loading and refreshes the commands.
        /// </summary>
        private void DoDelete()
        {
            Loading = true;
            Invalidate();
            if (SelectedProtocol != null)
            {
                Controller.Message("Are you sure you want to remove this protocol?", Resources.MessageHeader_DeleteProtocol, MessageBoxButtons.YesNo, MessageBoxImages.Information, MessageBoxResults.OK, x =>
                {
                    if (x?.ModelMessageBox != null) if (x.ModelMessageBox.Result == MessageBoxResults.Yes)
                        {
                            if (SelectedProtocol.ID > 0)
                            {
                                SelectedProtocol.Deleted = true;
                                _forDelete.Add(SelectedProtocol);
                            }
                            Protocols.Remove(SelectedProtocol);
                            Resequence();
                            Duration = ProtocolUtilities.GetProtocolsDuration(Protocols.ToList());
                            HasChanges = true;
                            Loading = false;
                            Invalidate();
                        }
                        else
                        {
                            Loading = false;
                            Invalidate();
                        }
                });
            }
        }
        /// <summary>
        /// Sends the list and the deletion queue to the service on a background worker. On success
        /// the queue is cleared and SaveExpirationDate follows, which reloads the protocols;
        /// Loading stays set through that chain until the reload clears it.
        /// </summary>
        private void DoSave(bool filterById = false)
        {
            Loading = true;

            AsyncWorker.Execute(() =>
            {
                SaveClientProtocolsResponse response = null;
                var saveList = new List<ClientProtocolInformation>();
                foreach (var item in Protocols)
                {
                    var protocol = new ClientProtocolInformation();
                    Mapper.Map(item, protocol);
                    foreach (var f in item.Frequencies)
                    {
                        var freqPair = new ClientFrequencyPairInformation();
                        Mapper.Map(f, freqPair);
                        protocol.Frequencies.Add(freqPair);
                    }
                    saveList.Add(protocol);
                }

                var deleteList = new List<ClientProtocolInformation>();
                foreach (var item in _forDelete)
                {
                    var protocol = new ClientProtocolInformation();
                    Mapper.Map(item, protocol);
                    foreach (var f in item.Frequencies)
                    {
                        var freqPair = new ClientFrequencyPairInformation();
                        Mapper.Map(f, freqPair);
                        protocol.Frequencies.Add(freqPair);
                    }

                    deleteList.Add(protocol);
                }

                var request = new SaveClientProtocolsRequest
                {
                    Protocols = filterById ? new List<ClientProtocolInformation>(saveList.Where(x => x.ID > 0).OrderBy(y => y.Sequence).Union(deleteList)) : new List<ClientProtocolInformation>(saveList.Union(deleteList)),
                    ClientID = ID,
                };
                ServiceClient.Call<ICalriRenService>(s => response = s.SaveClientProtocols(request));

                return response;
            },
            response =>
            {
                // The deletion queue is cleared only on success. After a failed save, the
                // deletions go out with the next one; the form is enabled again and the failure
                // shown.
                if (response != null && response.Success)
                {
                    _forDelete.Clear();
                    SaveExpirationDate();
                }
                else
                {
                    Loading = false;
                    Controller.Message(response == null ? "Unable to communicate with the service." : response.FailureInformation, Resources.MessageHeader_SaveError);
                }
            },
            this,
            ModelStatus.Ready);
        }

        /// <summary>
        /// Notes are reloaded right after the note view is requested.
        /// </summary>
        private void DoAddNote()
        {
            Controller.Action("ClientNote", nameof(ClientNoteProgrammingAdd), new { ClientId = ID }, forceNewInstance: true);
            GetAllNotes();
        }
        /// <summary>
        /// Loads the client on a background worker. A missing or failed reply shows a message and
        /// goes through DoCancel. On success the client is mapped in, the expiry date checked, the
        /// title set, the notes loaded and the protocol load started.
        /// </summary>
        private void GetClient(int id)
        {
            AsyncWorker.Execute(() =>
            {
                GetClientResponse response = null;
                var request = new GetClientRequest { ID = id };
                ServiceClient.Call<ICalriRenService>(s => response = s.GetClient(request));
                return response;
            },
            response =>
            {
                if (response == null)
                {
                    Controller.Message("Could not contact service!", Resources.MessageHeader_ServiceError);
                    DoCancel();
                }
                else if (response.Success == false)
                {
                    Controller.Message(response.FailureInformation, Resources.MessageHeader_ServiceError);
                    DoCancel();
                }
                else
                {
                    Mapper.Map(response.Client, this);
                    DateCreated = response.Client.DateCreated.ToString();
                    DateModified = response.Client.DateModified.ToString();
                    DateCreatedDT = response.Client.DateCreated;
                    DateModifiedDT = response.Client.DateModified;

                    // Only a date after today is kept. A missing date, or one that is today or
                    // earlier, is replaced by now and raises the expiry alert.
                    if (response.Client.ScriptExpires != null && response.Client.ScriptExpires > DateTime.Today)
                    {
                        // The ScriptExpires setter marks the form changed; the protocol load
                        // started below clears that flag again.
                        ScriptExpires = (DateTime)response.Client.ScriptExpires;
                    }
                    else
                    {
                        ScriptExpires = DateTime.Now;
                        ScriptExpiryAlert = true;
                    }

                    // FullName has already been built from the mapped names by the FirstName and
                    // LastName setters.
                    FormTitle = "Client Prescription - " + FullName;

                    GetAllNotes();
                    GetClientProtocols();
                }
            },
            this,
            ModelStatus.Ready);
        }

        public List<ClientNoteInformation> NotesList
        {
            get => _notesList;
            set
            {
                _notesList = value;
                NotifyChanged(nameof(NotesList));
            }
        }

        /// <summary>
        /// Rebuilds the joined Notes text and NotesList from the service with a synchronous call.
        /// Notes are joined by newlines with none before the first, so three notes give three
        /// lines. A failed call shows a message and leaves both empty.
        /// </summary>
        private void GetAllNotes()
        {
            Notes = string.Empty;
            NotesList.Clear();
            if (ID > 0)
            {
                var response = default(GetClientNotesResponse);
                var request = new GetClientNotesRequest { ClientID = ID };

                ServiceClient.Call<ICalriRenService>(s => response = s.GetClientNotes(request));

                if (response != null && response.Success)
                {
                    for (var index = 0; index < response.Notes.Count; index++)
                    {
                        Notes += $"{(index == 0 ? String.Empty : Environment.NewLine)}{response.Notes[index].Note}";

                        NotesList.Add(response.Notes[index]);
                    }
                }
                else
                {
                    Controller.Message("Unable to retrieve Notes.", Resources.MessageHeader_ServiceError);
                }
            }
        }

        /// <summary>
        /// Reloads the protocols on a background worker and replaces the list in sequence order. It
        /// also flags protocols with no pairs, renumbers, clears HasChanges, runs the expiry prompt
        /// when raised, and navigates to unit programming when that was requested and nothing is
        /// flagged.
        /// </summary>
        public void GetClientProtocols()
        {
            AsyncWorker.Execute(() =>
            {
                GetClientProtocolsByIDResponse response = null;
                var request = new GetClientProtocolsByIDRequest { ID = ID };

                ServiceClient.Call<ICalriRenService>(s => response = s.GetClientProtocolsByID(request));

                // A missing reply becomes a failure so the callback shows one message.
                if (response == null) response = new GetClientProtocolsByIDResponse { Success = false, FailureInformation = "Unable to communicate with the service." };

                return new
                {
                    response.Success,
                    response.FailureInformation,
                    Protocols = response.Protocols.Select(x => new ClientProtocolViewModel
                    {
                        ID = x.ID,
                        ClientID = x.ClientID,
                        ProtocolID = x.ProtocolID,
                        ProtocolName = x.ProtocolName,
                        ProtocolFullName = x.ProtocolFullName,
                        Instr2 = x.Instr2,
                        Note = x.Note,
                        Sequence = x.Sequence,
                        DateCreated = x.DateCreated,
                        DateModified = x.DateModified,
                        Frequencies = x.Frequencies.Select(y => new ClientProtocolFrequencyPairViewModel
                        {
                            ID = y.ID,
                            ProtocolID = y.ProtocolID,
                            ClientID = y.ClientID,
                            Ctop = y.Ctop,
                            Sequence = y.Sequence,
                            Active = y.Active,
                            Waveshape = y.Waveshape,
                            Frequency1 = y.Frequency1,
                            Frequency2 = y.Frequency2,
                            Current = y.Current,
                            Duration = y.Duration,
                            Polarity = y.Polarity,
                            Mode = y.Mode,
                            DateCreated = y.DateCreated,
                            DateModified = y.DateModified
                        }).ToList(),
                        Duration = x.Duration
                    })
                };
            },
            response =>
            {
                // A failed load keeps the list as it was and shows the failure.
                if (!response.Success)
                {
                    Loading = false;
                    Controller.Message(response.FailureInformation, Resources.MessageHeader_ServiceError);
                    return;
                }
                Protocols.Clear();
                // The service order is not relied on; rows are sorted by Sequence before being
                // renumbered below.
                Protocols.AddRange(response.Protocols.OrderBy(x => x.Sequence));
                HasError = false;
                var msg = string.Empty;
                var emptyCount = 0;

                foreach (var protocol in Protocols)
                {
                    protocol.Duration = Utilities.HourMinuteFormat(ProtocolUtilities.GetProtocolDuration(protocol));
                    // A protocol with no pairs is named in the message and blocks programming
                    // through HasError.
                    if (protocol.Frequencies == null || protocol.Frequencies.Count == 0)
                    {
                        HasError = true;
                        msg += $"{Environment.NewLine}  - {protocol.ProtocolName}";
                        emptyCount++;
                    }
                }

                // Renumbering gaps such as 2, 5 and 9 into 1, 2 and 3 marks changes, but the next
                // lines clear HasChanges because this is the loaded state.
                Resequence();
                Duration = ProtocolUtilities.GetProtocolsDuration(Protocols.ToList());
                HasChanges = false;
                Loading = false;

                if (ScriptExpiryAlert)
                {
                    // Each button adds days counted from now, not from the old expiry: "+ 14 Days"
                    // gives 14 and sets the date 14 days ahead. "OK" or any other result leaves
                    // the date alone.
                    string[] buttons = { "+ 7 Days", "+ 14 Days", "+ 35 Days", "OK" };
                    string result = ClientUtilities.CustomMessagePrompt("Prescription has Expired, or is set to Expire today. Please update to a future date.\r\n\r\n(Use buttons to quick add days)", "Patient Script Expiry", buttons);

                    int promptresult = 0;
                    switch (result)
                    {
                        case "+ 7 Days":
                            promptresult = 7;
                            break;
                        case "+ 14 Days":
                            promptresult = 14;
                            break;
                        case "+ 35 Days":
                            promptresult = 35;
                            break;
                        case "OK":
                            break;
                    }
                    if (promptresult > 0)
                    {
                        ScriptExpires = DateTime.Now.AddDays(promptresult);
                        // Saving the new date runs the save chain, which reloads again; the alert
                        // is cleared below so that reload does not prompt a second time.
                        DoSave();
                    }
                    ScriptExpiryAlert = false;
                }

                if (HasError)
                {
                    // Counts and names the protocols without pairs, as in "2 Protocols" with a
                    // plural when the count is not one.
                    Controller.Message($"Cannot program this prescription, due to the presence of {emptyCount} Protocol{(emptyCount == 1 ? string.Empty : "s")} without Frequencies.{msg}", "Message");
                }
                else
                {
                    // A pending navigation is carried out only when no protocol lacks frequencies;
                    // otherwise NavigateAfterLoad stays set.
                    if (NavigateAfterLoad)
                    {
                        NavigateToUnitProgramming();
                    }
                }
            },
            this,
            ModelStatus.Ready);
        }

        /// <summary>
        /// Ignored while Loading. Pending deletions are saved first with the stored-only filter,
        /// and that save's chain reloads; with nothing queued the list is just reloaded.
        /// </summary>
        internal void RequestReload()
        {
            if (!Loading)
            {
                if (_forDelete.Count > 0) DoSave(true);
                else GetClientProtocols();
            }
        }

        /// <summary>
        /// Stores the expiry date after a successful protocol save. The reload at the end runs even
        /// when this call fails, so Loading is always cleared.
        /// </summary>
        private void SaveExpirationDate()
        {
            AsyncWorker.Execute(() =>
            {
                var response = default(SaveExpirationResponse);
                var request = new SaveExpirationRequest { ID = ID, ExpirationDate = ScriptExpires };

                ServiceClient.Call<ICalriRenService>(s => response = s.SaveExpiration(request));

                return response;
            },
            response =>
            {
                if (response == null)
                {
                    Controller.Message("Unable to communicate with the service.", "Message");
                }
                else if (!response.Success)
                {
                    Controller.Message(response.FailureInformation, "Message");
                }

                GetClientProtocols();
            },
            this,
            ModelStatus.Ready);
        }

        /// <summary>
        /// Opens unit programming with this form as its content and clears the pending flag.
        /// </summary>
        private void NavigateToUnitProgramming()
        {
            Controller.Action("Program", nameof(ProgramEdit), new { Content = this }, forceNewInstance: true);
            NavigateAfterLoad = false;
        }

        /// <summary>
        /// Numbers the rows not flagged Deleted from 1 in list order and marks each Edited.
        /// HasChanges is set only when a number actually changes: 1, 3, 4 becomes 1, 2, 3 and marks
        /// changes. The collection is then replaced by a new instance holding the same items.
        /// </summary>
        private void Resequence()
        {
            int sequence = 1;

            foreach (var item in Protocols)
            {
                if (!item.Deleted)
                {
                    if (item.Sequence != sequence)
                    {
                        HasChanges = true;
                    }
                    item.Sequence = sequence++;
                    item.Edited = true;
                }
            }
            Protocols = new ObservableCollection<ClientProtocolViewModel>(Protocols);
        }

        #region IDropTarget

        /// <summary>
        /// Every drag over the list is shown as a move with a highlight.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.Move;
        }

        public void Drop(IDropInfo dropInfo)
        {
            // The dragged data is cast to a client protocol row. Example with five rows: the row
            // at index 1 dropped with InsertIndex 4 lands at 3 and becomes fourth; the row at
            // index 3 dropped with InsertIndex 0 goes to the top.
            var source = (ClientProtocolViewModel)dropInfo.Data;
            // InsertIndex counts the source in its old place, so it is one less once a source
            // above it has been removed. An index at or beyond the end appends the item.
            var insertIndex = Protocols.IndexOf(source) < dropInfo.InsertIndex ? dropInfo.InsertIndex - 1 : dropInfo.InsertIndex;
            Protocols.Remove(source);
            if (Protocols.Count > insertIndex)
            {
                Protocols.Insert(insertIndex, source);
            }
            else
            {
                Protocols.Add(source);
            }
            Resequence();
            HasChanges = true;
            NotifyChanged(nameof(Protocols));
            SelectedProtocol = source;
        }

        /// <summary>
        /// Part of the drag-and-drop interface; nothing happens on enter.
        /// </summary>
        public void DragEnter(IDropInfo dropInfo)
        {
        }
        /// <summary>
        /// Part of the drag-and-drop interface; nothing happens on leave.
        /// </summary>
        public void DragLeave(IDropInfo dropInfo)
        {
        }

        #endregion IDropTarget

        #endregion Commands

        #region Properties

        /// <summary>
        /// Collection of Client Protocols
        /// </summary>
        public ObservableCollection<ClientProtocolViewModel> Protocols
        {
            get => _protocols;
            set
            {
                // Resequence assigns this on every renumber, so bindings get a fresh collection
                // each time.
                _protocols = value;
                NotifyChanged(nameof(Protocols));
            }
        }

        /// <summary>
        /// Selected Client Protocol
        /// </summary>
        public ClientProtocolViewModel SelectedProtocol
        {
            get => _selectedProtocol;
            set
            {
                // Invalidate follows so Edit, Delete, Convert and the move commands reflect the
                // new selection.
                _selectedProtocol = value;
                NotifyChanged(nameof(SelectedProtocol));
                Invalidate();
            }
        }

        /// <summary>
        /// Full name of the patient concating the first and last name
        /// </summary>
        public string FullName
        {
            get => _fullName;
            set
            {
                _fullName = value;
                NotifyChanged(nameof(FullName));
            }
        }

        /// <summary>
        /// Command for adding notes
        /// </summary>
        public ICommand AddNote => _addNote ?? (_addNote = new RelayCommand(() => DoAddNote(), () => true));

        /// <summary>
        /// Loading state
        /// <remarks>This disables all the controls on the view when true</remarks>
        /// </summary>
        public bool Loading
        {
            get => _loading;
            set
            {
                // Also drives FormEnabled to the opposite value and refreshes every command's
                // can-execute state.
                _loading = value;
                NotifyChanged(nameof(Loading));
                FormEnabled = !value;
                Invalidate();
            }
        }

        /// <summary>
        /// "|"Hack" to disable the form, when Loading. Not desired
        /// </summary>
        /// <remarks>Ideally this would be replaced by a behavior</remarks>
        public bool FormEnabled
        {
            get => _formEnabled;
            set
            {
                _formEnabled = value;
                NotifyChanged(nameof(FormEnabled));
            }
        }

        public bool ScriptExpiryAlert
        {
            get => _scriptExpiryAlert;
            set
            {
                _scriptExpiryAlert = value;
                NotifyChanged(nameof(ScriptExpiryAlert));
            }
        }

        public DateTime MinDate
        {
            get => _minDate;
            set
            {
                _minDate = value;
                NotifyChanged(nameof(MinDate));
            }
        }

        /// <summary>
        /// Invalidate follows so the Program Unit action sees the new value.
        /// </summary>
        public bool HasError
        {
            get => _hasError;
            set
            {
                _hasError = value;
                NotifyChanged(nameof(HasError));
                Invalidate();
            }
        }

        #region Client Specific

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
                NotifyChanged(nameof(PatientNumber));
            }
        }
        /// <summary>
        /// Rebuilds FullName as "last, first"; until both names are mapped, one side of the comma
        /// is empty.
        /// </summary>
        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                NotifyChanged(nameof(FirstName));
                FullName = $"{LastName}, {FirstName}";
            }
        }
        /// <summary>
        /// Same rebuild as FirstName, so whichever name is set last completes FullName.
        /// </summary>
        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                NotifyChanged(nameof(LastName));
                FullName = $"{LastName}, {FirstName}";
            }
        }
        public string Address
        {
            get => _address;
            set
            {
                _address = value;
                NotifyChanged(nameof(Address));
            }
        }
        public string City
        {
            get => _city;
            set
            {
                _city = value;
                NotifyChanged(nameof(City));
            }
        }
        public string State
        {
            get => _state;
            set
            {
                _state = value;
                NotifyChanged(nameof(State));
            }
        }
        public string ZipCode
        {
            get => _zipCode;
            set
            {
                _zipCode = value;
                NotifyChanged(nameof(ZipCode));
            }
        }
        public string Country
        {
            get => _country;
            set
            {
                _country = value;
                NotifyChanged(nameof(Country));
            }
        }
        public string HomePhone
        {
            get => _homePhone;
            set
            {
                _homePhone = value;
                NotifyChanged(nameof(HomePhone));
            }
        }
        public string WorkPhone
        {
            get => _workPhone;
            set
            {
                _workPhone = value;
                NotifyChanged(nameof(WorkPhone));
            }
        }
        public string CellPhone
        {
            get => _cellPhone;
            set
            {
                _cellPhone = value;
                NotifyChanged(nameof(CellPhone));
            }
        }
        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                NotifyChanged(nameof(Email));
            }
        }
        public string DoctorName
        {
            get => _doctorName;
            set
            {
                _doctorName = value;
                NotifyChanged(nameof(DoctorName));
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
        public DateTime DateCreatedDT
        {
            get => _dateCreatedDT;
            set
            {
                _dateCreatedDT = value;
                NotifyChanged(nameof(DateCreatedDT));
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
        public DateTime DateModifiedDT
        {
            get => _dateModifiedDT;
            set
            {
                _dateModifiedDT = value;
                NotifyChanged(nameof(DateModifiedDT));
            }
        }
        public string Notes
        {
            get => _notes;
            set
            {
                _notes = value;
                NotifyChanged(nameof(Notes));
            }
        }

        /// <summary>
        /// Total running time of all protocols, recomputed by the list operations after each
        /// change.
        /// </summary>
        public string Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                NotifyChanged(nameof(Duration));
            }
        }
        /// <summary>
        /// Marks the form changed on every assignment, including the one made while loading the
        /// client.
        /// </summary>
        public DateTime ScriptExpires
        {
            get => _scriptExpires;
            set
            {
                _scriptExpires = value;
                NotifyChanged(nameof(ScriptExpires));
                HasChanges = true;
            }
        }

        public DateTime ScriptDate
        {
            get => _scriptDate;
            set
            {
                _scriptDate = value;
                NotifyChanged(nameof(ScriptDate));
            }
        }
        #endregion
        #endregion Properties
    }
}
