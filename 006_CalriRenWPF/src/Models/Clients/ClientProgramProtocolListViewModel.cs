/*
 * Builds a pick list of bank protocols for adding to a client program, loading them through a
 * service call, narrowing them by search text and ordering them by clicked column headers.
 * GetProtocols fills Protocols in the background, then Filter copies matching entries into
 * FilteredProtocols and DoSort reorders that copy and relabels the header buttons. DoSelect
 * records or drops a pick while keeping the parent's existing protocols plus new picks under the
 * configured maximum. DoAdd turns the checked, enabled picks into ClientProtocolInformation
 * records with consecutive sequence numbers and hands them to the parent. DoClose asks whether to
 * save when any pick changed.
 */
using CODE.Framework.Core.Utilities;
using CODE.Framework.Services.Client;
using CODE.Framework.Wpf.Controls;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Models.Home;
using CalriRen.WPF.Models.ProtocolBank;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace CalriRen.WPF.Models.Clients
{
    public class ClientProgramProtocolListViewModel : BaseListViewModel
    {
        /// <summary>
        /// Supplies the client's ID and existing protocols, which drive the limit checks and
        /// disable protocols already added, and receives the new records from DoAdd.
        /// </summary>
        private ClientProgramViewModel _parent;
        private int _sequence;
        private ProtocolBankEditViewModel _selectedProtocol;
        private string _searchText;
        protected override void NotifyChanged([CallerMemberName] string propertyName = "") { base.NotifyChanged(propertyName); }

        #region Properties
        public bool Loading { get; private set; } = false;
        public int Sequence { get { return _sequence; } set { _sequence = value; NotifyChanged(nameof(Sequence)); } }
        /// <summary>
        /// Picks made in this dialog; DoSelect toggles membership with Contains, Remove and Add.
        /// </summary>
        private HashSet<ProtocolBankEditViewModel> SelectedProtocols { get; set; }
        private string _currentSortHeader = string.Empty;
        public string CurrentSortHeader { get { return _currentSortHeader; } set { _currentSortHeader = value; NotifyChanged(nameof(CurrentSortHeader)); } }
        public SortOrder CurrentSortOrder { get; set; }
        /// <summary>
        /// Set by DoSelect on every add or remove; DoClose uses it to decide whether to prompt
        /// before closing.
        /// </summary>
        private bool hasChanges = false;
        /// <summary>
        /// Header buttons keyed by their title-cased label, added the first time each header is
        /// clicked; DoSort rewrites their labels to show the sort arrow.
        /// </summary>
        private readonly Dictionary<string, Button> _buttons = new Dictionary<string, Button>();
        private List<ProtocolBankEditViewModel> _protocols = new List<ProtocolBankEditViewModel>();
        public List<ProtocolBankEditViewModel> Protocols { get { return _protocols; } set { _protocols = value; NotifyChanged(nameof(Protocols)); } }
        private ObservableCollection<ProtocolBankEditViewModel> _filteredProtocols = new ObservableCollection<ProtocolBankEditViewModel>();
        public ObservableCollection<ProtocolBankEditViewModel> FilteredProtocols { get { return _filteredProtocols; } set { _filteredProtocols = value; NotifyChanged(nameof(FilteredProtocols)); } }
        public ProtocolBankEditViewModel SelectedProtocol { get { return _selectedProtocol; } set { _selectedProtocol = value; NotifyChanged(nameof(SelectedProtocol)); InvalidateAllActions(); } }
        public string SearchText { get { return _searchText; } set { _searchText = value; NotifyChanged(nameof(SearchText)); Filter(); } }
        public IViewAction SelectOne { get; set; }
        public IViewAction SortProtocols { get; set; }
        #region Add a Protocol Header
        /// <summary>
        /// Counts existing protocols plus picks, e.g. 3 already on the client and 2 picked shows 5.
        /// </summary>
        public int SelectedProtocolsCount { get => _parent.Protocols.Count + SelectedProtocols.Count; }
        /// <summary>
        /// True only when the total equals the maximum exactly, e.g. max 10 with 7 existing and 3
        /// picked gives 0; a total above the maximum gives false.
        /// </summary>
        public bool IsSelectedProtocolFull { get => _parent.Protocols.Count + SelectedProtocols.Count - StartViewModel.Current.MaxClientProtocols == 0; }
        public string SelectedProtocolsFullToolTip { get => $"Cannot add more than {StartViewModel.Current.MaxClientProtocols} Protocols to a Client Prescription."; }
        public string SelectedProtocolsMaxSelect { get => $"/{StartViewModel.Current.MaxClientProtocols}"; }
        #endregion
        #endregion
        public ClientProgramProtocolListViewModel(ClientProgramViewModel parent, int nextSequence)
        {
            _parent = parent;
            SelectedProtocols = new HashSet<ProtocolBankEditViewModel>();
            // Sorting is enabled only while the filtered list has rows; Filter re-evaluates this
            // after each rebuild.
            SortProtocols = new ViewAction("Sort", false, (a, o) => DoSort(o), (a, o) => FilteredProtocols.Count > 0, id: "SortHeader");
            // The first protocol added gets nextSequence + 1, so it follows the parent's last
            // sequence.
            Sequence = nextSequence + 1;
            // OK stays enabled while any loaded protocol is checked, regardless of the limit.
            Actions.Add(new ViewAction("OK", false, (a, o) => DoAdd(), (a, o) => Protocols.Any(x => x.IsSelect), id: "Add", standardIcon: StandardIcons.Add));
            Actions.Add(new ViewAction("Close", false, (a, o) => DoClose(), null, standardIcon: StandardIcons.Cancel));
            SelectOne = new ViewAction("Select", false, (a, o) => DoSelectOne());
            // Loading starts only after all actions exist, because Filter calls
            // SortProtocols.InvalidateCanExecute when loading completes.
            GetProtocols();
        }

        #region Methods

        #region Commands
        private void DoAdd()
        {
            // With no picks nothing is added and the dialog stays open.
            if (SelectedProtocols != null && SelectedProtocols.Count > 0)
            {
                List<ClientProtocolInformation> list = new List<ClientProtocolInformation>();
                foreach (var protocol in SelectedProtocols)
                {
                    // A pick that is unchecked or disabled is skipped; ID -1 marks each record as
                    // new.
                    if (protocol.IsSelect && protocol.Enabled)
                    {
                        // Post-increment: with Sequence at 4, the first record gets 4 and the
                        // second 5, leaving Sequence at 6.
                        int seq = Sequence++;
                        ClientProtocolInformation item = new ClientProtocolInformation
                        {
                            ID = -1,
                            ClientID = _parent.ID,
                            ProtocolID = protocol.ID,
                            DateCreated = DateTime.Now,
                            ProtocolName = protocol.ProtocolName,
                            ProtocolFullName = protocol.ProtocolFullName,
                            IsPrint = false,
                            Sequence = seq,
                        };
                        list.Add(item);
                    }
                }
                // The parent receives all new records in one call, then the dialog closes.
                _parent.AddProtocol(list);
                DoClose(this);
            }
        }
        public void DoSelectOne()
        {
            if (SelectedProtocol != null)
            {
                // The IsSelect setter calls DoSelect, which records the pick.
                if (!SelectedProtocol.IsSelect)
                {
                    SelectedProtocol.IsSelect = true;
                }
            }
        }
        /// <summary>
        /// Returns true when the pick was removed or recorded, false when adding it was refused at
        /// the limit or the protocol is null.
        /// </summary>
        public bool DoSelect(ProtocolBankEditViewModel protocol)
        {
            if (protocol == null) { return false; }
            if (SelectedProtocols.Contains(protocol))
            {
                //remove
                hasChanges = true;
                SelectedProtocols.Remove(protocol);
                NotifySelectedProtocolCount();
                return true;
            }
            else
            {
                // Negative while the client is under the maximum, e.g. max 10 with 6 existing
                // gives -4.
                int excessProtocols = _parent.Protocols.Count - StartViewModel.Current.MaxClientProtocols;
                // Adds the number of loaded protocols currently checked: with -4 and 3 checked the
                // result is -1, so the pick is allowed; with 4 checked it is 0 and refused.
                int leftProtocols = excessProtocols + Protocols.Count(x => x.IsSelect);
                if (leftProtocols < 0)
                {
                    //add
                    hasChanges = true;
                    SelectedProtocols.Add(protocol);
                    NotifySelectedProtocolCount();
                    return true;
                }
                else
                {
                    // Counters are still refreshed on refusal so bound labels stay current.
                    NotifySelectedProtocolCount();
                    return false;
                }
            }
        }
        private void DoClose()
        {
            if (!hasChanges)
            {
                DoClose(this);
                return;
            }
            // Yes adds the picks through DoAdd before closing; No or a missing result closes
            // without adding.
            Controller.Message("Data has changed. Save changes?", Properties.Resources.MessageHeader_SaveChanges, MessageBoxButtons.YesNo, MessageBoxImages.Information, MessageBoxResults.OK, result =>
            {
                if (result == null || result.ModelMessageBox == null)
                {
                    DoClose(this);
                }
                else
                {
                    if (result.ModelMessageBox.Result == MessageBoxResults.Yes)
                    {
                        DoAdd();
                    }
                    DoClose(this);
                }
            });
        }
        /// <summary>
        /// Filter calls this with null, which keeps the current header and order and re-applies
        /// them to the rebuilt list.
        /// </summary>
        private void DoSort(object o)
        {
            UpdateSortOrder(o);
            IOrderedEnumerable<ProtocolBankEditViewModel> sorted = null;
            // Keys must match the title-cased labels produced by UpdateSortOrder; any other header
            // leaves the order unchanged.
            switch (CurrentSortHeader)
            {
                case "Code":
                    if (CurrentSortOrder == SortOrder.Descending)
                    {
                        sorted = from t in FilteredProtocols orderby t.ProtocolCode descending select t;
                    }
                    else
                    {
                        sorted = from t in FilteredProtocols orderby t.ProtocolCode select t;
                    }
                    break;
                case "Protocol Name":
                    if (CurrentSortOrder == SortOrder.Descending)
                    {
                        sorted = from t in FilteredProtocols orderby t.ProtocolName descending select t;
                    }
                    else
                    {
                        sorted = from t in FilteredProtocols orderby t.ProtocolName select t;
                    }
                    break;
                case "Select":
                    if (CurrentSortOrder == SortOrder.Descending)
                    {
                        // Sorts checked protocols ahead of unchecked ones when descending and
                        // behind them when ascending, with ties ordered by name.
                        sorted = from x in FilteredProtocols orderby x.IsSelect descending, x.ProtocolName descending select x;
                    }
                    else
                    {
                        sorted = from x in FilteredProtocols orderby x.IsSelect, x.ProtocolName select x;
                    }
                    break;
            }
            // A new collection replaces the old one so the FilteredProtocols setter raises a
            // change notification.
            if (sorted != null) FilteredProtocols = new ObservableCollection<ProtocolBankEditViewModel>(sorted);
            foreach (var button in _buttons)
            {
                // The active header gets ▼ for ascending or ▲ for descending; every other header
                // is reset to its plain label.
                if (CurrentSortOrder != SortOrder.None && button.Key.Equals(CurrentSortHeader, StringComparison.InvariantCultureIgnoreCase))
                {
                    string toWrite = string.Empty;
                    switch (CurrentSortOrder)
                    {
                        case SortOrder.Ascending:
                            toWrite = button.Key + " ▼";
                            break;
                        case SortOrder.Descending:
                            toWrite = button.Key + " ▲";
                            break;
                    }
                    button.Value.Content = toWrite;
                }
                else
                {
                    button.Value.Content = button.Key;
                }
            }
        }
        #endregion
        /// <summary>
        /// Update the sorting to reflect the header that was clicked on
        /// </summary>
        /// <param name="o"></param>
        private void UpdateSortOrder(object o)
        {
            // Only a button whose content is non-blank text changes the sort; a null argument
            // leaves header and order as they are.
            if (o is Button button && button.Content is string s && !string.IsNullOrWhiteSpace(s))
            {
                //add button dictionary
                string toSort = s.ToLower().Replace("▲", string.Empty).Replace("▼", string.Empty).Trim();
                TextInfo info = new CultureInfo("en-US", false).TextInfo;
                // Gives one key per header whatever its arrow or casing, e.g. "PROTOCOL NAME ▲"
                // becomes "protocol name", then "Protocol Name".
                toSort = info.ToTitleCase(toSort);
                if (!_buttons.ContainsKey(toSort))
                {
                    _buttons.Add(toSort, button);
                }
                // Clicking the same header again flips the order; a new header keeps the current
                // order, or starts ascending when none is set.
                if (CurrentSortHeader.Equals(toSort, StringComparison.InvariantCultureIgnoreCase))
                {   //the selection matched
                    CurrentSortOrder = CurrentSortOrder == SortOrder.Ascending ?
                        SortOrder.Descending : SortOrder.Ascending;
                }
                else if (CurrentSortOrder == SortOrder.None)
                {
                    CurrentSortOrder = SortOrder.Ascending;
                }
                CurrentSortHeader = toSort;
            }
        }
        public void GetProtocols()
        {
            Loading = true;
            // The service call and view-model mapping run in the background; the completion
            // callback applies the tuple to this model.
            AsyncWorker.Execute<(bool Success, string FailureInformation, IOrderedEnumerable<ProtocolBankEditViewModel> Protocols)> (() =>
            {
                GetProtocolsListResponse response = null;
                GetProtocolsListRequest request = new GetProtocolsListRequest();
                ServiceClient.Call<ICalriRenService>(s =>
                {
                    response = s.GetProtocolsList(request);
                });
                // A null reply is turned into a failure response so the completion path reports an
                // error message.
                if (response == null)
                {
                    response = new GetProtocolsListResponse { Success = false, FailureInformation = "Unable to communicate with the service." };
                }

                // Protocols already on the client, matched by ProtocolID, are shown disabled; the
                // list is ordered by name.
                return (response.Success, response.FailureInformation, response.Protocols.Select(w => new ProtocolBankEditViewModel(this)
                {
                    ID = w.ID,
                    ProtocolCode = w.ProtocolCode,
                    ProtocolName = w.ProtocolName,
                    ProtocolFullName = w.ProtocolFullName,
                    IsStandard = w.IsStandard,
                    DateCreated = w.DateCreated,
                    DateModified = w.DateModified,
                    ClonedFromID = w.ClonedFromID,
                    IsSelect = false,
                    Enabled = !_parent.Protocols.Any(x => x.ProtocolID.Equals(w.ID)),
                }).OrderBy(x => x.ProtocolName));
            },
            response =>
            {
                // The old list is cleared on success and failure alike, and Filter rebuilds the
                // filtered view in both cases.
                Protocols.Clear();
                if (!response.Success)
                {
                    Controller.Message(response.FailureInformation, "Message");
                }
                else
                {
                    Protocols.AddRange(response.Protocols);
                }
                Filter();
                Loading = false;
            }, this);
        }
        private void NotifySelectedProtocolCount()
        {
            NotifyChanged(nameof(IsSelectedProtocolFull));
            NotifyChanged(nameof(SelectedProtocolsCount));
            NotifyChanged(nameof(SelectedProtocolsFullToolTip));
            NotifyChanged(nameof(SelectedProtocolsMaxSelect));
        }
        private void Filter()
        {
            // A non-blank search matches case-insensitively against name, full name or code in the
            // background; a blank search shows every loaded protocol.
            if (!SearchText.IsNullOrWhiteSpace())
            {
                AsyncWorker.Execute(() =>
                {
                    var search = SearchText.Trim();
                    return Protocols.Where(s => s.ProtocolName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                                                s.ProtocolFullName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                                                s.ProtocolCode.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
                }, response =>
                {
                    FilteredProtocols = new ObservableCollection<ProtocolBankEditViewModel>(response);
                    // Re-applies the current sort to the freshly filtered rows.
                    DoSort(null);
                });
            }
            else
            {
                FilteredProtocols = new ObservableCollection<ProtocolBankEditViewModel>(Protocols);
                DoSort(null);
            }
            // In the search case this runs right after the background filter starts, before its
            // results replace FilteredProtocols.
            SortProtocols.InvalidateCanExecute();
        }
        #endregion
    }
}
