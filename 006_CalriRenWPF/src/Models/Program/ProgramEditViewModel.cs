/*
 * Drives a screen that finds a serial device on COM ports 1 to 6, reads its voltage and stored
 * usage, writes the parent client's protocols to it, and exports diagnostics when a send fails.
 * Construction loads the client's expiration date and saved port preference through synchronous
 * service calls, then opens the form. Each device operation follows one pattern: it disables the
 * relevant flags, hands a worker delegate to AsyncWorker, and restores the flags in the completion
 * delegate that receives the worker's result. The flags IsFormEnabled, ButtonsEnabled, CanSearch
 * and PerformingSearch are shared by every operation and re-query action availability when they
 * change. DataHasLoaded and _originalPort stop the port and expiration setters from writing back
 * to the service while values are still being loaded.
 */
namespace CalriRen.WPF.Models.Program
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using CODE.Framework.Core.Utilities;
    using CODE.Framework.Wpf.Mvvm;
    using CalriRen.Serial;
    using CalriRen.WPF.Common;
    using CalriRen.WPF.Models.Clients;
    using CalriRen.WPF.Utility;
    using Services.Contracts;
    using Services.Implementation;
    using CODE.Framework.Services.Client;
    using GongSolutions.Wpf.DragDrop.Utilities;
    using Properties;

    /// <summary>
    /// Program Edit for Create and Update
    /// </summary>
    public class ProgramEditViewModel : BaseEditViewModel
    {
        #region Fields

        /// <summary>
        /// One Communications instance serves every device call, so port state left by a find
        /// (IsPortValid, IsPortOpen) is what later check, get and send calls use.
        /// </summary>
        private readonly Communications _comm;
        private readonly ClientProgramViewModel _parent;

        /// <summary>
        /// Status texts bound to the view; each operation writes "Please wait..." first and the
        /// outcome later.
        /// </summary>
        private string _checkUnitStatus;
        private string _getProtocolsStatus;
        private string _sendProtocolsStatus;
        private bool _buttonsEnabled;
        private bool _dataHasLoaded;
        private SelectListItemInt _selectedPort;

        private string _portMessage = string.Empty;
        /// <summary>
        /// Upper bound of the port dropdown, which LoadDropdown fills with ports 1 through this
        /// value.
        /// </summary>
        private readonly int _maxPortNumber = 6;
        private bool _canSearch = false;
        /// <summary>
        /// Starts at the current moment and is replaced by GetExpirationDate during construction.
        /// </summary>
        private DateTime? _expirationDate = DateTime.Now;
        private Brush _messageBorder = new SolidColorBrush(Colors.Gray);
        private bool _isFormEnabled = false;
        private bool _showCollectError = false;
        /// <summary>
        /// Last list built by MapProtocols, including a partial one; DoCollectErrorData exports it
        /// in preference to a fresh mapping.
        /// </summary>
        private List<ProtocolModel> _prescriptionCache = null;
        
        /// <summary>
        /// Port value last loaded from or saved to the service, with 0 meaning auto-find;
        /// SaveComPortPreference skips any port equal to it.
        /// </summary>
        private int _originalPort = 0;
        private bool _performingSearch = false;
        private bool _autoFind = true;
        private bool _manualFind = false;
        private List<SelectListItemInt> _comPorts = new List<SelectListItemInt>();

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new ProgramEditViewModel
        /// </summary>
        /// <param name="parent">parent ClientProgramViewModel</param>
        public ProgramEditViewModel(ClientProgramViewModel parent)
        {
            // Must come first: while this is false, the SelectedPort, AutoFind and ManualFind
            // setters run during loading without saving a port preference.
            DataHasLoaded = false;
            _parent = parent;
            // Fills the port list and selects port 1; its save is skipped because loading is not
            // finished.
            LoadDropdown();
            AddActions();
            PortMessage = "Search for CalriRen device.\r\nPlease run the search, in either Auto or Manual.";
            GetExpirationDate();
            // Sets AutoFind or ManualFind and the saved port, then sets DataHasLoaded to true,
            // which enables later preference saves.
            GetComPortPreference();

            _comm = new Communications();
            // Status messages raised by _comm while sending are copied into SendProtocolsStatus
            // for display; subscribed once here, as the same _comm serves every send.
            _comm.StatusUpdated += (s, status) => { SendProtocolsStatus = status; };
            
            // Enabled last, after both service loads have finished, so no search or close can
            // start on half-loaded state.
            CanSearch = true;
            IsFormEnabled = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// FindDevice Action
        /// </summary>
        public IViewAction FindDevice { get; set; }

        /// <summary>
        /// CheckUnit Action
        /// </summary>
        public IViewAction CheckUnit { get; set; }

        /// <summary>
        /// GetProtocols Action
        /// </summary>
        public IViewAction GetProtocols { get; set; }

        /// <summary>
        /// SendProtocols Action
        /// </summary>
        public IViewAction SendProtocols { get; set; }

        /// <summary>
        /// CollectErrorData Action
        /// </summary>
        public IViewAction CollectErrorData { get; set; }
        
        #endregion

        #region Methods

        /// <summary>
        /// Creates the four device actions bound to the view and adds Close to the standard action
        /// list. Collect can run only while a failed send has shown it and the form is enabled.
        /// Close can run only when CanClose allows it.
        /// </summary>
        private void AddActions()
        {
            CheckUnit = new ViewAction("Check Unit", false, (a, o) => DoCheck());
            GetProtocols = new ViewAction("Get Protocols", false, (a, o) => DoGetProtocols());
            SendProtocols = new ViewAction("Send Protocols", false, (a, o) => DoSendProtocols());
            FindDevice = new ViewAction("Find Device", false, (a, o) => FindSelector());
            CollectErrorData = new ViewAction("Collect", false, (a, o) => DoCollectErrorData(), (a, o) => ShowCollectError && IsFormEnabled);
            Actions.Add(new ViewAction("Close", false, (a, o) => DoClose(this), (a, o) => CanClose(), standardIcon: StandardIcons.Close));
        }
        /// <summary>
        /// Builds entries whose text and value are both the port number, for example "3" and 3.
        /// SelectedPort is then set to port 1 before DataHasLoaded is true, so the setter saves
        /// nothing.
        /// </summary>
        private void LoadDropdown()
        {
            for (var i = 1; i <= _maxPortNumber; i += 1)
            {
                ComPorts.Add(new SelectListItemInt { Text = i.ToString(), Value = i });
            }

            SelectedPort = ComPorts.FirstOrDefault();
        }
        
        /// <summary>
        /// Get the Expiration Date for this client; set to today's date if it can not be found
        /// </summary>
        public void GetExpirationDate()
        {
            GetExpirationResponse response = null;
            var request = new GetExpirationRequest { ID = _parent.ID };

            // The response is read right after this call, so the code relies on the call having
            // finished and set the captured variable before it returns.
            ServiceClient.Call<ICalriRenService>(s =>
            {
                response = s.GetExpiration(request);
            });

            // A missing response, a missing date, or a date before the fixed cutoff all fall back
            // to the current moment. For example, a service failure leaves today's date and time
            // in the picker.
            if (response == null || !response.ExpirationDate.HasValue || (response.ExpirationDate.HasValue && response.ExpirationDate.Value < new DateTime(1901, 1, 1)))
            {
                ExpirationDate = DateTime.Now;
            }
            else
            {
                ExpirationDate = response.ExpirationDate;
            }
        }

        /// <summary>
        /// Get com port preference from user settings
        /// </summary>
        public void GetComPortPreference()
        {
            GetComPortPreferenceResponse response = null;
            var request = new GetComPortPreferenceRequest();

            ServiceClient.Call<ICalriRenService>(s =>
            {
                response = s.GetComPortPreference(request);
            });

            // A failed call or a port of 0 both leave auto-find on. Setting AutoFind here would
            // normally save port 0, but DataHasLoaded is still false, so nothing is written.
            if (response == null || !response.Success)
            {
                AutoFind = true;
                DataHasLoaded = true;
                return;
            }
            // Recorded before the mode changes so later saves of the same port are skipped as
            // unchanged.
            _originalPort = response.Port;
            if (response.Port == 0)
            {
                AutoFind = true;
                DataHasLoaded = true;
                return;
            }
            // ManualFind turns AutoFind off. Its save and the SelectedPort save are both skipped
            // because loading is not finished.
            ManualFind = true;
            // A stored port outside 1 to 6 matches no entry, so SelectedPort becomes null and
            // DoManualFind will return without searching until a port is picked.
            SelectedPort = ComPorts.FirstOrDefault(x => x.Value == response.Port);

            DataHasLoaded = true;
        }


        /// <summary>
        /// Reads stored protocol usage back from the device and prints a report when any protocol
        /// has frequency pairs.
        /// </summary>
        private void DoGetProtocols()
        {
            try
            {
                ButtonsEnabled = false;
                GetProtocolsStatus = "Please wait...";

                AsyncWorker.Execute(
                    () => _comm.GetProtocols(_parent.Protocols.Sum(x => x.Frequencies.Count)),
                    response =>
                    {
                        if (!response.Success)
                        {
                            GetProtocolsStatus = response.FailureInformation;
                        }
                        else
                        {
                            // The report is built only when at least one returned protocol has a
                            // frequency pair; otherwise the status says there is nothing to print.
                            if (response.Protocols.Any(x => x.FrequencyPairs.Count > 0))
                            {
                                GetProtocolsStatus = $"Retrieved {response.Protocols.Count} protocols!";
                                PrintUsage(response.Protocols);
                            }
                            else
                            {
                                GetProtocolsStatus = "Nothing to print.";
                            }
                        }

                        // Re-enabled on both success and failure so the device buttons are usable
                        // again.
                        ButtonsEnabled = true;
                    },
                    this);
            }
            catch (Exception ex)
            {
                ButtonsEnabled = true;
                Controller.Message("Failed to retrieve usage!");
                LoggingMediator.Log(ex.Message);
            }
        }
        
        /// <summary>
        /// Queries the device voltage and shows either the voltage text or the failure text as the
        /// check status.
        /// </summary>
        private void DoCheck()
        {
            try
            {
                ButtonsEnabled = false;
                CheckUnitStatus = "Please wait...";

                AsyncWorker.Execute(
                    () => _comm.GetVoltage(),
                    response =>
                    {
                        if (!response.Success)
                        {
                            CheckUnitStatus = response.FailureInformation;
                        }
                        else
                        {
                            CheckUnitStatus = response.Voltage;
                        }
                        
                        ButtonsEnabled = true;
                    },
                    this);
               
            }
            catch (Exception ex)
            {
                ButtonsEnabled = true;
                Controller.Message("Failed to retrieve voltage!");
                LoggingMediator.Log(ex.Message);
            }
        }

        /// <summary>
        /// Entry point of the Find Device action; CanSearch stays false until the chosen search
        /// finishes or is declined.
        /// </summary>
        private void FindSelector()
        {
            CanSearch = false;
            if (AutoFind)
            {
                DoFindDevice();
            }
            else
            {
                DoManualFind();
            }
        }
        
        /// <summary>
        /// Find the device by port number
        /// </summary>
        public void DoFindDevice()
        {
            // Disabling the form also makes Close and Collect unavailable through their
            // can-execute checks until the completion handler turns them back on.
            IsFormEnabled = false;
            PerformingSearch = true;
            PortMessage = "Searching for device...";
            MessageBorder = new SolidColorBrush(Colors.Gray);
            InvalidateAllActions();

            try
            {
                AsyncWorker.Execute(
                    () =>
                    {
                        // After the call, the result is read from the shared _comm state rather
                        // than from a return value.
                        _comm.FindDevice();
                        return _comm.IsPortValid;
                    },
                    response =>
                    {
                        // Device buttons are enabled only for a valid port that is not already
                        // open.
                        ButtonsEnabled = _comm.IsPortValid && !_comm.IsPortOpen;
                        if (!_comm.IsPortValid)
                        {
                            PortMessage = $"CalriRen device not found!{Environment.NewLine}Please make sure device is plugged in and turned on.";
                            MessageBorder = new SolidColorBrush(Colors.Red);
                        }
                        else
                        {
                            PortMessage = $"Device found and connected!";
                            MessageBorder = new SolidColorBrush(Colors.Green);
                        }

                        // All search flags are restored in this order so that the final
                        // InvalidateAllActions sees the settled state.
                        DataHasLoaded = true;
                        IsFormEnabled = true;
                        PerformingSearch = false;
                        CanSearch = true;
                        InvalidateAllActions();
                    },
                    this);

            }
            catch (Exception exc)
            {
                LoggingMediator.Log(exc);
                Controller.Message("Unable to find device", "Device not found");
            }
        }
        /// <summary>
        /// Manually find the device by attempting to connect to the com port
        /// </summary>
        public void DoManualFind()
        {
            // Returns silently, with Find Device enabled again, unless manual mode is on, the
            // form is enabled and a port is selected.
            if (!(ManualFind && IsFormEnabled) || SelectedPort == null) { CanSearch = true; return; }

            IsFormEnabled = false;
            PerformingSearch = true;
            PortMessage = $"Searching for device on Port {SelectedPort.Value}...";
            MessageBorder = new SolidColorBrush(Colors.Gray);
            InvalidateAllActions();
            
            try
            {
                AsyncWorker.Execute(
                    () =>
                    {
                        // The out message cannot leave the lambda on its own, so it is packed with
                        // the found flag into an anonymous result for the completion handler.
                        var found = _comm.ManualDevice(SelectedPort.Value, out string message);
                        return new { Found = found, Message = message };
                    },
                    response =>
                    {
                        ButtonsEnabled = _comm.IsPortValid && !_comm.IsPortOpen;
                        if (response.Found)
                        {
                            PortMessage = $"Device found and connected!";
                            MessageBorder = new SolidColorBrush(Colors.Green);
                        }
                        else
                        {
                            // On failure, the message returned by the manual connect attempt is
                            // shown as given.
                            PortMessage = response.Message;
                            MessageBorder = new SolidColorBrush(Colors.Red);
                        }

                        DataHasLoaded = true;
                        IsFormEnabled = true;
                        PerformingSearch = false;
                        CanSearch = true;
                        InvalidateAllActions();
                    },
                    this);

            }
            catch (Exception exc)
            {
                LoggingMediator.Log(exc);
                Controller.Message("Unable to find device", "Device not found");
            }
         
        }
        
        /// <summary>
        /// Saves the client expiration to the service, then writes the mapped protocols and the
        /// expiration to the device. The save is synchronous and must succeed before anything is
        /// sent.
        /// </summary>
        private void DoSendProtocols()
        {
            // Clears the previous usage status and hides Collect, which comes back only if this
            // send fails.
            GetProtocolsStatus = string.Empty;
            ShowCollectError = false;

            // Compares against today's midnight, so a value of today at 00:00 or earlier is
            // rejected and any later moment passes.
            if (!ExpirationDate.HasValue || ExpirationDate <= DateTime.Today)
            {
                Controller.Message("Expiration is required, and must be in the future!", "Program Error");
                return;
            }

            try
            {
                // Locks the whole form during the send; every exit path below sets these three
                // flags back to true.
                IsFormEnabled = false;
                ButtonsEnabled = false;
                CanSearch = false;
                SendProtocolsStatus = "Please wait...";

                var request = new SaveClientExpirationRequest { ClientID = _parent.ID, ExpirationDate = ExpirationDate.Value };
                SaveClientExpirationResponse saveResponse = null;

                ServiceClient.Call<ICalriRenService>(s =>
                {
                    saveResponse = s.SaveClientExpiration(request);
                });

                // On a failed save the device is never contacted, and the controls are restored
                // before returning.
                if (saveResponse == null || !saveResponse.Success)
                {
                    LoggingMediator.Log("Save Client Expiration Failed: " + saveResponse?.FailureInformation, LogEventType.Error);
                    Controller.Message("Unable to Save Client Expiration Date.", "Program Error");
                    CanSearch = true;
                    ButtonsEnabled = true;
                    IsFormEnabled = true;
                    return;
                }

                AsyncWorker.Execute(
                    () =>
                    {
                        // MapProtocols runs inside the worker delegate and refreshes
                        // _prescriptionCache as a side effect. During the send, _comm status
                        // events keep overwriting SendProtocolsStatus.
                        return _comm.SendProtocols(MapProtocols(), ExpirationDate.Value);
                    },
                    response =>
                    {
                        if (response.Success)
                        {
                            // A second, asynchronous save of the expiration through
                            // SaveExpirationRequest, made only after the device accepted the
                            // protocols.
                            SaveExpirationDate();
                            SendProtocolsStatus = "All protocols sent!";
                        }
                        else
                        {
                            SendProtocolsStatus = response.FailureInformation;
                            // Shows the Collect action; IsFormEnabled is set to true below, so
                            // both parts of its can-execute check hold.
                            ShowCollectError = true;
                        }
                        CanSearch = true;
                        ButtonsEnabled = true;
                        IsFormEnabled = true;
                    },
                    this);
            }
            catch (Exception ex)
            {
                CanSearch = true;
                ButtonsEnabled = true;
                IsFormEnabled = true;
                Controller.Message("Failed to send protocols!", "Program Error");
                LoggingMediator.Log(ex.Message);
            }
        }

        /// <summary>
        /// Gathers the application log, the last prescription, the status text, culture, expiry and
        /// current UTC time into one object. It writes that object as JSON to the desktop and shows
        /// the file location.
        /// </summary>
        private void DoCollectErrorData()
        {
            // Hidden at once, so each failed send allows one collection.
            ShowCollectError = false;
            IsFormEnabled = false;
            var errorData = new CollectErrorData();

            try
            {
                var path = Path.Combine(Utilities.LogFolderLocation, "CalriRenLog.txt");
                errorData.LogOutput = File.ReadAllText(path);
                // Uses the list from the last MapProtocols call when there is one, which is the
                // list just sent after a failed send.
                errorData.Prescription = _prescriptionCache ?? MapProtocols();
                // At this point the send status usually holds the failure text from the device.
                errorData.UserErrorMessage = string.IsNullOrWhiteSpace(SendProtocolsStatus) ? "No user error message" : SendProtocolsStatus;
                errorData.UserCulture = Thread.CurrentThread.CurrentCulture.ToString();
                // The expiry and the file name stamp use fixed formats so the output does not
                // depend on the user culture recorded above.
                errorData.ScriptExpiry = ExpirationDate.HasValue ? ExpirationDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : "No expiration date found.";
                errorData.DateTodayUTC = DateTime.UtcNow.ToString();
                
                var serializer = new CODE.Framework.Core.Newtonsoft.JsonSerializer();
                // A UTC timestamp in the file name keeps repeated exports apart. For example, an
                // export at 14:05:09 UTC gets a name ending in 140509.json.
                var outputPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"CalriRen_ErrorData_{DateTime.UtcNow:yyyyMMddHHmmss}.json");

                // The JSON writer is disposed before the stream writer that wraps the file, so all
                // data is flushed before the file closes.
                using (var sw = new StreamWriter(outputPath))
                {
                    using (var writer = new CODE.Framework.Core.Newtonsoft.JsonTextWriter(sw))
                    {
                        serializer.Serialize(writer, errorData);
                    }
                }

                var message = new Common.DatabaseImportErrorMessageViewModel(outputPath)
                {
                    Message = $"Local Error Data has been collected and exported.{Environment.NewLine}{Environment.NewLine}Please find the output file for sending to Northwind Supply at:"
                };
                // Shows the file path through the dedicated message view model and the named view
                // from CommonController, not a plain message box.
                Controller.Message("Collect Error Data", "Message", MessageBoxButtons.OK, MessageBoxImages.Information, MessageBoxResults.OK, null, null, message, "DatabaseImportErrorMessage", typeof(Controllers.CommonController));
            }
            catch (Exception exc)
            {
                // Logs whatever fields were filled before the failure, using the object's string
                // form.
                LoggingMediator.Log($"\r\nFailed to export user error data:\r\n\r\n{errorData}", exc);
                Controller.Message("Unable to collect error data. Please contact Northwind Supply for further assistance.");
            }
            finally
            {
                // Runs after success and after failure, so the form never stays locked after a
                // collection.
                IsFormEnabled = true;
            }
        }

        /// <summary>
        /// Turns the protocols read back from the device into one usage row per frequency pair,
        /// asks the report service for a PDF, saves it to the temp print folder as ReportUsage.pdf,
        /// and opens it.
        /// </summary>
        private void PrintUsage(List<ProtocolModel> protocols)
        {
            try
            {
                var path = Path.Combine(Path.GetTempPath(), Resources.PrintFolder);
                path = Extensions.AppendExtension(Path.Combine(path, "ReportUsage"), ".pdf");

                GetProtocolUsageReportResponse detailResponse = null;
                var detailRequest = new GetProtocolUsageReportRequest();

                foreach (var protocol in protocols)
                {
                    var usageIndex = 0;
                    // Adds up the durations of every usage record tagged with this protocol's
                    // number; that one total is later shown on each row that has usage data.
                    var totalMinutes = protocol.Usage.Where(w => w.ProtocolNumber == protocol.Number).Sum(x => ClientUtilities.UsageDurationToInt(x.Duration));

                    foreach (var freqPair in protocol.FrequencyPairs)
                    {
                        var usage = new UsageInformation
                        {
                            ProtocolNumber = protocol.Number,
                            ProtocolCode = protocol.Number.ToString(CultureInfo.InvariantCulture),
                            ProtocolName = protocol.Line1.ToString(CultureInfo.InvariantCulture),
                            Instr2 = protocol.Line2.ToString(CultureInfo.InvariantCulture)
                        };

                        var waveShape = default(WaveShape);
                        // Only the first letter is read: S, M or P pick the wave shape, and any
                        // other letter leaves the enum default. An empty string makes Substring
                        // throw, which ends the print in the outer catch.
                        switch (freqPair.Waveshape.Substring(0, 1))
                        {
                            case "S":
                                waveShape = WaveShape.Sharp;
                                break;
                            case "M":
                                waveShape = WaveShape.Mild;
                                break;
                            case "P":
                                waveShape = WaveShape.Pulse;
                                break;
                        }

                        // Defaults to Alternating, and only a leading N or P changes it; the same
                        // empty-string rule applies.
                        var polarity = Polarity.Alternating;
                        switch (freqPair.Polarity.Substring(0, 1))
                        {
                            case "N":
                                polarity = Polarity.Negative;
                                break;
                            case "P":
                                polarity = Polarity.Positive;
                                break;
                        }

                        usage.Frequency1 = freqPair.Freq1;
                        usage.Frequency2 = freqPair.Freq2;
                        usage.Duration = freqPair.Duration;
                        usage.Current = freqPair.Current;
                        usage.Waveshape = waveShape;
                        usage.Polarity = polarity;
                        usage.Sequence = freqPair.Sequence;

                        // Usage records are matched to frequency pairs by position. For example,
                        // with three pairs and two records, the third row gets no voltage, status,
                        // times or minutes.
                        if (protocol.Usage.Count > usageIndex)
                        {
                            var usageModel = protocol.Usage[usageIndex];
                            usage.Voltage = usageModel.Voltage;
                            usage.Status = usageModel.Status;
                            usage.StartTime = usageModel.StartTime;
                            usage.StopTime = usageModel.EndTime;
                            usage.Minutes = Utilities.MinuteFormat(totalMinutes);
                        }

                        detailRequest.Protocols.Add(usage);
                        usageIndex++;
                    }
                }

                AsyncWorker.Execute(
                    () =>
                    {
                        // The report call runs in the worker delegate, and its response is
                        // returned to the completion handler.
                        ServiceClient.Call<IReportService>(s =>
                        {
                            detailResponse = s.GetProtocolUsageReport(detailRequest);
                        });

                        return detailResponse;
                    },
                    response =>
                    {
                        if (response == null || !response.Success)
                        {
                            Controller.Message("Unable to create report.", "Report Error");
                            return;
                        }
                        // If the target path cannot be made available, the method returns without
                        // a message.
                        if (!FileUtilities.MakeFilePathwayAvailable(path)) return;

                        try
                        {
                            File.WriteAllBytes(path, response.ReportBytes);
                            // Shell execution opens the PDF in whatever application the system
                            // links to the .pdf extension.
                            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                        }
                        catch
                        {
                            // A write or open failure is turned into a failed response so
                            // HandleReportResponse can report it with the path.
                            response.FailureInformation = "Error while generating report.";
                            response.Success = false;
                            HandleReportResponse(response, path);
                        }
                    },
                    this);
            }
            catch (Exception exc)
            {
                LoggingMediator.Log(exc);
                Controller.Message("Unable to print Usage.");
            }
        }

        /// <summary>
        /// Close is blocked while any operation has the form disabled or a search is running.
        /// </summary>
        private bool CanClose()
        {
            return IsFormEnabled && !PerformingSearch;
        }
        
        /// <summary>
        /// CheckUnit status
        /// </summary>
        public string CheckUnitStatus
        {
            get => _checkUnitStatus;
            set { _checkUnitStatus = value; NotifyChanged("CheckUnitStatus"); }
        }
        /// <summary>
        /// GetProtocols Status
        /// </summary>
        public string GetProtocolsStatus
        {
            get => _getProtocolsStatus;
            set { _getProtocolsStatus = value; NotifyChanged("GetProtocolsStatus"); }
        }
        /// <summary>
        /// SendProtocols Status
        /// </summary>
        public string SendProtocolsStatus
        {
            get => _sendProtocolsStatus;
            set { _sendProtocolsStatus = value; NotifyChanged("SendProtocolsStatus"); }
        }
        /// <summary>
        /// Determines if actions are enabled
        /// </summary>
        public bool ButtonsEnabled
        {
            get => _buttonsEnabled;
            // Every change re-evaluates all actions, so setting this during an operation updates
            // the device buttons at once.
            set { _buttonsEnabled = value; NotifyChanged("ButtonsEnabled"); InvalidateAllActions(); }
        }
        /// <summary>
        /// Determines if can search
        /// </summary>
        public bool CanSearch
        {
            get => _canSearch;
            // Invalidate refreshes the view's bindings so the Find Device control follows this
            // flag.
            set { _canSearch = value; NotifyChanged("CanSearch"); Invalidate(); }
        }
        /// <summary>
        /// Determines expiration date of script
        /// </summary>
        public DateTime? ExpirationDate
        {
            get { return _expirationDate; }
            set { _expirationDate = value; NotifyChanged("ExpirationDate"); }
        }
        /// <summary>
        /// Location of port, or a message about the device
        /// </summary>
        public string PortMessage
        {
            get => _portMessage;
            set { _portMessage = value; NotifyChanged("PortMessage"); }
        }
        /// <summary>
        /// Border for the color of the PortMessage
        /// </summary>
        public Brush MessageBorder
        {
            get => _messageBorder;
            set { _messageBorder = value; NotifyChanged("MessageBorder"); }
        }

        /// <summary>
        /// Determines if data has loaded before saving changes
        /// </summary>
        public bool DataHasLoaded
        {
            get => _dataHasLoaded;
            set { _dataHasLoaded = value; NotifyChanged("DataHasLoaded"); }
        }
        /// <summary>
        /// Determines if form is being accessed
        /// </summary>
        public bool IsFormEnabled
        {
            get => _isFormEnabled;
            // Collect is invalidated here directly because its can-execute check reads this flag.
            set { _isFormEnabled = value; NotifyChanged("IsFormEnabled"); CollectErrorData?.InvalidateCanExecute(); InvalidateAllActions(); }
        }
        /// <summary>
        /// Determine if the CollectError button appears
        /// </summary>
        public bool ShowCollectError
        {
            get => _showCollectError;
            // Changes whether Collect can run, so its can-execute check is re-evaluated.
            set { _showCollectError = value; NotifyChanged("ShowCollectError"); CollectErrorData?.InvalidateCanExecute(); }
        }

        /// <summary>
        /// Map a list of ClientProtocolViewModels to a List of ProtocolModel objects.
        /// <para>
        /// Note: protocols are skipped if no frequency pairs are defined.
        /// </para>
        /// </summary>
        /// <returns>List&lt;ProtocolModel&gt;</returns>
        private List<ProtocolModel> MapProtocols()
        {
            var protocols = new List<ProtocolModel>();
            try
            {
                var protocolCounter = 1;
                foreach (var protocol in _parent.Protocols.Where(x => x.Frequencies.Count > 0).OrderBy(s => s.Sequence))
                {
                    if (protocol.Sequence != protocolCounter)
                    {
                        LoggingMediator.Log($"\r\nUpdating Sequence Number: Protocol '{protocol.ProtocolName}' was out of order (expected: {protocolCounter} | actual: {protocol.Sequence}).");
                    }

                    var newProtocol = new ProtocolModel
                    {
                        Number = protocolCounter,
                        Line1 = protocol.ProtocolName,
                        Line2 = protocol.Instr2
                    };
                    
                    var freqCounter = 1;
                    foreach (var freqPair in protocol.Frequencies.OrderBy(s => s.Sequence))
                    {
                        if (freqPair.Sequence != freqCounter)
                        {
                            LoggingMediator.Log($"\r\nUpdating Sequence Number (Protocol '{protocol.ProtocolName}'): Frequency Pair at sequence {freqCounter} was out of order (expected: {freqCounter} | actual: {freqPair.Sequence}).");
                        }

                        newProtocol.FrequencyPairs.Add(new FrequencyPairModel
                        {
                            Sequence = freqCounter,
                            Waveshape = freqPair.Waveshape.ToString(),
                            Freq1 = freqPair.Frequency1,
                            Freq2 = freqPair.Frequency2,
                            Current = freqPair.Current,
                            Duration = freqPair.Duration,
                            Polarity = freqPair.Polarity.ToString()
                        });
                        freqCounter++;
                    }
                    protocols.Add(newProtocol);
                    protocolCounter++;
                }

                return protocols;
            }
            catch (Exception e)
            {
                LoggingMediator.Log(e);
                return protocols;
            }
            finally // save in case of error
            {
                // Runs on every exit, so the cache always holds the list that was just returned.
                _prescriptionCache = protocols; // save so we don't have to re-parse
            }
        }
        /// <summary>
        /// Saves the expiration date to server
        /// </summary>
        private void SaveExpirationDate()
        {
            // Skipped until loading is complete.
            if (!DataHasLoaded) return;
            AsyncWorker.Execute(
            () =>
            {
                SaveExpirationResponse response = null;
                var request = new SaveExpirationRequest { ID = _parent.ID, ExpirationDate = ExpirationDate };

                ServiceClient.Call<ICalriRenService>(s =>
                {
                    response = s.SaveExpiration(request);
                });

                return response;
            },
            response =>
            {
                // A null response means the service call did not produce one, which is reported
                // apart from a failure the service itself returned.
                if (response == null)
                {
                    Controller.Message("Unable to communicate with the service.");
                    return;
                }
                if (!response.Success)
                {
                    Controller.Message(response.FailureInformation);
                }
            },
            this);
        }
        
        /// <summary>
        /// Determines if a device search is in progress
        /// </summary>
        public bool PerformingSearch
        {
            get => _performingSearch;
            set { _performingSearch = value; NotifyChanged("PerformingSearch"); }
        }
        /// <summary>
        /// Automatically find the device
        /// </summary>
        public bool AutoFind
        {
            get => _autoFind;
            set
            {
                // Turning the flag off only records it. Turning it on clears ManualFind and stores
                // port 0, the auto-find value. ManualFind's setter returns early on false, so the
                // two setters do not call each other in a loop.
                _autoFind = value;
                NotifyChanged("AutoFind");
                if (!value) return;

                ManualFind = false;
                SaveComPortPreference(0);
            }
        }
        /// <summary>
        /// Manually find the device
        /// </summary>
        public bool ManualFind
        {
            get => _manualFind;
            set
            {
                // Turning this on clears AutoFind and stores the selected port, or port 1 when
                // none is selected. AutoFind's early return on false stops it from saving port 0
                // here.
                _manualFind = value;
                NotifyChanged("ManualFind");
                if (!value) return;

                AutoFind = false;
                SaveComPortPreference(SelectedPort?.Value ?? 1);
            }
        }
        /// <summary>
        /// The selectable com ports
        /// </summary>
        public List<SelectListItemInt> ComPorts
        {
            get => _comPorts;
            set { _comPorts = value; NotifyChanged("ComPorts"); }
        }
        /// <summary>
        /// The selected item in the ComPorts
        /// </summary>
        public SelectListItemInt SelectedPort
        {
            get => _selectedPort;
            set
            {
                _selectedPort = value;
                NotifyChanged("SelectedPort");
                // Each non-null selection tries to save, subject to the load and unchanged-port
                // checks in SaveComPortPreference.
                if (_selectedPort != null)
                {
                    SaveComPortPreference(SelectedPort.Value);
                }
            }
        }
        /// <summary>
        /// Save the com port value to the database
        /// </summary>
        /// <param name="port"></param>
        public void SaveComPortPreference(int port)
        {
            // Skipped during loading and when the port equals the last stored value. For example,
            // after loading port 3, choosing 3 again sends nothing.
            if (!DataHasLoaded || _originalPort == port) return;
            // The form is disabled only for the duration of the call and is re-enabled before the
            // result is checked.
            IsFormEnabled = false;

            SaveComPortPreferenceResponse response = null;
            var request = new SaveComPortPreferenceRequest { Port = port };

            ServiceClient.Call<ICalriRenService>(s =>
            {
                response = s.SaveComPortPreference(request);
            });

            IsFormEnabled = true;
            if (response == null || !response.Success)
            {
                LoggingMediator.Log(response?.FailureInformation);
                Controller.Message("Unable to update Com Port.");
                return;
            }
            // Updated only on success, so after a failed save the same port will be tried again on
            // the next change.
            _originalPort = port;
        }
        #endregion

    }
}
