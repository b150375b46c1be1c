/*
 * Backs a list screen of protocol records: it loads the protocols from the service, keeps a
 * search-filtered copy, tracks checked and selected rows, and exposes toolbar actions for add,
 * edit, clone, delete, import, export and printing. GetProtocols fills Protocols and then calls
 * Filter, which rebuilds FilteredProtocols. Add, edit and clone hand off to other views through
 * the controller, while delete, import, export and print run service calls and then reload or
 * report. Setting Loading clears IsFormEnabled, which every action's Enabled check reads, so the
 * toolbar stays disabled until the work sets Loading back to false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CODE.Framework.Core.Utilities;
using CODE.Framework.Services.Client;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Models.Home;
using CalriRen.WPF.Properties;
using Utilities = CalriRen.Services.Implementation.Utilities;

// ReSharper disable LocalizableElement

namespace CalriRen.WPF.Models.ProtocolBank
{
    /// <summary>View model</summary>
    public class ProtocolBankListViewModel : BaseListViewModel
    {
        #region Member Variables

        /// <summary>
        /// Full list from the last load, sorted by name. Export, Select All, next-code and the
        /// detail report read this list, not the filtered one.
        /// </summary>
        private List<ProtocolBankEditViewModel> _protocols = new List<ProtocolBankEditViewModel>();
        private ProtocolBankEditViewModel _selectedProtocol;
        /// <summary>
        /// Rows matching SearchText. Filter replaces this with a new collection each time rather
        /// than editing it in place.
        /// </summary>
        private ObservableCollection<ProtocolBankEditViewModel> _filteredProtocols = new ObservableCollection<ProtocolBankEditViewModel>();
        private string _searchText;
        /// <summary>
        /// Counter that Filter increments on every call, so an asynchronous filter result can tell
        /// whether a newer filter has started since.
        /// </summary>
        private int _filterRun;
        private bool _selectAll;
        private bool _loading = false;
        /// <summary>
        /// Starts true so the first actions can run before any load has set Loading.
        /// </summary>
        private bool _isFormEnabled = true;
        #endregion
        /// <summary>
        /// Builds the toolbar and then starts the first load. Each action's Enabled delegate is
        /// evaluated again whenever InvalidateAllActions runs, which SelectedProtocol and
        /// IsFormEnabled trigger.
        /// </summary>
        public ProtocolBankListViewModel()
        {
            #region Common Actions

            var viewAction = new ViewAction
            {
                Text = @"Print List",
                Execute = (a, o) => DoPrint(ReportType.ProtocolBankList),
                Enabled = (a, o) => IsFormEnabled,
                StandardIcon = StandardIcons.PrintList,
                Tag = "PrintList"
            };
            Actions.Add(viewAction);

            viewAction = new ViewAction
            {
                Text = @"Print Detail",
                Execute = (a, o) => DoPrint(ReportType.ProtocolBankDetail),
                Enabled = (a, o) => IsFormEnabled,
                StandardIcon = StandardIcons.PrintDetail,
                Tag = "PrintDetail"
            };
            Actions.Add(viewAction);

            viewAction = new ViewAction
            {
                Text = @"Add",
                Execute = (a, o) => DoAdd(),
                Enabled = (a, o) => IsFormEnabled,
                StandardIcon = StandardIcons.Add
            };
            Actions.Add(viewAction);


            // Clone and Edit need a current row, so their Enabled checks add SelectedProtocol !=
            // null to the form check.
            viewAction = new ViewAction
            {
                Text = @"Clone",
                Execute = (a, o) => DoClone(),
                Enabled = (a, o) => SelectedProtocol != null && IsFormEnabled,
                StandardIcon = StandardIcons.Duplicate,
                Tag = "CloneProtocol"
            };
            Actions.Add(viewAction);

            viewAction = new ViewAction
            {
                Text = @"Edit",
                Execute = (a, o) => DoEdit(),
                Enabled = (a, o) => SelectedProtocol != null && IsFormEnabled,
                StandardIcon = StandardIcons.Edit,
                Tag = "EditProtocol"
            };
            Actions.Add(viewAction);

            viewAction = new ViewAction
            {
                Text = @"Import",
                Execute = (a, o) => ImportProtocol(),
                Enabled = (a, o) => IsFormEnabled,
                StandardIcon = StandardIcons.Import,
                Tag = "Import"
            };
            Actions.Add(viewAction);

            viewAction = new ViewAction
            {
                Text = @"Export",
                Execute = (a, o) => ExportProtocol(),
                Enabled = (a, o) => IsFormEnabled,
                StandardIcon = StandardIcons.Export,
                Tag = "Export"
            };
            Actions.Add(viewAction);

            // Delete is enabled only for a selected protocol that is not marked IsStandard.
            // DoDelete itself acts on the checked rows first.
            viewAction = new ViewAction
            {
                Text = @"Delete",
                Execute = (a, o) => DoDelete(),
                Enabled = (a, o) => SelectedProtocol != null && !SelectedProtocol.IsStandard && IsFormEnabled,
                StandardIcon = StandardIcons.Delete,
                Tag = "Delete"
            };
            Actions.Add(viewAction);

            // Notifies the start view model before this view model is closed.
            viewAction = new ViewAction
            {
                Text = @"Close",
                Execute = (a, o) => { StartViewModel.Current.ClosingViewAction(); DoClose(this); },
                Enabled = (a, o) => IsFormEnabled,
                StandardIcon = StandardIcons.Close
            };
            Actions.Add(viewAction);

            #endregion Common Actions

            // Runs last, after all actions exist, so the load starts with the toolbar complete.
            GetProtocols();
        }
        /// <summary>
        /// Reloads the whole list. The worker makes the service call, and the completion builds
        /// fresh view models and refilters, so the rows come out sorted by ProtocolName whatever
        /// order the service returns.
        /// </summary>
        public void GetProtocols()
        {

            AsyncWorker.Execute(() =>
            {
                GetProtocolsListResponse response = null;
                var request = new GetProtocolsListRequest();
                ServiceClient.Call<ICalriRenService>(s => { response = s.GetProtocolsList(request); });
                return response;
            }, response =>
            {
                // A new list replaces the old one, so a null response or null Protocols leaves the
                // screen empty rather than showing stale rows.
                Protocols = new List<ProtocolBankEditViewModel>();
                if (response != null)
                {
                    if (response.Protocols != null)
                    {
                        foreach (ProtocolInformation protocol in response.Protocols.OrderBy(x => x.ProtocolName))
                        {
                            var viewModel = new ProtocolBankEditViewModel();

                            Mapper.Map(protocol, viewModel);
                            // Duration is not part of the mapped fields: it is computed from the
                            // protocol and formatted as hours and minutes for display.
                            viewModel.Duration = Utilities.HourMinuteFormat(protocol.GetProtocolDuration());
                            Protocols.Add(viewModel);
                        }
                    }
                }
                // Refilters against the new list. Without this, FilteredProtocols would keep
                // showing view models from the previous load.
                Filter();
            }, this);

        }

        private void DoAdd()
        {
            // ID -1 is passed for a new record, together with the next free code from GetNextCode.
            Controller.Action("ProtocolBank", "ProtocolBankEdit", new { Host = this, ID = -1, Code = GetNextCode() });
        }

        private void DoEdit()
        {
            if (SelectedProtocol == null) return;
            // An existing record is opened by ID, and an empty code is passed because the record
            // already has one.
            Controller.Action("ProtocolBank", "ProtocolBankEdit", new { Host = this, ID = SelectedProtocol.ID, Code = string.Empty });
        }

        private void DoClone()
        {
            if (SelectedProtocol == null) return;
            // Cloning passes the selected view model as the source and a fresh code for the copy.
            Controller.Action("ProtocolBank", "ProtocolBankClone", new { Host = this, Source = SelectedProtocol, Code = GetNextCode() });
        }

        /// <summary>
        /// Deletes the checked rows among those currently filtered. With none checked it falls back
        /// to the selected row, and it does nothing if neither exists.
        /// </summary>
        private void DoDelete()
        {
            var selected = FilteredProtocols.Where(x => x.IsSelect).ToList();

            if (selected.Count == 0 && SelectedProtocol != null)
            {
                selected.Add(SelectedProtocol);
            }

            if (selected == null || selected.Count <= 0) return;

            // One protocol gets its name inline. Several get a bullet list, e.g. "A" and "B"
            // become two blank lines followed by " - A" and " - B" on separate lines.
            string message = selected.Count == 1
                ? $"Are you sure you want to remove this protocol ({selected[0].ProtocolName})?"
                : $"Are you sure you want to remove the following protocols?{Environment.NewLine}{Environment.NewLine} - {String.Join($"{Environment.NewLine} - ", selected.Select(x => x.ProtocolName))}";


            Controller.Message(message, Resources.MessageHeader_DeleteProtocol, MessageBoxButtons.YesNo, MessageBoxImages.None, MessageBoxResults.OK, x =>
            {
                // The callback may receive null or no message box result, and anything other than
                // Yes leaves the protocols untouched.
                if (x?.ModelMessageBox != null)
                {
                    if (x.ModelMessageBox.Result == MessageBoxResults.Yes)
                    {
                        Loading = true;
                        // All chosen protocols are mapped back to ProtocolInformation and sent in
                        // a single DeleteProtocols request.
                        AsyncWorker.Execute(() =>
                        {
                            DeleteProtocolsResponse response = null;
                            var request = new DeleteProtocolsRequest();
                            for (var i = 0; i < selected.Count; i++)
                            {
                                ProtocolBankEditViewModel v = selected[i];
                                var protocol = new ProtocolInformation();
                                Mapper.Map(v, protocol);
                                request.Protocols.Add(protocol);
                            }

                            ServiceClient.Call<ICalriRenService>(s => { response = s.DeleteProtocols(request); });
                            return response;
                        }, response =>
                        {
                            // The reload runs after the delete result is handled. GetProtocols
                            // only starts the reload, so Loading is cleared before the new list
                            // arrives.
                            HandleDeleteResponse(response);
                            GetProtocols();
                            Loading = false;
                        }, this);
                    }
                }
            });
        }

        /// <summary>
        /// Exports the checked protocols from the full list, so rows hidden by the search are
        /// exported too. The loading overlay is shown before the save dialog, so every exit path
        /// after that point must call LoadingStatus(false).
        /// </summary>
        private void ExportProtocol()
        {
            var items = Protocols.Where(x => x.IsSelect).ToList();

            var count = items.Count();

            if (count == 0)
            {
                Controller.Message("Please select at least one (1) Protocol for export.", Resources.MessageHeader_ExportProtocol, MessageBoxButtons.OK, MessageBoxImages.None);
                return;
            }

            // The text is pluralised by count: one protocol gives "Exporting Protocol", two give
            // "Exporting Protocols".
            StartViewModel.Current.LoadingTextUpdate("Exporting Protocol" + ((count > 1) ? "s" : string.Empty) + ", Please wait...");
            StartViewModel.Current.LoadingVisibilityToggle(true);

            var includeAll = false;

            // The order of these three entries defines the dialog's FilterIndex values used below.
            // The index is 1-based, so 1 is the .ccprot file, 2 is CSV and 3 is the iCare .ccprot.
            var filter = FileFilterX.FileFilterBuilder(includeAll,
                new[]
                {
                    new Filter() { Extension = new[] { "ccprot" }, FileName = "CalriRen Protocol" }, // CalriRen Protocol
                    new Filter() { Extension = new[] { "csv", "CSV" }, FileName = "CalriRen Protocol" }, // CalriRen Protocol
                    new Filter() { Extension = new[] { "ccprot" }, FileName = "CalriRen Protocol (iCare)" } // iCare
                });


            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = "ccprot", // Default file extension
                Filter = filter, // Filter files by extension 
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Title = "Select location where to export protocol" + ((count == 1) ? string.Empty : "s")
            };

            // ShowDialog returns a nullable bool, and only an explicit true means a file was
            // chosen. Cancel falls through to the else branch that hides the overlay.
            var dlgResult = dlg.ShowDialog();

            if (dlgResult != null && dlgResult.Value)
            {
                Loading = true;
                var protocols = new List<ProtocolInformation>();

                // Each checked protocol is fetched in full by ID, one call at a time. The first
                // failed fetch shows a message and abandons the whole export, so nothing is
                // written.
                foreach (ProtocolBankEditViewModel item in items)
                {
                    GetProtocolResponse getResponse = null;
                    var getRequest = new GetProtocolRequest() { ID = item.ID };
                    ServiceClient.Call<ICalriRenService>(s => { getResponse = s.GetProtocol(getRequest); });

                    if (getResponse == null || !getResponse.Success || getResponse.Protocol == null)
                    {
                        Controller.Message("Unable to export Protocol.", Resources.MessageHeader_ExportProtocol, MessageBoxButtons.OK, MessageBoxImages.None);
                        LoadingStatus(false);
                        return;
                    }

                    protocols.Add(getResponse.Protocol);
                }

                var filePath = dlg.FileName;

                // FilterIndex 2 is the CSV entry, which goes to the report service with frequency
                // pairs included. The other entries go to the import/export service.
                if (dlg.FilterIndex == 2)
                {
                    AsyncWorker.Execute(() =>
                    {
                        SaveProtocolsToCsvResponse response = null;
                        ServiceClient.Call<IReportService>(s => { response = s.SaveProtocolsToCsv(new SaveProtocolsToCsvRequest() { FilePath = dlg.FileName, Protocols = protocols, IncludeFrequencyPairs = true }); });
                        // A null response is replaced with a failed one, so the completion can
                        // always read Success and FailureInformation.
                        if (response == null)
                        {
                            response = new SaveProtocolsToCsvResponse { Success = false, FailureInformation = "Unable to export protocols." };
                        }
                        return response;
                    }, response =>
                    {
                        if (!response.Success)
                        {
                            Controller.Message(response.FailureInformation, Resources.MessageHeader_ExportProtocol, MessageBoxButtons.OK, MessageBoxImages.None);
                        }
                        LoadingStatus(false);
                    }, this);

                }
                else
                {

                    var request = new ProtocolExportRequest
                    {
                        FilePath = filePath,
                        Protocols = protocols,
                        CryptographyType = dlg.FilterIndex == 1 ? CryptographyType.Custom : (dlg.FilterIndex == 3 ? CryptographyType.iCare : CryptographyType.Custom)
                    };


                    AsyncWorker.Execute(() =>
                    {
                        ProtocolExportResponse response = null;
                        ServiceClient.Call<IProtocolImportExportService>(s => { response = s.ExportProtocol(request); });
                        // A null response is turned into a failure result here for the same reason
                        // as in the CSV branch.
                        if (response == null)
                        {
                            response = new ProtocolExportResponse { Success = false, FailureInformation = "Unable to export Protocol." };
                        }
                        return response;
                    }, response =>
                    {
                        // Both outcomes end by hiding the overlay. Only a failure also shows the
                        // service's FailureInformation.
                        if (!response.Success)
                        {
                            Controller.Message(response.FailureInformation, Resources.MessageHeader_ExportProtocol, MessageBoxButtons.OK, MessageBoxImages.None);
                            LoadingStatus(false);
                        }
                        else
                            LoadingStatus(false);
                    }, this);
                }
            }
            else
            {
                LoadingStatus(false);
            }
        }
        /// <summary>
        /// Sets Loading, and with it the action state, and shows or hides the start view's loading
        /// overlay together. The null-conditional call skips the overlay when there is no current
        /// start view model.
        /// </summary>
        private void LoadingStatus(bool value)
        {
            Loading = value;
            StartViewModel.Current?.LoadingVisibilityToggle(value);
        }
        /// <summary>
        /// Imports one .ccprot file chosen by the user. Only Loading is set here, so the start
        /// view's overlay is not shown during an import.
        /// </summary>
        private void ImportProtocol()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                DefaultExt = "ccprot", // Default file extension
                Filter = "CalriRen Protocol (*.ccprot) | *.ccprot", // Filter files by extension 
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Multiselect = false,
                Title = "Select Protocol to be imported"
            };

            var dlgResult = dlg.ShowDialog();

            if (dlgResult != null && dlgResult.Value)
            {
                Loading = true;
                AsyncWorker.Execute(() =>
                {
                    ProtocolImportResponse response = null;
                    var request = new ProtocolImportRequest() { FilePath = dlg.FileName };
                    ServiceClient.Call<IProtocolImportExportService>(s => { response = s.ImportProtocol(request); });
                    return response;
                }, response =>
                {
                    // A null response, an unsuccessful one, and a successful one each clear
                    // Loading on their own branch.
                    if (response == null)
                    {
                        Controller.Message("Unable to import Protocol.", Resources.MessageHeader_ImportProtocol, MessageBoxButtons.OK, MessageBoxImages.None);
                        Loading = false;
                    }
                    else if (!response.Success)
                    {
                        Controller.Message(response.FailureInformation, Resources.MessageHeader_ImportProtocol, MessageBoxButtons.OK, MessageBoxImages.None);
                        Loading = false;
                    }
                    else
                    {
                        // The reload is started before the success message, so the new protocols
                        // can appear while the message is shown.
                        GetProtocols();

                        // With no ImportInformation a generic message is shown. Otherwise the
                        // imported protocol names are listed, with "Protocol" pluralised when more
                        // than one came back.
                        if (string.IsNullOrWhiteSpace(response.ImportInformation))
                        {
                            Controller.Message("Successfully imported Protocols.", Resources.MessageHeader_ImportProtocol, MessageBoxButtons.OK, MessageBoxImages.None);
                        }
                        else
                        {
                            Controller.Message("Successfully imported Protocol" + ((response.Protocols.Count > 1) ? "s" : string.Empty) + ":" + Environment.NewLine + response.Protocols.ToDotPointList("-"), Resources.MessageHeader_ImportProtocol, MessageBoxButtons.OK, MessageBoxImages.None);
                        }

                        Loading = false;
                    }

                }, this);
            }
        }

        /// <summary>
        /// Generates a PDF report in the worker, writes it under the temp folder's print subfolder,
        /// and opens it. The list report needs no input, while the detail report is built from
        /// every protocol in the full list.
        /// </summary>
        private void DoPrint(ReportType reportType)
        {
            try
            {
                Loading = true;
                // filePath is captured by both lambdas. The worker appends the report name, a
                // 14-digit timestamp and ".pdf", and the completion then sees that full path.
                var filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Resources.PrintFolder);

                AsyncWorker.Execute(() =>
                {
                    BaseReportResponse reportResponse = null;
                    switch (reportType)
                    {
                        case ReportType.ProtocolBankList:
                            filePath = Path.Combine(filePath, $"{Resources.ReportName_List}-{DateTime.Now:yyyyMMddHHmmss}").AppendExtension(".pdf");
                            GetProtocolsListReportResponse listResponse = null;
                            var listRequest = new GetProtocolsListReportRequest();
                            ServiceClient.Call<IReportService>(s => { listResponse = s.GetProtocolListReport(listRequest); });
                            // Both report kinds are copied into one BaseReportResponse, so the
                            // code below and HandleReportResponse deal with a single type. A null
                            // service reply stays null.
                            reportResponse = listResponse == null ? null : new BaseReportResponse() { Success = listResponse.Success, FailureInformation = listResponse.FailureInformation, ReportBytes = listResponse.ReportBytes };
                            break;
                        case ReportType.ProtocolBankDetail:
                            filePath = Path.Combine(filePath, $"{Resources.ReportName_Detail}-{DateTime.Now:yyyyMMddHHmmss}").AppendExtension(".pdf");
                            GetProtocolsDetailReportResponse detailResponse = null;
                            var detailRequest = new GetProtocolsDetailReportRequest() { Protocols = new List<ProtocolInformation>() };
                            foreach (ProtocolBankEditViewModel v in Protocols)
                            {
                                var item = new ProtocolInformation();
                                Mapper.Map(v, item);
                                detailRequest.Protocols.Add(item);
                            }

                            ServiceClient.Call<IReportService>(s => { detailResponse = s.GetProtocolDetailReport(detailRequest); });
                            reportResponse = detailResponse == null ? null : new BaseReportResponse() { Success = detailResponse.Success, FailureInformation = detailResponse.FailureInformation, ReportBytes = detailResponse.ReportBytes };
                            break;
                    }

                    if (reportResponse != null)
                    {
                        if (reportResponse.Success)
                        {
                            if (reportResponse.ReportBytes != null)
                            {
                                try
                                {
                                    // The file is written only when the folder can be made
                                    // available. UseShellExecute opens the PDF with whatever
                                    // application the system associates with it.
                                    if (FileUtilities.MakeFilePathwayAvailable(filePath))
                                    {
                                        File.WriteAllBytes(filePath, reportResponse.ReportBytes);
                                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true });
                                    }
                                }
                                catch
                                {
                                    reportResponse.FailureInformation = @"Error while generating report.";
                                    reportResponse.Success = false;
                                }
                            }
                        }
                    }
                    return reportResponse;
                }, response =>
                {
                    HandleReportResponse(response, filePath);
                    Loading = false;
                }, this);
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
            }
        }

        /// <summary>
        /// Returns the next free four-digit code. Codes are walked in descending string order, and
        /// the first one that parses as an integer is taken and incremented: with "0007" and "0012"
        /// present, this returns "0013". With no code that parses, it returns "0001". The "0000"
        /// format only pads, so 12345 stays "12345".
        /// </summary>
        private string GetNextCode()
        {
            var number = 1;

            foreach (ProtocolBankEditViewModel p in Protocols.OrderByDescending(x => x.ProtocolCode))
            {
                // Null entries are skipped, and so are codes that do not parse, so a code such as
                // "A12" never counts as the highest one.
                if (p == null) continue;
                var code = p.ProtocolCode;
                if (!int.TryParse(code, out var parsed)) continue;
                number = parsed + 1;
                break;
            }

            return number.ToString("0000");
        }


        #region Bound Properties

        /// <summary>
        /// Assigning a new list raises the change notification. Adding items to the list does not,
        /// which is why GetProtocols calls Filter after filling it.
        /// </summary>
        public List<ProtocolBankEditViewModel> Protocols
        {
            get { return _protocols; }
            set
            {
                _protocols = value;
                NotifyChanged("Protocols");
            }
        }

        public ObservableCollection<ProtocolBankEditViewModel> FilteredProtocols
        {
            get { return _filteredProtocols; }
            set
            {
                _filteredProtocols = value;
                NotifyChanged("FilteredProtocols");
            }
        }

        /// <summary>
        /// Re-evaluates every action, because Clone, Edit and Delete depend on whether a row is
        /// selected.
        /// </summary>
        public ProtocolBankEditViewModel SelectedProtocol
        {
            get { return _selectedProtocol; }
            set
            {
                _selectedProtocol = value;
                NotifyChanged("SelectedProtocol");
                InvalidateAllActions();
            }
        }

        /// <summary>
        /// Every change refilters immediately.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                NotifyChanged("SearchText");
                Filter();
            }
        }

        /// <summary>
        /// Matching ignores case and checks either the name or the code against the trimmed text,
        /// e.g. " ab " matches a protocol named "Abc".
        /// </summary>
        private void Filter()
        {

            // With no search text the copy is made synchronously. With search text it is built on
            // a worker and assigned when the worker completes, unless a later filter has started
            // meanwhile. The worker reads a copy, as a reload fills a new Protocols list.
            var run = ++_filterRun;
            // The counter is incremented before this branch, so clearing the search also makes any
            // pending asynchronous result stale and discarded.
            if (!SearchText.IsNullOrWhiteSpace())
            {
                var protocols = Protocols.ToList();
                AsyncWorker.Execute(() =>
                {
                    // SearchText is read when the worker runs, not when Filter was called. A stale
                    // run is still dropped by the counter check.
                    string search = SearchText.Trim();
                    return protocols.Where(s => s.ProtocolName.Contains(search, StringComparison.OrdinalIgnoreCase) || s.ProtocolCode.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
                }, response =>
                {
                    if (run != _filterRun) return;
                    FilteredProtocols = new ObservableCollection<ProtocolBankEditViewModel>(response);
                });
            }
            else
            {
                FilteredProtocols = new ObservableCollection<ProtocolBankEditViewModel>(Protocols);
            }
        }

        /// <summary>
        /// Checks or unchecks every protocol in the full list, including rows hidden by the current
        /// search.
        /// </summary>
        public bool SelectAll
        {
            get { return _selectAll; }
            set
            {
                _selectAll = value;
                NotifyChanged("SelectAll");
                foreach (ProtocolBankEditViewModel p in Protocols)
                {
                    p.IsSelect = value;
                }
            }
        }

        /// <summary>
        /// Keeps IsFormEnabled as the inverse of Loading, so starting any work disables all
        /// actions.
        /// </summary>
        public bool Loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                NotifyChanged("Loading");
                IsFormEnabled = !value;
            }
        }

        public bool IsFormEnabled
        {
            get { return _isFormEnabled; }
            set
            {
                _isFormEnabled = value;
                NotifyChanged("IsFormEnabled");
                // Skips the re-evaluation while no actions exist yet.
                if (Actions != null && Actions.Count > 0)
                {
                    InvalidateAllActions();
                }
            }
        }
        #endregion
    }
}
