/*
 * Backs a WPF form that creates, loads, clones and edits a protocol and its ordered list of
 * frequency pairs, and also serves as a selectable row in a client's protocol list. The
 * constructor chosen sets the mode: loading by id fetches the protocol through ICalriRenService on
 * an AsyncWorker, cloning fetches the source's pairs and copies them as unsaved rows, and a new
 * form just takes the next code. Changes to Frequencies (add, edit, paste, delete, drag, move)
 * keep the list in Sequence order and set HasChanges, which gates Save and the save prompt on
 * Close; those that add or remove pairs also recompute Duration. The pair limit and the copy
 * clipboard both live on StartViewModel.Current. Saving sends the current pairs together with
 * those removed since loading, then asks the list parent to reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CODE.Framework.Core.Utilities;
using CODE.Framework.Wpf.Mvvm;
using CODE.Framework.Services.Client;
using CalriRen.Services.Contracts;
using CalriRen.WPF.Models.Clients;
using CalriRen.WPF.Models.FrequencyPair;
using CalriRen.WPF.Models.Home;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Properties;
using GongSolutions.Wpf.DragDrop;

namespace CalriRen.WPF.Models.ProtocolBank
{
    /// <summary>
    /// Implements IDropTarget so the pair grid can reorder rows by drag and drop through DragOver
    /// and Drop.
    /// </summary>
    public class ProtocolBankEditViewModel : BaseEditViewModel, IDropTarget
    {
        /// <summary>
        /// Used to create new Protocol
        /// </summary>
        public ProtocolBankEditViewModel()
        {
        }

        /// <summary>
        /// Used for selecting Protocol to add to client Protocol
        /// </summary>
        /// <param name="parent"></param>
        public ProtocolBankEditViewModel(ClientProgramProtocolListViewModel parent)
        {
            // Only this constructor sets the client parent, which IsSelect consults. It does not
            // call BaseLoad, so no actions are built for this instance.
            _clientProtocolParent = parent;
        }

        public ProtocolBankEditViewModel(ProtocolBankListViewModel parent, int id, string nextCode)
        {
            // A negative id means a new protocol that takes nextCode; the ProtocolCode setter then
            // also builds the "Add Protocol" title.
            if (id < 0)
            {
                ProtocolCode = nextCode;
            }
            else
            {
                FormTitle = "Edit Protocol";
            }
            // An id of 0 takes neither path in BaseLoad: it gets the edit title, but nothing is
            // fetched.
            BaseLoad(parent, id);
        }

        /// <summary>
        /// Builds a copy of protocolToClone under a new code. The source's pairs are fetched from
        /// the service, because only the protocol's own fields are mapped from protocolToClone.
        /// </summary>
        public ProtocolBankEditViewModel(ProtocolBankListViewModel parent, ProtocolBankEditViewModel protocolToClone, string nextCode)
        {
            // The first lambda runs in the background and only talks to the service; the second
            // runs afterwards with its result and touches the view model.
            AsyncWorker.Execute(() =>
            {
                GetFrequencyPairsByProtocolIDResponse response = null;
                var request = new GetFrequencyPairsByProtocolIDRequest
                {
                    ProtocolID = protocolToClone.ID,
                };
                // If the call leaves response null, the next statement replaces it with a failure
                // response, so the callback always gets a Success flag and a message.
                ServiceClient.Call<ICalriRenService>(s => response = s.GetFrequencyPairsByProtocolID(request));
                response = response ?? new GetFrequencyPairsByProtocolIDResponse
                {
                    Success = false,
                    FailureInformation = "Unable to communicate with the service.",
                };
                // The Select is lazy, so the FrequencyPairViewModel objects are only built when
                // Frequencies.AddRange enumerates them in the callback. Each copy gets ID and
                // ProtocolID -1 and Edited true, so the service treats it as a new pair of the new
                // protocol.
                return new
                {
                    response.Success,
                    response.FailureInformation,
                    Frequencies = response.FrequencyPairs.OrderBy(w => w.Sequence).Select(x =>
                        new FrequencyPairViewModel
                        {
                            ID = -1,
                            Ctop = x.Ctop,
                            Current = x.Current,
                            DateCreated = x.DateCreated,
                            DateModified = x.DateModified,
                            Deleted = false,
                            Duration = x.Duration,
                            Edited = true,
                            Frequency1 = x.Frequency1,
                            Frequency2 = x.Frequency2,
                            IsSelected = false,
                            Polarity = x.Polarity,
                            ProtocolID = -1,
                            Sequence = x.Sequence,
                            Waveshape = x.Waveshape,
                        })
                };
            }, response =>
            {
                // When the source itself is unsaved (ID -1), nothing is copied, and the form opens
                // like a new protocol.
                if (protocolToClone.ID != -1)
                {
                    Mapper.Map(protocolToClone, this);
                    // Gives the copy a name distinct from the source's.
                    ProtocolName = Utilities.UniqueProtocolName(ProtocolName);
                    // ID is reset after the mapping, because Mapper.Map copies the source's ID
                    // along with its other fields.
                    ID = -1;
                    ClonedFromID = protocolToClone.ID;
                    ProtocolCode = nextCode;
                    // A failed pair fetch still leaves the protocol fields copied; only the pairs
                    // are missing.
                    if (!response.Success)
                        Controller.Message(response.FailureInformation);
                    else
                    {
                        Frequencies.AddRange(response.Frequencies);
                        NotifyChanged("Frequencies");
                    }
                }
                // Runs in the callback rather than in the constructor body, so BaseLoad's
                // HasChanges check sees the ClonedFromID set above.
                BaseLoad(parent, -1);
            });
        }

        /// <summary>
        /// Shared setup for the list-parent constructors: stores the parent for the reload after
        /// save, builds the actions, and starts the fetch of an existing protocol.
        /// </summary>
        private void BaseLoad(ProtocolBankListViewModel parent, int id)
        {
            _parent = parent;
            if (id < 0)
            {
                // IsStandard is forced false so a new or cloned protocol is always editable; its
                // setter also resets DragDropText.
                ID = -1;
                IsStandard = false;
            }
            else
            {
                FormTitle = "Edit Protocol";
            }
            // Runs before GetProtocol, whose callback calls AddActions again once the loaded
            // IsStandard is known.
            AddActions();
            DefaultColor =
                new SolidColorBrush(StartViewModel.Current.ThemeColors
                    .BackgroundBrush4);
            // GetProtocol returns at once and fills the form later, so the state set below can be
            // overwritten when the load finishes.
            if (id > 0)
            {
                GetProtocol(id);
            }

            // ClonedFromID starts at 0, so this is true for new and cloned forms, letting Save run
            // at once; a loaded protocol's GetProtocol callback sets it back to false.
            HasChanges = ClonedFromID != -1;
        }

        /// <summary>
        /// Only new protocols (ID -1) get a live title. For example, code "P12" and name "Sleep"
        /// give "Add Protocol: P12 - Sleep", an empty code gives "Add Protocol: Sleep", and both
        /// empty give "Add Protocol".
        /// </summary>
        private void UpdateFormTitle()
        {
            if (ID == -1)
            {
                string titleSuffix = string.Empty;
                if (!ProtocolCode.IsNullOrWhiteSpace())
                {
                    titleSuffix = $": {ProtocolCode}";
                }
                if (!ProtocolName.IsNullOrWhiteSpace())
                {
                    if (titleSuffix.IsNullOrWhiteSpace())
                    {
                        titleSuffix = $": {ProtocolName}";
                    }
                    else
                    {
                        titleSuffix = $": {ProtocolCode} - {ProtocolName}";
                    }
                }
                FormTitle = $"Add Protocol{titleSuffix}";
            }
        }

        /// <summary>
        /// The Move commands are not in Actions, so they are refreshed here by hand. The null
        /// checks cover the time before AddActions creates them, and standard protocols, which
        /// never create them.
        /// </summary>
        protected override void Invalidate()
        {
            MoveUp?.InvalidateCanExecute();
            MoveDown?.InvalidateCanExecute();
            base.Invalidate();
        }

        /// <summary>
        /// Carries the CallerMemberName attribute so that NotifyChanged() calls in this class's
        /// setters pass their own property name.
        /// </summary>
        protected override void NotifyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.NotifyChanged(propertyName);
        }

        /// <summary>
        /// MoveUp, MoveDown and SetAll are created only by AddActions for a non-standard protocol
        /// and are bound outside the Actions list.
        /// </summary>
        public IViewAction MoveUp { get; set; }
        public IViewAction MoveDown { get; set; }
        public IViewAction SetAll { get; set; }

        /// <summary>
        /// Creates the list of custom actions which are displayed to the user when the form is active.
        /// </summary>
        private void AddActions()
        {
            // Rebuilt from scratch because the set of actions depends on IsStandard, which may
            // change once a loaded protocol arrives.
            Actions.Clear();
            // A standard protocol shows this action as "View" with a preview icon, so the pair
            // form still opens, but read-only.
            Actions.Add(new ViewAction(IsStandard ? "View" : "Edit", false, (a, o) => DoEdit(), (a, o) => SelectedFrequency != null, id: "Edit", standardIcon: IsStandard ? StandardIcons.Preview : StandardIcons.Edit));
            //Copy
            Actions.Add(new ViewAction("Copy", false, (a, o) => DoCopy(), standardIcon: StandardIcons.Copy));
            //Paste
            Actions.Add(new ViewAction("Paste", false, (a, o) => DoPaste(), (a, o) => CanPaste(), standardIcon: StandardIcons.Paste));
            Actions.Add(new ViewAction("Close", false, (a, o) => DoCancel(), standardIcon: StandardIcons.Close));
            // The Insert indices depend on the four actions above. Edit, Copy, Paste, Close
            // becomes Add, Edit, Copy, Paste, Close; then Add, Edit, Delete, Copy, Paste, Close;
            // then Add, Edit, Delete, Copy, Paste, Save, Close.
            if (!IsStandard)
            {
                // Add is enabled only while the pair count is below
                // StartViewModel.Current.MaxFrequencyPairs.
                Actions.Insert(0, new ViewAction("Add", false, (a, o) => DoAdd(), (a, o) => !IsStandard && StartViewModel.Current.MaxFrequencyPairs > Frequencies.Count, id: "Add", standardIcon: StandardIcons.Add));
                Actions.Insert(2, new ViewAction("Delete", false, (a, o) => DoDelete(), (a, o) => SelectedFrequency != null && !IsStandard, id: "Delete", standardIcon: StandardIcons.Delete));
                Actions.Insert(5, new ViewAction("Save", false, (a, o) => DoSave(), (a, o) => HasChanges && !IsStandard, standardIcon: StandardIcons.Save));
                MoveUp = new ViewAction("Move Up", false, (a, o) => DoMove(true));
                MoveDown = new ViewAction("Move Down", false, (a, o) => DoMove(false));
                SetAll = new ViewAction("Set All", false, (a, o) => DoSetAll(), id: "SetAll");
            }
        }
        
        /// <summary>
        /// Moves the selected pair one place, assuming Sequence is 1-based and equal to the pair's
        /// position plus one, so that Frequencies[sequence - 1] is the selected pair itself.
        /// </summary>
        private void DoMove(bool up)
        {
            if (SelectedFrequency != null)
            {
                var sequence = SelectedFrequency.Sequence;
                // With sequence 3, old is Frequencies[2], the selected pair; it is removed and
                // inserted at index 1 to move up, or at index 3 to move down.
                var old = Frequencies[sequence - 1];
                if (up)
                {
                    // The first pair cannot move up; the beep is the only response.
                    if (sequence == 1)
                    {
                        SystemSounds.Beep.Play();
                        return;
                    }
                    Frequencies.Remove(SelectedFrequency);
                    Frequencies.Insert((sequence - 1) - 1, old);
                }
                else
                {
                    // The last pair (Sequence equal to Count) cannot move down.
                    if (Frequencies.Count <= sequence)
                    {
                        SystemSounds.Beep.Play();
                        return;
                    }
                    Frequencies.Remove(SelectedFrequency);
                    Frequencies.Insert((sequence + 1) - 1, old);
                }
                // Renumbers every pair from its new position and marks it Edited, so both swapped
                // pairs are saved with new Sequence values.
                Resequence();
                NotifyChanged("Frequencies");
                HasChanges = true;
                // Reselects the moved pair, because Resequence replaced the collection the grid is
                // bound to.
                SelectedFrequency = old;
            }
        }

        /// <summary>
        /// Opens the "Set All" form, passing this instance as its parent.
        /// </summary>
        private void DoSetAll()
        {
            Controller.Action("FrequencyPair", "FrequencyPairSetAll",
                new { Parent = this }, null, true);
        }

        /// <summary>
        /// Only checks that at least one slot is free; DoPaste checks whether the whole clipboard
        /// fits.
        /// </summary>
        private bool CanPaste()
        {
            return StartViewModel.Current.CopiedFrequencyPairs.Count > 0 &&
                   StartViewModel.Current.MaxFrequencyPairs > Frequencies.Count && !IsStandard;
        }

        private void DoPaste()
        {
            // Refuses the whole paste if it would pass the limit. For example, with a limit of 50,
            // 45 pairs and 6 copied, 50 - 51 = -1, so nothing is pasted.
            if (StartViewModel.Current.MaxFrequencyPairs - (Frequencies.Count + StartViewModel.Current.CopiedFrequencyPairs.Count) < 0)
            {
                Controller.Message($"Unable to paste Frequencies, as will go over the {StartViewModel.Current.MaxFrequencyPairs} max Frequency count.", "Frequency Pair Limit", MessageBoxButtons.OK, MessageBoxImages.Information);
                return;
            }
            // Pasted pairs are numbered on from the highest existing Sequence (0 for an empty
            // list), so they append in clipboard order.
            var max = Frequencies.Count < 1 ? 0 : Frequencies.Max(s => s.Sequence);
            foreach (var fpvm in StartViewModel.Current.CopiedFrequencyPairs)
            {
                var frequency = new FrequencyPairViewModel();
                Mapper.Map(fpvm, frequency);
                // Each pasted pair becomes a new, unsaved pair of this protocol, flagged Edited so
                // the save includes it.
                frequency.ID = -1;
                frequency.ProtocolID = ID;
                frequency.Sequence = ++max;
                frequency.IsSelected = false;
                frequency.Edited = true;
                Frequencies.Add(frequency);
            }
            // Duration is computed from FrequencyPairInformation objects, so the view models are
            // mapped to that type first.
            var tempFrequencies = new List<FrequencyPairInformation>();
            foreach (var frequencyPair in Frequencies)
            {
                var map = new FrequencyPairInformation();
                Mapper.Map(frequencyPair, map);
                tempFrequencies.Add(map);
            }
            Duration = Utilities.HourMinuteFormat(Utilities.GetProtocolDuration(tempFrequencies));
            HasChanges = true;
            InvalidateAllActions();
            NotifySelectedFrequencyPairCount();
        }
        /// <summary>
        /// Puts the checked pairs on the shared clipboard and clears every check box.
        /// </summary>
        private void DoCopy()
        {
            var copyItems = new List<FrequencyPairViewModel>();
            var tempObservable = new ObservableCollection<FrequencyPairViewModel>();
            foreach (var fvm in Frequencies)
            {
                if (fvm.IsSelected)
                {
                    // Unchecks each copied pair right away, so the clipboard holds pairs that are
                    // not marked selected.
                    fvm.IsSelected = false;
                    copyItems.Add(fvm);
                }

                tempObservable.Add(fvm);
            }

            // The SelectAll setter also sets IsSelected false on every pair and updates the header
            // check box.
            SelectAll = false;

            if (copyItems.Any())
            {
                StartViewModel.Current.CopyFrequencyPairsToClipboard(copyItems);
                // Paste depends on the clipboard, so its enabled state is refreshed at once,
                // before any other change triggers it.
                Actions["Paste"].InvalidateCanExecute();
            }
            else
                Controller.Message("No items selected for copy.", Resources.MessageHeader_CopyError);
            // Holds the same pairs in a new collection; assigning it raises the Frequencies change
            // notice, so the grid rebinds and shows the cleared check boxes.
            Frequencies = tempObservable;
        }

        /// <summary>
        /// Method used to handle the Add FrequencyPair Action
        /// </summary>
        private void DoAdd()
        {
            // Stops before opening the pair form when the list is already at its limit.
            if (Frequencies.Count >= StartViewModel.Current.MaxFrequencyPairs)
            {
                Controller.Message($"Unable to add a Frequency, due to the {StartViewModel.Current.MaxFrequencyPairs} max Frequency limit.", "Frequency Pair Limit", MessageBoxButtons.OK, MessageBoxImages.Information);
                return;
            }
            // Finds the highest Sequence by scanning, not by position, and passes it as
            // MaxSequence; an empty list passes 0.
            var maxSequenceItem = Frequencies.Count > 0 ? Frequencies.Aggregate((highest, next) => highest.Sequence > next.Sequence ? highest : next) : null;
            var max = maxSequenceItem?.Sequence ?? 0;
            Controller.Action("FrequencyPair", "FrequencyPairEdit", new { ProtocolViewModel = this, FrequencyPairViewModel = new FrequencyPairViewModel(), MaxSequence = max }, null, true);
        }

        /// <summary>
        /// Method used to handle the Edit FrequencyPair Action
        /// </summary>
        private void DoEdit()
        {
            if (SelectedFrequency == null)
                return;

            // An existing pair is passed with MaxSequence -1, unlike DoAdd, which passes the
            // highest current Sequence.
            Controller.Action("FrequencyPair", "FrequencyPairEdit", new { ProtocolViewModel = this, FrequencyPairViewModel = SelectedFrequency, MaxSequence = -1 }, null, true);
        }

        /// <summary>
        /// Method used to handle the Save Protocol Action
        /// </summary>
        private void DoSave()
        {
            // Validate shows its own message on failure, so a failed check just stops here.
            if (Validate())
                SaveProtocolData();
        }

        /// <summary>
        /// Method used to handle the Delete FrequencyPair Action
        /// </summary>
        private void DoDelete()
        {
            if (SelectedFrequency == null)
                return;
            // Checked pairs are deleted as a group; with none checked, the highlighted pair is
            // deleted alone.
            var selectedItems = Frequencies.Where(x => x.IsSelected).ToList();
            string message;
            if (selectedItems.Count == 0 && SelectedFrequency != null)
            {
                selectedItems.Add(SelectedFrequency);
            }
            // Only the wording of the prompt depends on how many pairs are removed.
            if (selectedItems.Count == 1)
            {
                message = "Are you sure you want to remove this frequency pair?";
            }
            else
            {
                message = "Are you sure you want to remove these frequency pairs?";
            }
            // Nothing changes until the user answers; the removal runs in the callback and only on
            // Yes.
            Controller.Message(message, Resources.MessageHeader_DeleteFrequency,
                MessageBoxButtons.YesNo, MessageBoxImages.Information,
                callback: x =>
                {
                    if (x?.ModelMessageBox != null)
                    {
                        if (x.ModelMessageBox.Result == MessageBoxResults.Yes)
                        {
                            List<FrequencyPairInformation> tempFrequencies;
                            foreach (var fpvm in selectedItems)
                            {
                                var map = new FrequencyPairInformation();
                                Mapper.Map(fpvm, map);
                                map.Deleted = true;
                                // Each removed pair is kept as a copy marked Deleted, so
                                // SaveProtocolData can send it to the service, which removes it
                                // from storage.
                                _forDelete.Add(map);
                                Frequencies.Remove(fpvm);
                            }
                            // Clears the selection before renumbering, because the selected pair
                            // may be one of those just removed.
                            SelectedFrequency = null;
                            // Closes the gaps left in the numbering, e.g. deleting pair 2 of 1, 2,
                            // 3 renumbers the old 3 as 2.
                            Resequence();
                            tempFrequencies = new List<FrequencyPairInformation>();
                            foreach (var frequencyPair in Frequencies)
                            {
                                var map = new FrequencyPairInformation();
                                Mapper.Map(frequencyPair, map);
                                tempFrequencies.Add(map);
                            }
                            Duration = Utilities.HourMinuteFormat(Utilities.GetProtocolDuration(tempFrequencies));
                            NotifySelectedFrequencyPairCount();
                            HasChanges = true;
                            InvalidateAllActions();
                        }
                    }
                });
        }

        /// <summary>
        /// Method used to handle the Cancel Action
        /// </summary>
        private void DoCancel()
        {
            // With no unsaved changes, the form closes at once; otherwise the user is asked first.
            if (HasChanges)
            {
                Controller.Message("Data has changed. Save changes?", Resources.MessageHeader_SaveChanges,
                    MessageBoxButtons.YesNo, MessageBoxImages.Information,
                    callback: x =>
                    {
                        // Without a message box result, or with the box closed unanswered
                        // (Cancel), nothing happens and the form stays open.
                        if (x?.ModelMessageBox != null)
                        {
                            // Yes saves, and a valid, successful save closes the form; No closes
                            // it without saving.
                            if (x.ModelMessageBox.Result == MessageBoxResults.Yes)
                                DoSave();
                            else if (x.ModelMessageBox.Result == MessageBoxResults.No)
                            {
                                // Clears the shared flag that an edit page is open before the form
                                // closes.
                                StartViewModel.Current.EditPageOpen = false;
                                DoClose(this);
                            }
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
        /// Called to add a new frequency pair or update an already added frequency pair
        /// </summary>
        /// <param name="frequencyPairVM">the frequency pair to be added or updated</param>
        public void AddFrequencyPair(FrequencyPairEditViewModel frequencyPairVM)
        {
            // Rechecks the limit for a new pair (an unsaved ID with no pair at its Sequence),
            // because pairs may have been added while the edit form was open. An edited pair
            // replaces its own entry, so the limit does not apply to it.
            if (Frequencies.Count >= StartViewModel.Current.MaxFrequencyPairs && frequencyPairVM?.ID == -1 &&
                Frequencies.All(y => y.Sequence != frequencyPairVM.Sequence))
            {//protect against race condition.
                return;
            }
            // A null argument skips the update, but the count notices below still fire.
            if (frequencyPairVM != null)
            {
                FrequencyPairViewModel frequencyPairViewModel = null;
                // An unsaved pair has no ID to match on, so its Sequence is used to find it.
                var existing =
                    Frequencies.Where(y => y.Sequence == frequencyPairVM.Sequence).FirstOrDefault();

                // ID -1 with no pair at that Sequence is a brand-new pair.
                if (existing == null && frequencyPairVM.ID == -1)
                {
                    frequencyPairViewModel = new FrequencyPairViewModel();
                }
                else if (frequencyPairVM.ID == -1 && existing != null)
                {
                    // ID -1 with a pair already at that Sequence is an unsaved pair being edited
                    // again. It is removed and added back after the mapping below.
                    frequencyPairViewModel = existing;
                    Frequencies.Remove(frequencyPairViewModel);
                }
                else if (frequencyPairVM.ID > 0)
                {
                    // A saved pair is matched by ID and likewise removed and added back after the
                    // mapping.
                    frequencyPairViewModel =
                        Frequencies.Where(x => x.ID == frequencyPairVM.ID).FirstOrDefault();
                    Frequencies.Remove(frequencyPairViewModel);
                }
                // A null result means no case matched, e.g. ID 0, or a positive ID not in the
                // list; the failure is logged and the user told.
                if (frequencyPairViewModel != null)
                {
                    Mapper.Map(frequencyPairVM, frequencyPairViewModel);

                    Frequencies.Add(frequencyPairViewModel);
                    HasChanges = true;
                }
                else
                {
                    LoggingMediator.Log("Failed to add Frequency Pair.", LogEventType.Error);
                    Controller.Message("Unable to save Frequency Pair.", Resources.MessageHeader_SaveError);
                }
                // The Add at the end placed the pair last; sorting by Sequence puts it back in
                // place, and the new collection raises the change notice.
                Frequencies = new ObservableCollection<FrequencyPairViewModel>(Frequencies.OrderBy(x => x.Sequence));
                var pairs = new List<FrequencyPairInformation>();
                foreach (var frequencyPair in Frequencies)
                {
                    var map = new FrequencyPairInformation();
                    Mapper.Map(frequencyPair, map);
                    pairs.Add(map);
                }
                Duration = Utilities.HourMinuteFormat(Utilities.GetProtocolDuration(pairs));
                InvalidateAllActions();
            }
            NotifySelectedFrequencyPairCount();
        }

        /// <summary>
        /// Updates all the frequency pairs with the passed in parameters
        /// </summary>
        /// <param name="waveShape">an enum of what waveshape to set the frequency pair to, type: WaveShape</param>
        /// <param name="frequency1">the first frequency</param>
        /// <param name="frequency2">the second frequency</param>
        /// <param name="current">the current</param>
        /// <param name="duration">the duration</param>
        /// <param name="polarity">an enum of the polarity to set all frequency pairs to, type: Polarity</param>
        public void UpdateAllFrequencyPairs(int waveShape, decimal frequency1, decimal frequency2, int current, int duration, int polarity)
        {
            // A negative argument keeps a field's current value. For example, waveShape -1 with
            // current 5 changes only Current on every pair.
            foreach (var fvm in Frequencies)
            {
                // waveShape and polarity arrive as int, so they are cast to their enum types only
                // when they are used.
                fvm.Waveshape = waveShape < 0 ? fvm.Waveshape : (WaveShape)waveShape;
                fvm.Frequency1 = frequency1 < 0 ? fvm.Frequency1 : frequency1;
                fvm.Frequency2 = frequency2 < 0 ? fvm.Frequency2 : frequency2;
                fvm.Current = current < 0 ? fvm.Current : current;
                fvm.Duration = duration < 0 ? fvm.Duration : duration;
                fvm.Polarity = polarity < 0 ? fvm.Polarity : (Polarity)polarity;
                // The service stores only pairs flagged Edited.
                fvm.Edited = true;
            }
            // Duration is not recomputed here, even when a new duration is applied to every pair.
            HasChanges = true;
        }

        /// <summary>
        /// Gets the Protocol details from the service and updates the view.
        /// </summary>
        private void GetProtocol(int id)
        {
            // Fills the form from the service. The trailing this argument is passed to
            // AsyncWorker.Execute along with the two lambdas.
            AsyncWorker.Execute(() =>
            {
                GetProtocolResponse response = null;
                var request = new GetProtocolRequest
                {
                    ID = id
                };
                ServiceClient.Call<ICalriRenService>(s => response = s.GetProtocol(request));

                // A missing response becomes a failure response, so the callback shows an error
                // instead of reading null.
                response = response ?? new GetProtocolResponse
                {
                    Success = false,
                    FailureInformation = "Unable to communicate with the service."
                };
                return response;
            }, response =>
            {
                // On failure the form keeps the state set in BaseLoad, with no pairs loaded.
                if (!response.Success)
                {
                    Controller.Message(response.FailureInformation, Resources.MessageHeader_ServiceError);
                    return;
                }
                // Copies the protocol fields first, so the setters run before the form title,
                // Duration and HasChanges are set below.
                Mapper.Map(response.Protocol, this);
                var tempFrequencies = new List<FrequencyPairViewModel>();
                // Pairs are shown in Sequence order, whatever order the service returns them in.
                foreach (var frequencyPair in response.Protocol.FrequencyPairs.OrderBy(x => x.Sequence))
                {
                    var map = new FrequencyPairViewModel();
                    Mapper.Map(frequencyPair, map);
                    tempFrequencies.Add(map);
                }
                Frequencies = new ObservableCollection<FrequencyPairViewModel>(tempFrequencies);
                FormTitle = $"Edit: {ProtocolCode} - {ProtocolName}";
                Duration = Utilities.HourMinuteFormat(Utilities.GetProtocolDuration(response.Protocol.FrequencyPairs));
                // Reset after the mapped setters have run, so a freshly loaded protocol starts
                // unchanged.
                HasChanges = false;
                // Rebuilds the actions now that IsStandard is known; a standard protocol loses
                // Add, Delete, Save and the Move commands.
                AddActions();
                NotifySelectedFrequencyPairCount();
                Invalidate();
            }, this);
        }

        /// <summary>
        /// Notifies the view Components of changed Select Frequency Pair Count
        /// </summary>
        private void NotifySelectedFrequencyPairCount()
        {
            // These properties are computed from Frequencies and the limit, so they must be
            // notified by hand after the list changes.
            NotifyChanged("SelectedFrequencyPairsCount");
            NotifyChanged("IsSelectedFrequencyPairsFull");
            NotifyChanged("SelectedFrequencyPairsFullToolTip");
            NotifyChanged("SelectedFrequencyPairsMaxSelect");
        }

        /// <summary>
        /// Initiates save form data. Sends a call to the service
        /// </summary>
        private void SaveProtocolData()
        {
            // Maps this view model and its pairs into a SaveProtocolRequest in the background and
            // sends it to the service.
            AsyncWorker.Execute(() =>
            {
                SaveProtocolResponse response = null;
                var request = new SaveProtocolRequest();
                Mapper.Map(this, request.Protocol);

                var frequencies = new List<FrequencyPairInformation>();
                foreach (var vm in Frequencies)
                {
                    var map = new FrequencyPairInformation();
                    Mapper.Map(vm, map);
                    frequencies.Add(map);
                }

                // The service receives every current pair plus those removed since loading, which
                // are marked Deleted.
                request.Protocol.FrequencyPairs = new List<FrequencyPairInformation>(frequencies.Union(_forDelete));

                ServiceClient.Call<ICalriRenService>(s => response = s.SaveProtocol(request));

                return response;
            }, response =>
            {
                // The edit-page flag is cleared only on success; HandleSaveResponse handles both
                // outcomes, including a null response.
                if (response != null && response.Success)
                {
                    StartViewModel.Current.EditPageOpen = false;
                }
                HandleSaveResponse(response);
                // The list is reloaded after every save attempt, successful or not.
                _parent.GetProtocols();
            }, this);
        }

        /// <summary>
        /// Checks for Protocol Character issues
        /// </summary>
        /// <returns>True if the input is valid and the save may proceed</returns>
        private bool Validate()
        {
            //Check for Protocol Name issues.
            if (!ProtocolName.ValidProtocolName())
            {
                // The red border stays until ProtocolName is changed, because its setter resets
                // the border to DefaultColor.
                ProtocolNameBorder = Brushes.Red;
                Controller.Message("Protocol Names cannot be empty or contain the following characters:" + Environment.NewLine + Utilities.InvalidProtocolCharacters(), "Invalid input");
                return false;
            }
            // A protocol must have at least one pair to be saved.
            if (Frequencies.Count == 0)
            {
                Controller.Message("You cannot save an empty Protocol. Please add at least one (1) Frequency Pair.", "Message");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Resequences all of the frequencies.
        /// </summary>
        private void Resequence()
        {
            // Gives the pairs consecutive numbers 1, 2, 3, … in list order and marks each
            // renumbered pair Edited so the save sends it.
            int count = 1;
            foreach (var frequency in Frequencies)
            {
                // A pair flagged Deleted keeps its old Sequence and does not use up a number.
                if (frequency.Deleted)
                {
                    continue;
                }
                frequency.Sequence = count++;
                frequency.Edited = true;
            }
            // Rewraps the same pairs in a new collection so the setter raises the change notice
            // and the grid shows the new numbers.
            Frequencies = new ObservableCollection<FrequencyPairViewModel>(Frequencies);
        }
        public void DragOver(IDropInfo dropInfo)
        {
            // Standard protocols leave the drop adorner and effect unset, so the pair list cannot
            // be reordered.
            if (IsStandard)
            {
                return;
            }
            // Highlights the target and shows a move cursor, since a drop reorders rows and never
            // copies them.
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.Move;
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (IsStandard)
            {
                return;
            }
            // The dragged data is cast directly to FrequencyPairViewModel, so only rows of this
            // grid are expected. For example, the row at index 1 dropped with InsertIndex 4 is
            // inserted at index 3 after it is removed.
            var insertItem = (FrequencyPairViewModel)dropInfo.Data;
            // InsertIndex counts the rows before the removal, so a pair dragged downward goes one
            // place earlier in the shortened list.
            var insertIndex = dropInfo.InsertIndex;
            var oldIndex = Frequencies.IndexOf(insertItem);
            if (oldIndex >= 0 && oldIndex < insertIndex) insertIndex--;
            Frequencies.Remove(insertItem);
            // After the removal the list is one shorter, so an insert index at or past its count
            // appends instead.
            if (Frequencies.Count <= insertIndex)
            {
                //protect against drop below last item.
                Frequencies.Add(insertItem);
            }
            else
            {
                Frequencies.Insert(insertIndex, insertItem);
            }
            // Renumbers from the new order, so the pair's Sequence matches its position again.
            Resequence();
            NotifyChanged("Frequencies");
            HasChanges = true;
            SelectedFrequency = insertItem;
        }

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

        #region PrivateMembers

        /// <summary>
        /// Null unless the client-list constructor was used; IsSelect behaves differently depending
        /// on it.
        /// </summary>
        private readonly ClientProgramProtocolListViewModel _clientProtocolParent;
        /// <summary>
        /// Replaced rather than cleared by several methods, so any reference held to the old
        /// collection goes stale.
        /// </summary>
        private ObservableCollection<FrequencyPairViewModel> _frequencies = new ObservableCollection<FrequencyPairViewModel>();
        private FrequencyPairViewModel _selectedFrequency;
        /// <summary>
        /// Replaced by BaseLoad with a brush from the theme's background colors.
        /// </summary>
        private Brush _defaultColor = Brushes.Black;
        private Brush _protocolNameBorder = Brushes.Black;
        private ProtocolBankListViewModel _parent;
        /// <summary>
        /// Pairs removed since the form opened, each flagged Deleted, sent along with every save.
        /// </summary>
        private readonly List<FrequencyPairInformation> _forDelete = new List<FrequencyPairInformation>();
        #endregion

        #region ViewModel Members

        /// <summary>
        /// The list of Frequencies created
        /// </summary>
        public ObservableCollection<FrequencyPairViewModel> Frequencies
        {
            get => _frequencies;
            set
            {
                _frequencies = value;
                // Only replacing the collection raises this notice; adds and removes rely on the
                // collection's own events.
                NotifyChanged();
            }
        }
        /// <summary>
        /// Currently selected FrequencyPair
        /// </summary>
        public FrequencyPairViewModel SelectedFrequency
        {
            get => _selectedFrequency;
            set
            {
                _selectedFrequency = value;
                NotifyChanged();
                // Refreshes the commands whose enabled state depends on a selection, such as Edit,
                // Delete and the Move commands.
                Invalidate();
            }
        }

        /// <summary>
        /// Default color for use in the view
        /// </summary>
        public Brush DefaultColor
        {
            get => _defaultColor;
            set
            {
                _defaultColor = value;
                NotifyChanged();
                // A new default color also resets the name border, clearing any red set by
                // Validate.
                ProtocolNameBorder = value;
            }
        }

        /// <summary>
        /// Border color of the Protocol Name input
        /// </summary>
        public Brush ProtocolNameBorder
        {
            get => _protocolNameBorder;
            set
            {
                _protocolNameBorder = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Gets the Count of Frequency Pairs amount
        /// </summary>
        public int SelectedFrequencyPairsCount => Frequencies.Count;

        /// <summary>
        /// This determines if Frequency Pairs count is at maximum amount
        /// </summary>
        public bool IsSelectedFrequencyPairsFull => StartViewModel.Current.MaxFrequencyPairs == Frequencies.Count;

        /// <summary>
        /// Tool tip for view if Protocol Frequency Pairs are at max
        /// </summary>
        public string SelectedFrequencyPairsFullToolTip =>
            $"Unable to add another Frequency Pair, due to the {StartViewModel.Current.MaxFrequencyPairs} max Frequency Pair limit.";

        /// <summary>
        /// Max Frequency Pair Amount to Select for Protocol
        /// </summary>
        public string SelectedFrequencyPairsMaxSelect => $"/{StartViewModel.Current.MaxFrequencyPairs}";

        public int ID
        {
            get => _id;
            set
            {
                _id = value;
                NotifyChanged();
            }
        }

        public string ProtocolCode
        {
            get => _protocolCode;
            set
            {
                _protocolCode = value;
                FieldHasChanged();
                UpdateFormTitle();
            }
        }

        public string ProtocolName
        {
            get => _protocolName;
            set
            {
                var newValue = value;
                // Names longer than 16 characters keep only their first 16; for example, a
                // 20-character name is cut to 16, while a 16-character one is kept whole.
                if (value.Length > 15)
                {
                    newValue = newValue.Substring(0, 16);
                }
                _protocolName = newValue;
                FieldHasChanged();
                // Editing the name clears the red error border set by Validate.
                ProtocolNameBorder = DefaultColor;
                UpdateFormTitle();
            }
        }

        public string ProtocolFullName
        {
            get => _protocolFullName;
            set
            {
                _protocolFullName = value;
                FieldHasChanged();
            }
        }

        public bool IsStandard
        {
            get => _isStandard;
            set
            {
                _isStandard = value;
                FieldHasChanged();
                Invalidate();
                // Standard protocols move the drag-and-drop modal to X = 0, instead of the usual
                // 50.
                DragDropText = value ? 0 : 50;
            }
        }

        public DateTime DateCreated
        {
            get => _dateCreated;
            set
            {
                _dateCreated = value;
                NotifyChanged();
            }
        }

        public DateTime DateModified
        {
            get => _dateModified;
            set
            {
                _dateModified = value;
                NotifyChanged();
            }
        }

        public int ClonedFromID
        {
            get => _clonedFromID;
            set
            {
                _clonedFromID = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// -1 marks an unsaved protocol; UpdateFormTitle and the clone constructor test for it.
        /// </summary>
        private int _id = -1;
        private string _protocolCode;
        /// <summary>
        /// A new protocol starts with this name until the user changes it.
        /// </summary>
        private string _protocolName = "New Protocol";
        private string _protocolFullName = string.Empty;
        private bool _isStandard = false;
        private DateTime _dateCreated;
        private DateTime _dateModified;
        /// <summary>
        /// Starts at 0 rather than -1, which makes BaseLoad set HasChanges to true for new and
        /// cloned forms.
        /// </summary>
        private int _clonedFromID;

        private bool _isSelect;

        public bool IsSelect
        {
            get => _isSelect;
            set
            {
                // In the client protocol list, once its loading has finished, the parent decides
                // through DoSelect whether the change is allowed; a refused change keeps the old
                // value and sends no notice.
                if (_clientProtocolParent != null && !_clientProtocolParent.Loading)
                {
                    if (_clientProtocolParent.DoSelect(this))
                    {
                        _isSelect = value;
                        NotifyChanged();
                        // The parent's Add action depends on which protocols are selected, so its
                        // enabled state is refreshed after each accepted change.
                        var actionItem = _clientProtocolParent.Actions["Add"];
                        if (actionItem != null)
                        {
                            _clientProtocolParent.Actions["Add"].InvalidateCanExecute();
                        }
                    }
                }
                else
                {
                    // Outside a client list, or while it is loading, the value is set directly.
                    _isSelect = value;
                    NotifyChanged();
                }
            }
        }

        /// <summary>
        /// Shows the duration of a Protocol
        /// </summary>
        private string _duration;
        public string Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                NotifyChanged();
            }
        }
        /// <summary>
        /// variable for select all checkbox
        /// </summary>
        private bool _selectAll;
        public bool SelectAll
        {
            get => _selectAll;
            set
            {
                _selectAll = value;
                NotifyChanged();
                // Sets every pair's check box to match the header check box.
                foreach (var t in Frequencies)
                {
                    t.IsSelected = value;
                }
            }
        }
        
        /// <summary>
        /// X Coordinate for Drag and Drop Modal location
        /// </summary>
        private double _dragDropText = 50;
        public double DragDropText
        {
            get => _dragDropText;
            set
            {
                _dragDropText = value;
                NotifyChanged();
            }
        }
        #endregion
        private bool _enabled = true;
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                NotifyChanged();
            }
        }
    }
}
