/*
 * Runs the patient start screen. The constructor reads the package version from an app manifest
 * and creates the commands for the in-window controller dialog. LoadActions then builds the
 * toolbar actions, checks write access through the service and initialises the client database,
 * which also loads any stored prescription. Async code shows the controller dialog and awaits a
 * TaskCompletionSource that the dialog commands complete, so it pauses until the user clicks.
 * Import, device programming and report viewing call services through AsyncWorker. They share the
 * Busy, ButtonsEnabled, HavePrescription and DBInitialised flags, which decide which actions are
 * enabled, and every service request uses the fixed clientID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using CODE.Framework.Core.Utilities;
using CODE.Framework.Services.Client;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Patient.Properties;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CalriRen.Serial;
using Microsoft.Win32;

namespace CalriRen.Patient.Models.Home
{
  /// <summary>
  /// The constructor stores the newest instance in the static Current, so other code can reach the
  /// model without holding a reference to it.
  /// </summary>
  public class StartViewModel : ViewModel
  {
    /// <summary>
    /// Pending result of the visible controller dialog. Each ControllerDialog call replaces it, so
    /// the dialog commands only complete the most recent call's task.
    /// </summary>
    TaskCompletionSource<bool> _dialogTaskCompletionSource;
    /// <summary>
    /// Single client ID used by every clear, import, lookup and protocol request in this model.
    /// </summary>
    public const int clientID = 1;
    /// <summary>
    /// Id given to the Import action so that InitialiseDB can find it in Actions by key and
    /// re-evaluate only its CanExecute.
    /// </summary>
    private string _importActionId = "Import";
    /// <summary>
    /// The constructor overwrites this, so it is never shown as it stands. It becomes the manifest
    /// version, or an empty string when the manifest could not be read.
    /// </summary>
    private string _version = "DEVELOPMENT";
    public string Version
    {
      get => _version;
      set
      {
        _version = value;
        NotifyChanged(nameof(Version));
      }
    }

    private string _appName = "CalriRen 3.0";
    public string AppName
    {
      get => _appName;
      set
      {
        _appName = value;
        NotifyChanged(nameof(AppName));
      }
    }

    public IViewAction ControllerDialogLinkCommand { get; set; }
    public IViewAction ControllerDialogOKCommand { get; set; }
    public IViewAction ControllerDialogQuitCommand { get; set; }
    public IViewAction ControllerDialogCheckAgainCommand { get; set; }

    private Visibility _controllerDialogVisibility = Visibility.Collapsed;
    public Visibility ControllerDialogVisibility
    {
      get => _controllerDialogVisibility;
      set
      {
        _controllerDialogVisibility = value;
        NotifyChanged(nameof(ControllerDialogVisibility));
      }
    }

    private Visibility _controllerDialogLinkVisibility = Visibility.Collapsed;
    public Visibility ControllerDialogLinkVisibility
    {
      get => _controllerDialogLinkVisibility;
      set
      {
        _controllerDialogLinkVisibility = value;
        NotifyChanged(nameof(ControllerDialogLinkVisibility));
      }
    }

    private Visibility _controllerDialogOKButtonVisibility = Visibility.Collapsed;
    public Visibility ControllerDialogOKButtonVisibility
    {
      get => _controllerDialogOKButtonVisibility;
      set
      {
        _controllerDialogOKButtonVisibility = value;
        NotifyChanged(nameof(ControllerDialogOKButtonVisibility));
      }
    }

    private Visibility _controllerDialogQuitButtonVisibilty = Visibility.Collapsed;
    public Visibility ControllerDialogQuitButtonVisibility
    {
      get => _controllerDialogQuitButtonVisibilty;
      set
      {
        _controllerDialogQuitButtonVisibilty = value;
        NotifyChanged(nameof(ControllerDialogQuitButtonVisibility));
      }
    }

    private Visibility _controllerDialogCheckAgainButtonVisibility = Visibility.Collapsed;
    public Visibility ControllerDialogCheckAgainButtonVisibility
    {
      get => _controllerDialogCheckAgainButtonVisibility;
      set
      {
        _controllerDialogCheckAgainButtonVisibility = value;
        NotifyChanged(nameof(ControllerDialogCheckAgainButtonVisibility));
      }
    }

    private string _controllerDialogTitle = string.Empty;
    public string ControllerDialogTitle
    {
      get => _controllerDialogTitle;
      set
      {
        _controllerDialogTitle = value;
        NotifyChanged(nameof(ControllerDialogTitle));
      }
    }

    private string _controllerDialogMessage = string.Empty;
    public string ControllerDialogMessage
    {
      get => _controllerDialogMessage;
      set
      {
        _controllerDialogMessage = value;
        NotifyChanged(nameof(ControllerDialogMessage));
      }
    }

    private string _controllerDialogLinkAddress = string.Empty;
    public string ControllerDialogLinkAddress
    {
      get => _controllerDialogLinkAddress;
      set
      {
        _controllerDialogLinkAddress = value;
        NotifyChanged(nameof(ControllerDialogLinkAddress));

        // The link's visibility follows the address alone. Any non-blank address shows the link,
        // and null, empty or whitespace hides it, so callers control the link only through this
        // property.
        if (!string.IsNullOrWhiteSpace(value)) ControllerDialogLinkVisibility = Visibility.Visible;
        else ControllerDialogLinkVisibility = Visibility.Collapsed;
      }
    }

    private string _controllerDialogLinkTitle = string.Empty;
    public string ControllerDialogLinkTitle
    {
      get => _controllerDialogLinkTitle;
      set
      {
        _controllerDialogLinkTitle = value;
        NotifyChanged(nameof(ControllerDialogLinkTitle));
      }
    }

    /// <summary>
    /// Fills the dialog's text and buttons, shows it and returns a task that finishes when a dialog
    /// command calls TrySetResult. OK, Check Again and Link give true, and Quit gives false. All
    /// buttons default to collapsed, so a caller must make at least one button visible or pass a
    /// link address, or nothing can finish the task. For example, the first write-access message
    /// passes OK as visible and leaves Check Again and Quit collapsed.
    /// </summary>
    internal async Task<bool> ControllerDialog(string title,
                                               string message,
                                               string linkTitle = "",
                                               string linkAddress = "",
                                               Visibility okButtonVisibility = Visibility.Collapsed,
                                               Visibility checkAgainButtonVisibility = Visibility.Collapsed,
                                               Visibility quitButtonVisibility = Visibility.Collapsed)
    {
      // Created before anything is shown, so a click cannot arrive before there is a source for
      // this call to complete.
      _dialogTaskCompletionSource = new TaskCompletionSource<bool>();

      ControllerDialogTitle = title;
      ControllerDialogMessage = message;
      ControllerDialogLinkTitle = linkTitle;
      ControllerDialogLinkAddress = linkAddress;

      ControllerDialogOKButtonVisibility = okButtonVisibility;
      ControllerDialogCheckAgainButtonVisibility = checkAgainButtonVisibility;
      ControllerDialogQuitButtonVisibility = quitButtonVisibility;

      // Shown last, after the title, message, link and buttons are all set, so the dialog never
      // appears with the previous call's content.
      ControllerDialogVisibility = Visibility.Visible;

      return await _dialogTaskCompletionSource.Task;
    }

    /// <summary>
    /// Empties the texts, and clearing the address also collapses the link. It does not hide the
    /// dialog or reset the button visibilities. Callers collapse the dialog first, and the next
    /// ControllerDialog call sets all three buttons again.
    /// </summary>
    internal void ClearControllerDialog()
    {
      ControllerDialogTitle = string.Empty;
      ControllerDialogMessage = string.Empty;
      ControllerDialogLinkTitle = string.Empty;
      ControllerDialogLinkAddress = string.Empty;

      NotifyChanged(nameof(ControllerDialogVisibility));
    }

    public static StartViewModel Current { get; set; }

    public StartViewModel()
    {
      Current = this;
      
      var msixPackageVersion = GetMsixPackageVersion().ToString();

      Version =  msixPackageVersion.Equals("0.0.0.0") ? string.Empty : msixPackageVersion;

      // The dialog commands must exist before any dialog can be shown. The toolbar actions are
      // built later, in LoadActions.
      LoadCtorActions();
    }

    #region Public Methods
    //--------------------------------------------------------------------------------------------------------------
    public void LoadActions()
    {
      // Each LoadActions call creates a new Communications object, and DoSendProtocols uses this
      // field. Program Device therefore depends on LoadActions having run.
      _comm = new Communications();
      // Status messages raised while sending are shown; subscribed once per _comm, as it serves every send.
      _comm.StatusUpdated += (s, status) => { SendProtocolsStatus = status; };
      // Cleared first so that a repeated LoadActions call does not add duplicate toolbar entries.
      // CheckAppHasWriteAccess is async void and returns here at its first awaited dialog, so
      // InitialiseDB can start while that dialog is still open.
      Actions.Clear();
      // Import needs ButtonsEnabled and DBInitialised. Client Profile also needs HavePrescription.
      // Program Device and View Prescription need ButtonsEnabled and HavePrescription but not
      // DBInitialised. These predicates are checked again whenever InvalidateAllActions runs,
      // which the ButtonsEnabled and HavePrescription setters both call.
      Actions.Add(new ViewAction("Import Prescription", false, (a, o) => DoImportPrescription(), (a, o) => ButtonsEnabled && DBInitialised, id: _importActionId)
      {
        Significance = ViewActionSignificance.Normal,
        StandardIcon = StandardIcons.Open
      });
      Actions.Add(new ViewAction("Client Profile", false, (a, o) => DoOpenProfile(), (a, o) => ButtonsEnabled && HavePrescription && DBInitialised)
      {
        Significance = ViewActionSignificance.Normal,
        StandardIcon = StandardIcons.Profile
      });
      Actions.Add(new ViewAction("Program Device", false, (a, o) => DoSendProtocols(), (a, o) => ButtonsEnabled && HavePrescription)
      {
        Significance = ViewActionSignificance.AboveNormal,
        StandardIcon = StandardIcons.Arrow
      });
      Actions.Add(new ViewAction("View Prescription", false, (a, o) => DoPrintReport(), (a, o) => ButtonsEnabled && HavePrescription)
      {
        Significance = ViewActionSignificance.Normal,
        StandardIcon = StandardIcons.Report
      });
      // Exit has no CanExecute predicate, so it stays available while other actions are disabled.
      // ExitApp itself refuses to close while Busy.
      Actions.Add(new ViewAction("Exit", false, (a, o) => ExitApp())
      {
        Significance = ViewActionSignificance.Normal,
        StandardIcon = StandardIcons.Stop
      });

      //Check For Write Access
      CheckAppHasWriteAccess();

      // Initial Database
      InitialiseDB();
    }
    //--------------------------------------------------------------------------------------------------------------
    #endregion Public Methods

    #region Private Methods
    //--------------------------------------------------------------------------------------------------------------
    private void LoadCtorActions()
    {
      // Hides and clears the dialog, then completes the pending task with true. The null check
      // covers a click before any dialog was created, and TrySetResult ignores clicks after the
      // first one.
      ControllerDialogOKCommand = new ViewAction("Controller Dialog - OK", false, (a, o) =>
      {
        ControllerDialogVisibility = Visibility.Collapsed;
        ClearControllerDialog();
        _dialogTaskCompletionSource?.TrySetResult(true);
      }, id: "ControllerDialogOK");

      // Requests application shutdown and then completes the pending task with false, so an
      // awaiting caller can resume. CheckAppHasWriteAccess, the caller that shows this button,
      // ignores the result.
      ControllerDialogQuitCommand = new ViewAction("Controller Dialog - Quit", false, (a, o) =>
      {
        Application.Current.Shutdown();
        _dialogTaskCompletionSource?.TrySetResult(false);
      }, id: "ControllerDialogQuit");

      // Behaves like OK but exists as its own command, so the view can show it under its own
      // label. In CheckAppHasWriteAccess the loop then asks the service again.
      ControllerDialogCheckAgainCommand = new ViewAction("Controller Dialog - Check Again", false, (a, o) =>
      {
        ControllerDialogVisibility = Visibility.Collapsed; 
        ClearControllerDialog();
        _dialogTaskCompletionSource?.TrySetResult(true);
      }, id: "ControllerDialogCheckAgain");

      // Does nothing when the address is blank. Otherwise it opens the address through the shell,
      // which chooses the program registered for that URI scheme. It then hides the dialog and
      // completes with true without calling ClearControllerDialog, so the old text stays until the
      // next dialog replaces it.
      ControllerDialogLinkCommand = new ViewAction("Controller Dialog - Link", false, (a, o) =>
      {
        if (string.IsNullOrWhiteSpace(ControllerDialogLinkAddress)) { return; }

        Process.Start(new ProcessStartInfo(ControllerDialogLinkAddress) { UseShellExecute = true });
        ControllerDialogVisibility = Visibility.Collapsed;
        _dialogTaskCompletionSource?.TrySetResult(true);
      }, id: "ControllerDialogLink");
    }

    /// <summary>
    /// Repeats a write-access query to the service until it can return. A null response shows an
    /// OK-only notice and then shuts the application down. A response with Success and
    /// HasWriteAccess returns at once, and the loading overlay shown here stays visible until
    /// InitialiseDB hides it. Any other response shows an explanation with a system-settings link,
    /// then a Check Again or Quit prompt, and after either choice the loop checks again.
    /// </summary>
    private async void CheckAppHasWriteAccess()
    {
      // Check the app has write access
      LoadingText = "Checking Application has access to CalriRen 3.0 file locations.";
      LoadingVisibility = Visibility.Visible;
      bool isRunning = true;
      while (isRunning)
      {
        WriteAccessResponse response = null;
        var request = new WriteAccessRequest();
        // The lambda runs against the service proxy, and response keeps its initial null if the
        // call ends without assigning it. That null is handled as the 'trouble accessing' case
        // below.
        ServiceClient.Call<ICalriRenService>(s => { response = s.GetWriteAccess(request); });

        var messageBoxTitle = "CalriRen 3.0 - Write Access Required";

        if (response == null)
        {
          await ControllerDialog(messageBoxTitle, "Trouble accessing directories. Please restart CalriRen 3.0.\r\n\r\n CalriRen 3.0 will now close.", "", "", Visibility.Visible);
          isRunning = false;
          Application.Current.Shutdown();
          return;
        }
        else if (response.Success && response.HasWriteAccess)
        {
          return;
        }

        //Inform User and desire to continue
        try
        {
          // Any exception from this first dialog is swallowed, so the Check Again or Quit prompt
          // below is still shown.
          await ControllerDialog(messageBoxTitle, $"Insufficient permissions to create or modify the database.\r\n\r\nPlease ensure the application has write access to the User Documents folder.\r\n\r\nIf you have enabled 'Ransomware protection' within the 'Virus & threat protection' settings, please add 'CalriRen.Patient.exe' as an 'Allowed app'.\r\n\r\nYou can likely find CalriRen Patient within 'Protection history' as the last application blocked.", $"System Settings -> Ransomware protection", @"windowsdefender://", Visibility.Visible);
        }
        catch { }

        string userMessage = "How would you like to proceed?\r\n\r\nIf you've added 'CalriRen.Patient.exe' to the allowed list within 'Ransomware protection' then click 'Check Again'.\r\n\r\nIf you'd like to stop the app, then click 'Quit'.";

        // OK is collapsed here and Check Again and Quit are visible, so the user must choose one
        // of those two before the loop continues.
        await ControllerDialog(messageBoxTitle, userMessage, "", "", Visibility.Collapsed, Visibility.Visible, Visibility.Visible);
      }
    }

    private Version GetMsixPackageVersion()
    {
      string msixPackageRoot = Directory.GetCurrentDirectory();
      System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

      XDocument doc = null;

      // Try Getting MSIX Manifest
      try
      {
        DirectoryInfo directory = new DirectoryInfo(msixPackageRoot);

        // The name is compared ignoring case, so both 'System32' and 'system32' choose the
        // assembly-relative search.
        if (directory.Name.Equals("system32", System.StringComparison.OrdinalIgnoreCase))
        {
          var assemblyParent = Directory.GetParent(assembly.Location);
          LoggingMediator.Log($"\r\nCalriRen 3.0 Patient:\r\nParent: {assemblyParent.FullName}", LogEventType.Information);

          if (assemblyParent != null && assemblyParent.Exists)
          {
            // The manifest is looked for two levels above the assembly file. For example, an
            // assembly at X\App\app.exe gives assemblyParent X\App, manifestParent X, and the file
            // X\AppxManifest.xml.
            var manifestParent = Directory.GetParent(assemblyParent.FullName);

            if (manifestParent != null && manifestParent.Exists)
            {
              var xmlFile = Path.Combine(manifestParent.FullName, "AppxManifest.xml");

              if (File.Exists(xmlFile)) { doc = XDocument.Load(xmlFile); }
            }
          }
        }
        else
        {
          LoggingMediator.Log($"\r\nCalriRen 3.0 Patient:\r\nDevelopment Version", LogEventType.Information);
          // Walks four levels up from the current directory and looks for a
          // CalriRen.Patient.Install folder there. A missing parent throws and is caught below.
          var msixRoot = Directory.GetParent(msixPackageRoot);
          // Development Version
          var buildFolder = msixRoot.Parent.Parent.Parent.GetDirectories().FirstOrDefault(x => x.Name.Equals("CalriRen.Patient.Install"));
          // FirstOrDefault gives null when no folder matches. The name comparison is
          // case-sensitive, so a folder whose name differs only in case is not found.
          if (buildFolder != null)
          {
            // The manifest is taken from that folder's bin\AnyCPU\Debug output.
            var xmlFile = Path.Combine(buildFolder.FullName, "bin", "AnyCPU", "Debug", "AppxManifest.xml");

            if (File.Exists(xmlFile)) { doc = XDocument.Load(xmlFile); }
          }
        }

        if (doc != null)
        {
          // Matching on LocalName ignores the manifest's XML namespace. First throws when there is
          // no Identity element or no Version attribute, and the Version constructor throws on a
          // malformed string. Both cases are caught below.
          var identity = doc.Descendants().First(e => e.Name.LocalName == "Identity");
          return new Version(identity.Attributes().First(a => a.Name.LocalName == "Version").Value);
        }
        else
        {
          LoggingMediator.Log($"\r\nCalriRen 3.0 Patient:\r\nUnable to fetch version.\r\n\r\nAssembly: {assembly.Location}\r\nMain Directory: {directory.Name}", LogEventType.Information);
        }
      }
      catch (Exception ex)
      {
        LoggingMediator.Log(ex, LogEventType.Exception);
        LoggingMediator.Log($"\r\nCalriRen 3.0 Patient:\r\nMissing Version Number:\r\n\r\nCurrent: {msixPackageRoot}\r\nAssembly: {(assembly != null ? assembly.Location : "null")}", LogEventType.Information);
      }

      // Reached when no manifest was found or when parsing failed. The constructor turns this
      // value into an empty Version.
      return new Version(0,0,0,0);
    }

    /// <summary>
    /// A null, empty or whitespace message hides the overlay and clears its text, and any other
    /// message shows the overlay with that text. SendProtocolsStatus goes through here, so a blank
    /// status also hides the overlay.
    /// </summary>
    public void Loading(string message = "Loading...")
    {
      if (string.IsNullOrWhiteSpace(message))
      {
        LoadingText = string.Empty;
        LoadingVisibility = Visibility.Collapsed;
      }
      else
      {
        LoadingText = message;
        LoadingVisibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Hides the overlay and restores ButtonsEnabled and Busy. The ButtonsEnabled setter then
    /// re-evaluates every action, so each path in DoSendProtocols that stops early or finishes
    /// calls this to re-enable the toolbar.
    /// </summary>
    public void EndLoading()
    {
      LoadingVisibility = Visibility.Collapsed;
      LoadingText = string.Empty;
      ButtonsEnabled = true;
      Busy = false;
    }

    /// <summary>
    /// While Busy it only shows a warning and returns. Otherwise it asks Yes or No, and the
    /// callback shuts down only when the result is Yes.
    /// </summary>
    private void ExitApp()
    {
      if (Busy)
      {
        Controller.Message("Currently communicating with device. Closing may cause data corruption. Please wait until the process has completed.", "Warning", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
        return;
      }

      Controller.Message("Exit CalriRen completely?", "Attention", MessageBoxButtons.YesNo, MessageBoxImages.Information, MessageBoxResults.Yes,
      result =>
      {
        if (result.ModelMessageBox.Result == MessageBoxResults.Yes) { System.Windows.Application.Current.Shutdown(); }
      });
    }

    /// <summary>
    /// Lets the user pick one prescription file. On a worker it first clears the client's stored
    /// protocols and then imports the file. The UI callback reports the outcome, reloads the
    /// prescription, logs it and sets HavePrescription. If the clear fails, the worker returns null
    /// and the callback shows the generic import error.
    /// </summary>
    private void DoImportPrescription()
    {
      OpenFileDialog dialog = new OpenFileDialog
      {
        DefaultExt = "ccprot",
        Filter = "CalriRen Prescription (*.ccpres) | *.ccpres",
        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
        Multiselect = false,
        Title = "Select Prescription to be imported",
      };

      // ShowDialog returns a nullable bool, and both null and false are treated as a cancelled
      // selection.
      if (dialog.ShowDialog() ?? false)
      {
        Busy = true;
        ButtonsEnabled = false;
        AsyncWorker.Execute(() =>
        {
          // Clear all protocols because the 'Import' does not regard pre-existing protocols...
          ClearClientProtocolsResponse clearResponse = null;
          var clearRequest = new ClearClientProtocolsRequest()
          {
            ClientID = clientID
          };
          ServiceClient.Call<ICalriRenService>(s => { clearResponse = s.ClearClientProtocols(clearRequest); });

          // Make sure file was cleared before importing new protocols...
          if (clearResponse == null || !clearResponse.Success) { Busy = false; ButtonsEnabled = true; return null; }

          ClientProtocolImportResponse response = null;
          var request = new ClientProtocolImportRequest()
          {
            ClientID = clientID,
            FilePath = dialog.FileName,
            IsPatient = true
          };

          ServiceClient.Call<IProtocolImportExportService>(s => { response = s.ImportClientPrescription(request); });

          return response;
        }, response =>
        {
          // Null arrives both when the clear step failed and when the import call never assigned a
          // response.
          if (response == null)
          {
            Controller.Message("Unable to import Prescription.", "Import Error", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
            Busy = false;
            ButtonsEnabled = true;

            return;
          }

          if (!response.Success)
          {
            Controller.Message(response.FailureInformation, "Import Error", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
            Busy = false;
            ButtonsEnabled = true;

            return;
          }

          /*--- Tick Refresh of Expiration here because we don't have a prescription yet ---*/
          GetPrescription(true);

          // A blank ImportInformation gives a plain success message. Otherwise the message lists
          // the imported protocols and adds an 's' when there is more than one, so three protocols
          // give 'Prescriptions:' followed by three dash-pointed lines.
          if (string.IsNullOrWhiteSpace(response.ImportInformation))
            Controller.Message("Successfully imported Prescription.", "Import Prescription", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
          else
            Controller.Message($"Successfully imported Prescription{(response.Protocols.Count > 1 ? "s" : string.Empty)}:{Environment.NewLine +response.Protocols.ToDotPointList("-", 1)}", "Import Prescription", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);

          // The import is logged here, which is why GetPrescription(true) skips its own 'Found'
          // log.
          LogPrescription(response.Protocols, "Imported Prescription");

          // Tick Variables
          HavePrescription = true;
          Busy = false;
          ButtonsEnabled = true;
          InvalidateAllActions();
        }, this);
      }
    }

    /// <summary>
    /// Filled from the client's ScriptExpires by the Client setter and by GetPrescription.
    /// DoSendProtocols requires it to be set and later than today.
    /// </summary>
    private DateTime? _expirationDate;
    public DateTime? ExpirationDate
    {
      get => _expirationDate;
      set
      {
        _expirationDate = value;
        NotifyChanged(nameof(ExpirationDate));
      }
    }

    private bool _buttonsEnabled = true;

    /// <summary>
    /// The setter calls InvalidateAllActions, so toolbar availability changes as soon as work
    /// starts or ends.
    /// </summary>
    public bool ButtonsEnabled
    {
      get => _buttonsEnabled;
      set
      {
        _buttonsEnabled = value;
        NotifyChanged(nameof(ButtonsEnabled));
        InvalidateAllActions();
      }
    }

    private string _sendProtocolsStatus;
    /// <summary>
    /// Dispatcher.Invoke runs Loading on the UI thread and waits for it, so this setter can be
    /// assigned from the Communications status event. A blank status hides the overlay.
    /// </summary>
    public string SendProtocolsStatus
    {
      get => _sendProtocolsStatus;
      set
      {
        _sendProtocolsStatus = value;
        NotifyChanged(nameof(SendProtocolsStatus));
        Application.Current.Dispatcher.Invoke(new Action(() => { Loading(SendProtocolsStatus); }));
      }
    }

    /// <summary>
    /// Created in LoadActions and null until LoadActions runs.
    /// </summary>
    private Communications _comm;
    /// <summary>
    /// Checks the expiration date, then reads the saved COM port. Port 0 starts an automatic device
    /// search, and any other value opens that port. A worker then fetches the client's protocols,
    /// and a second worker sends them in Sequence order together with the expiration date. Every
    /// path that ends, whether in failure or success, calls EndLoading.
    /// </summary>
    private void DoSendProtocols()
    {
      // The comparison is against DateTime.Today, which is midnight. An expiration at today's
      // midnight is rejected and tomorrow's midnight is accepted.
      if (ExpirationDate == null || ExpirationDate <= DateTime.Today)
      {
        Controller.Message("Expiration is required, and must be in the future!", "Message", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
        return;
      }

      try
      {
        ButtonsEnabled = false;
        Busy = true;
        // Assigning the status also shows the loading overlay with this text, through Loading.
        SendProtocolsStatus = "Please wait...";

        // Get Correct Com Port or Set user inputted com port
        GetProfileResponse profileResponse = null;
        ServiceClient.Call<ICalriRenService>(sx => { profileResponse = sx.GetProfile(new GetProfileRequest()); });

        // error checking
        if (profileResponse == null)
        {
          Controller.Message("Unable to load Com Port data.", "Message", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
          EndLoading();
          return;
        }

        var comPort = profileResponse.Profile.ComPort;

        // A stored port of 0 means no port was chosen, so FindDevice searches and IsPortValid
        // reports whether a device was found.
        if (comPort == 0)
        {
          _comm.FindDevice();

          if (!_comm.IsPortValid)
          {
            Controller.Message("Device not found. Please make sure it is plugged in and powered on.", "Message", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
            EndLoading();
            return;
          }
        }
        else
        {
          // ManualDevice reports failure through its return value and supplies the text that is
          // shown. IsPortValid is also required to be true before sending continues.
          if (!_comm.ManualDevice(comPort, out var message) || !_comm.IsPortValid)
          {
            Controller.Message(message, "Message", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
            EndLoading();
            return;
          }
        }

        AsyncWorker.Execute(() =>
        {
          GetClientProtocolsByIDResponse response = null;
          var request = new GetClientProtocolsByIDRequest() { ID = clientID };
          ServiceClient.Call<ICalriRenService>(s => { response = s.GetClientProtocolsByID(request); });

          return response;
        }, response =>
        {
          if (response == null || !response.Success)
          {
            Controller.Message("Unable to retrieve protocols.", "Message", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
            EndLoading();
            return;
          }

          // An empty list is reported separately from a failed lookup, so the user can tell that
          // no protocols are stored.
          if (response.Protocols.Count == 0)
          {
            Controller.Message("Protocol list is empty.", "Message", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
            EndLoading();
            return;
          }

          // Send Protocols
          Loading("Sending Protocols to Device...");
          // Sorted ascending by Sequence, so stored sequences 3, 1, 2 are sent as 1, 2, 3.
          List<ClientProtocolInformation> protocols = response.Protocols.OrderBy(x => x.Sequence).ToList();
          AsyncWorker.Execute(() =>
          {
            // ExpirationDate was checked for null at the start of the method, and the cast relies
            // on that check.
            return _comm.SendProtocols(ProtocolModelMapper.MapProtocols(protocols), (DateTime)ExpirationDate);
          }, sendResponse =>
          {
            if (sendResponse == null || !sendResponse.Success)
            {
              // A null send result gets a fixed message, and an unsuccessful one shows the text
              // supplied by Communications.
              Controller.Message(sendResponse == null ? "Failed to send protocols." : sendResponse.FailureInformation, "Message", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
            }
            else
            {
              Controller.Message("All protocols sent!", "Programming Complete", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
            }

            // Runs after both success and failure to restore the buttons and hide the overlay.
            EndLoading();

          }, this);
        }, this);
      }
      catch (Exception ex)
      {
        // Resets the loading state before the error message is shown, then logs the exception.
        EndLoading();
        Controller.Message("Failed to send protocols!", "Program Error", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
        LoggingMediator.Log(ex, LogEventType.Exception);
      }
    }

    private void DoOpenProfile()
    {
      // Passes the current Client, which is null before any prescription is loaded, to the
      // User/Profile controller action as a property named Client.
      Controller.Action("User", "Profile", new { Client = Client });
    }

    private bool _dbInitialised;

    /// <summary>
    /// A plain flag with no change notification. InitialiseDB re-evaluates the Import action itself
    /// after setting it.
    /// </summary>
    public bool DBInitialised
    {
      get => _dbInitialised;
      set => _dbInitialised = value;
    }

    private bool _busy;
    private ClientInformation _client;
    private Visibility _loadingVisibility;
    private List<ClientProtocolInformation> _protocols;

    /// <summary>
    /// Only this class can set Busy, and it raises no change notification. ExitApp reads it to
    /// refuse closing during an import or a device send.
    /// </summary>
    public bool Busy
    {
      get { return _busy; }
      private set { _busy = value; }
    }

    /// <summary>
    /// A non-null client copies its ScriptExpires into ExpirationDate, and null leaves
    /// ExpirationDate unchanged.
    /// </summary>
    public ClientInformation Client
    {
      get => _client;
      set
      {
        _client = value;
        NotifyChanged(nameof(Client));

        if (value != null) ExpirationDate = value.ScriptExpires;
      }
    }

    private string _loadingText = "Initialising database, Please wait...";
    public string LoadingText
    {
      get => _loadingText;
      set
      {
        _loadingText = value;
        NotifyChanged(nameof(LoadingText));
      }
    }


    public Visibility LoadingVisibility
    {
      get { return _loadingVisibility; }
      set
      {
        _loadingVisibility = value;
        NotifyChanged(nameof(LoadingVisibility));
      }
    }

    private bool _havePrescription = false;
    public bool HavePrescription
    {
      get => _havePrescription;
      set
      {
        _havePrescription = value;
        // An empty property name tells WPF that every property changed, so all bindings on this
        // model refresh, not only HavePrescription.
        NotifyChanged("");
        InvalidateAllActions();
      }
    }


    /// <summary>
    /// Runs the database initialisation synchronously through the service. On success it hides the
    /// overlay, sets DBInitialised, enables Import and loads any stored prescription. A null
    /// response shows a service-error message and then falls through to the same log, message and
    /// shutdown as an unsuccessful response.
    /// </summary>
    private void InitialiseDB()
    {
      LoadingVisibility = Visibility.Visible;
      LoadingText = "Initialising database, Please wait...";

      InitialiseClientDataBaseResponse response = null;
      var request = new InitialiseClientDataBaseRequest();

      ServiceClient.Call<ICalriRenService>(s => { response = s.InitialiseClientDataBase(request); });

      if (response == null)
      {
        Controller.Message("Failed to communicate with services!", "Service Error", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
      }
      else if (response.Success)
      {
        // Set only on success. Both failure paths leave the overlay showing until the application
        // shuts down.
        LoadingVisibility = Visibility.Hidden;
        LoadingText = string.Empty;
        DBInitialised = true;
        Actions[_importActionId].InvalidateCanExecute();

        GetPrescription(false);

        return;
      }

      LoggingMediator.Log($"\r\nCalriRen 3.0 Patient:\r\nFailed to initialize database.\nError Message: {response?.FailureInformation}", LogEventType.Critical);
      Controller.Message("Failed to initialize database. App will now close. Please contact Contoso Medical Supply.", "Service Error", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
      Application.Current.Shutdown();
    }

    /// <summary>
    /// Looks up client clientID and then that client's protocols. Only a non-empty protocol list
    /// counts as a prescription, and it fills Protocols, Client and ExpirationDate and sets
    /// HavePrescription. Any other result or exception leaves HavePrescription false. The import
    /// flag only suppresses the 'Found' log, because the import path logs on its own.
    /// </summary>
    private void GetPrescription(bool import)
    {
      try
      {
        GetClientResponse resp = null;
        var req = new GetClientRequest() { ID = clientID };
        ServiceClient.Call<ICalriRenService>(s => { resp = s.GetClient(req); });

        if (resp != null && resp.Client != null)
        {
          GetClientProtocolsByIDResponse response = null;
          var request = new GetClientProtocolsByIDRequest() { ID = resp.Client.ID };
          ServiceClient.Call<ICalriRenService>(s => { response = s.GetClientProtocolsByID(request); });

          if (response != null && response.Success && response.Protocols.Count > 0)
          {
            if (!import) { LogPrescription(response.Protocols, "Found Prescription"); }   // Only log is Found

            Protocols = response.Protocols;
            Client = new ClientInformation();
            Mapper.Map(resp.Client, Client);
            // Set again here because the Client setter ran on the empty object before Mapper.Map
            // filled it.
            ExpirationDate = Client.ScriptExpires;
            HavePrescription = true;

            return;
          }
        }

        LoggingMediator.Log("\r\nCalriRen 3.0 Patient:\r\nNo Prescription found.", LogEventType.Success);
        HavePrescription = false;
      }
      catch (Exception ex)
      {
        LoggingMediator.Log("\r\nCalriRen 3.0 Patient:\r\nFailed to load Client Prescription", ex, LogEventType.Critical);
        HavePrescription = false;
      }

      return;
    }

    /// <summary>
    /// Writes one line per protocol, with the sequence right-aligned in two characters, so sequence
    /// 3 named A gives ' 3 | A'. The list sits between 45-dash separators under a timestamp and the
    /// given message.
    /// </summary>
    private void LogPrescription(List<ClientProtocolInformation> protocols, string message)
    {
      List<string> dotList = new List<string>();
      protocols.ForEach(a => { dotList.Add($"{a.Sequence,2} | {a.ProtocolName}"); });

      string info = $"\r\nCalriRen 3.0 Patient:\r\n{System.DateTime.Now}\r\n{"".PadRight(45, '-')}\r\nPatient  | {message}:\r\n{"".PadRight(45, '-')}\r\n{dotList.ToDotPointList("|", indentDepth: 1)}\r\n{"".PadRight(45, '-')}";

      LoggingMediator.Log(info, LogEventType.Success);
    }

    public List<ClientProtocolInformation> Protocols
    {
      get => _protocols;
      set
      {
        _protocols = value;
        NotifyChanged(nameof(Protocols));
      }
    }

    /// <summary>
    /// Works only with a loaded, non-empty prescription. A worker asks the report service for a
    /// PDF, writes it to a timestamped file in the temp print folder and opens it. The UI callback
    /// reports any failure. Without a prescription it clears HavePrescription and tells the user to
    /// import one.
    /// </summary>
    private void DoPrintReport()
    {
      if (HavePrescription && Protocols.Count > 0)
      {
        string path = Path.Combine(Path.GetTempPath(), Resources.PrintFolder);

        AsyncWorker.Execute(() =>
        {
          BaseReportResponse response = null;
          // The file name takes a timestamp made of two-digit month, day, four-digit year, 24-hour
          // hour, minute and second. path is reassigned here, so the callback checks the final
          // file path.
          path = Path.Combine(path, $"PatientPrescription{DateTime.Now.ToString("MMddyyyyHHmmss")}").AppendExtension(".pdf");

          GetPatientPrescriptionReportResponse prescriptionResponse = null;
          var prescriptionRequest = new GetPatientPrescriptionReportRequest()
          {
            Protocols = new List<ClientProtocolInformation>(Protocols),
            Client = Client
          };

          ServiceClient.Call<IReportService>(s => { prescriptionResponse = s.GetPatientPrescriptionReport(prescriptionRequest); });

          // Null makes the callback show the 'could not communicate' message.
          if (prescriptionResponse == null) { return null; }

          response = new BaseReportResponse()
          {
            Success = prescriptionResponse.Success,
            FailureInformation = prescriptionResponse.FailureInformation,
            ReportBytes = prescriptionResponse.ReportBytes
          };

          // The file is written only when the report has bytes and MakeFilePathwayAvailable
          // returns true. Opening it through the shell uses the program registered for the file
          // type.
          if (response != null && response.ReportBytes != null && response.ReportBytes.Length != 0 && FileUtilities.MakeFilePathwayAvailable(path))
          {
            try
            {
              File.WriteAllBytes(path, response.ReportBytes);
              Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch
            {
              // A failure to write or open the file is reported as an unsuccessful response
              // instead of an exception.
              response.FailureInformation = "Error while generating report.";
              response.Success = false;
            }
          }
          else
          {
            response.FailureInformation = "Unable to generate report.";
            response.Success = false;
          }

          return response;
        }, response =>
        {
          // Only the first matching case is reported, in this order: null response, unsuccessful
          // response, missing file. A successful response with an existing file shows nothing.
          string message = string.Empty;
          string info = string.Empty;

          if (response == null)
          {
            message = "Could not communicate with the report service.";
            info = "Response was NULL.";
          }
          else if (!response.Success)
          {
            message = response.FailureInformation;
            info = "Response success status was false.";
          }
          else if (path.IsNullOrWhiteSpace() || !File.Exists(path))
          {
            message = "Could not generate report.";
            info = "Report path was empty or the file didn't exist.";
          }

          if (!message.IsNullOrWhiteSpace())
          {
            Controller.Message(message, "Reporting Error", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
            LoggingMediator.Log($"\r\nCalriRen 3.0 Patient:\r\n{message}{Environment.NewLine}  - {info}", LogEventType.Error);
          }
        }, this);
      }
      else
      {
        // Clears HavePrescription so the prescription-dependent actions are disabled until a new
        // import.
        HavePrescription = false;
        InvalidateAllActions();
        Controller.Message($"No Prescription Found\n\nPlease import a prescription to view.", "View Prescription", MessageBoxButtons.Ok, MessageBoxImages.Warning, MessageBoxResults.Ok);
      }
    }
    #endregion Private Methods
    //--------------------------------------------------------------------------------------------------------------

  }
}
