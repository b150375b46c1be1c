/*
 * Loads one client protocol into bindable properties and a Frequencies list of pair rows sorted by
 * Sequence. The user can then add, edit, delete, copy, paste, reorder and bulk-set pairs before
 * saving. The pair edit and Set All dialogs are opened through Controller.Action with this model
 * as Parent, and AddFrequencyPair and UpdateAllFrequencyPairs are the public methods that merge a
 * pair edit or bulk values into the list. Pair changes set HasChanges, which enables Save; those
 * that change which pairs exist also re-total Duration and re-evaluate the actions. Stored pairs
 * removed from the list wait in _forDelete until DoSave sends them with Deleted set, while the
 * pair limit and the copied-pair clipboard are shared through StartViewModel.Current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Runtime.CompilerServices;
using CODE.Framework.Core.Utilities;
using CODE.Framework.Services.Client;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Models.Home;
using CalriRen.WPF.Properties;
using CalriRen.WPF.Utility;

namespace CalriRen.WPF.Models.Clients
{
    /// <summary>
    /// Edits one protocol of a client's program and its frequency pairs, as ProtocolBankEditViewModel
    /// does for a bank protocol. Save stores the protocol with SaveClientProtocol and asks the client
    /// program to reload.
    /// </summary>
    public class ClientProgramEditViewModel : BaseEditViewModel
    {
        /// <summary>
        /// Client program view that is told to reload after each save response is handled.
        /// </summary>
        private readonly ClientProgramViewModel _parent;
        /// <summary>
        /// Holds stored pairs (ID above zero) that DoDelete removed from Frequencies. DoSave
        /// appends them to the request so they go out with Deleted true.
        /// </summary>
        private readonly List<ClientProtocolFrequencyPairViewModel> _forDelete = new List<ClientProtocolFrequencyPairViewModel>();
        private ObservableCollection<ClientProtocolFrequencyPairViewModel> _frequencies = new ObservableCollection<ClientProtocolFrequencyPairViewModel>();
        private ClientProtocolFrequencyPairViewModel _selectedFrequency;
        private string _protocolName = string.Empty;
        private string _protocolFullName = string.Empty;
        private bool _isPrint;
        private string _instr2 = string.Empty;
        private string _note = string.Empty;
        /// <summary>
        /// Display text built by UpdateDuration from the pairs' summed Duration.
        /// </summary>
        private string _duration;
        private bool _selectAll;

        public ClientProgramEditViewModel(ClientProtocolInformation protocol, ClientProgramViewModel parent)
        {
            _parent = parent;
            // Frequencies is excluded because this property needs
            // ClientProtocolFrequencyPairViewModel rows, and those rows are built separately
            // below.
            Mapper.Map(protocol, this, new MappingOptions { ExcludedFields = new List<string> { "Frequencies" } });
            // Sorting by Sequence makes list position match Sequence, which Resequence and DoMove
            // rely on.
            Frequencies = new ObservableCollection<ClientProtocolFrequencyPairViewModel>(protocol.Frequencies.OrderBy(x => x.Sequence).Select(x =>
            {
                var pair = new ClientProtocolFrequencyPairViewModel();
                Mapper.Map(x, pair);
                return pair;
            }));
            // Set after mapping so ProtocolName already holds the loaded name.
            FormTitle = $"Edit Client Protocol: {ProtocolName}";
            UpdateDuration();
            AddActions();
            // Mapping went through the field setters, so the loaded protocol starts unchanged.
            HasChanges = false;
        }

        /// <summary>
        /// CallerMemberName lets setters call NotifyChanged() with no argument. Inside the
        /// Frequencies setter, for example, the name passed is "Frequencies".
        /// </summary>
        protected override void NotifyChanged([CallerMemberName] string propertyName = "") => base.NotifyChanged(propertyName);

        /// <summary>
        /// These three actions are not added to Actions, so they are reachable only through these
        /// properties.
        /// </summary>
        public IViewAction MoveUp { get; set; }
        public IViewAction MoveDown { get; set; }
        public IViewAction SetAll { get; set; }

        private void AddActions()
        {
            // Add is enabled only while the pair count is below MaxFrequencyPairs. The check is
            // re-read when InvalidateAllActions runs, as UpdateDuration does after list changes.
            Actions.Add(new ViewAction("Add", false, (a, o) => DoAdd(), (a, o) => StartViewModel.Current.MaxFrequencyPairs > Frequencies.Count, id: "Add", standardIcon: StandardIcons.Add));
            Actions.Add(new ViewAction("Edit", false, (a, o) => DoEdit(), (a, o) => SelectedFrequency != null, id: "Edit", standardIcon: StandardIcons.Edit));
            Actions.Add(new ViewAction("Delete", false, (a, o) => DoDelete(), (a, o) => SelectedFrequency != null, id: "Delete", standardIcon: StandardIcons.Delete));
            Actions.Add(new ViewAction("Copy", false, (a, o) => DoCopy(), standardIcon: StandardIcons.Copy));
            // Paste needs a non-empty clipboard and room for at least one more pair; DoPaste then
            // checks that the whole clipboard fits.
            Actions.Add(new ViewAction("Paste", false, (a, o) => DoPaste(), (a, o) => StartViewModel.Current.CopiedFrequencyPairs.Count > 0 && StartViewModel.Current.MaxFrequencyPairs > Frequencies.Count, id: "Paste", standardIcon: StandardIcons.Paste));
            Actions.Add(new ViewAction("Save", false, (a, o) => DoSave(), (a, o) => HasChanges, standardIcon: StandardIcons.Save));
            Actions.Add(new ViewAction("Close", false, (a, o) => DoCancel(), standardIcon: StandardIcons.Close));
            MoveUp = new ViewAction("Move Up", false, (a, o) => DoMove(true));
            MoveDown = new ViewAction("Move Down", false, (a, o) => DoMove(false));
            SetAll = new ViewAction("Set All", false, (a, o) => Controller.Action("Clients", "ClientProgramFrequencyPairSetAll", new { Parent = this }, null, true), id: "SetAll");
        }

        private void DoAdd()
        {
            // Repeats the Add limit check, so a call made while the list is full is refused with a
            // message.
            if (Frequencies.Count >= StartViewModel.Current.MaxFrequencyPairs)
            {
                Controller.Message($"Unable to add a Frequency, due to the {StartViewModel.Current.MaxFrequencyPairs} max Frequency limit.", "Frequency Pair Limit", MessageBoxButtons.OK, MessageBoxImages.Information);
                return;
            }
            // A new pair (ID, ProtocolID and Current at -1) goes after the highest Sequence.
            var max = Frequencies.Count > 0 ? Frequencies.Max(x => x.Sequence) : 0;
            // Sequence carries the current highest value: 5 for pairs numbered 1, 2, 5, and 0 for
            // an empty list.
            Controller.Action("Clients", "ClientProgramFrequencyPairEdit", new { Parent = this, FrequencyPair = new ClientProtocolFrequencyPairViewModel(), Sequence = max }, null, true);
        }

        private void DoEdit()
        {
            if (SelectedFrequency == null) return;
            // Passes the selected row itself as FrequencyPair, with Sequence -1 instead of the
            // highest value.
            Controller.Action("Clients", "ClientProgramFrequencyPairEdit", new { Parent = this, FrequencyPair = SelectedFrequency, Sequence = -1 }, null, true);
        }

        /// <summary>
        /// Removes the ticked pairs (or the selected one when none is ticked); stored pairs are sent
        /// with Deleted set on the next save.
        /// </summary>
        private void DoDelete()
        {
            // Delete needs a selected row even when rows are ticked. Ticked rows take precedence,
            // and the selection is used only when none is ticked.
            if (SelectedFrequency == null) return;
            var items = Frequencies.Where(x => x.IsSelected).ToList();
            if (items.Count == 0) items.Add(SelectedFrequency);
            var text = items.Count == 1 ? "Are you sure you want to remove this frequency pair?" : "Are you sure you want to remove these frequency pairs?";
            Controller.Message(text, Resources.MessageHeader_DeleteFrequency, MessageBoxButtons.YesNo, MessageBoxImages.Information, callback: x =>
            {
                // Closing the box or answering No leaves the list as it was.
                if (x?.ModelMessageBox == null || x.ModelMessageBox.Result != MessageBoxResults.Yes) return;
                foreach (var item in items)
                {
                    // Pairs that were never stored (ID -1) are simply dropped, since the service
                    // has no row to delete.
                    if (item.ID > 0)
                    {
                        item.Deleted = true;
                        _forDelete.Add(item);
                    }
                    Frequencies.Remove(item);
                }
                SelectedFrequency = null;
                // Closes the gaps left by removal: deleting the middle of 1, 2, 3 leaves 1, 2.
                Resequence();
                UpdateDuration();
                HasChanges = true;
            });
        }

        private void DoCopy()
        {
            // Ticked rows are collected before SelectAll clears every tick; reversing these two
            // lines would always find nothing to copy.
            var items = Frequencies.Where(x => x.IsSelected).ToList();
            SelectAll = false;
            if (!items.Any())
            {
                Controller.Message("No items selected for copy.", Resources.MessageHeader_CopyError);
                return;
            }
            // Copies, so later edits here do not change what was copied.
            StartViewModel.Current.CopyFrequencyPairsToClipboard(items.Select(x =>
            {
                var copy = new ClientProtocolFrequencyPairViewModel();
                Mapper.Map(x, copy);
                copy.IsSelected = false;
                return copy;
            }).ToList());
            // Re-evaluates the actions so Paste becomes enabled now that the clipboard has pairs.
            InvalidateAllActions();
        }

        private void DoPaste()
        {
            // All or nothing: with a limit of 10, 8 pairs and 3 copied, 10 - 11 = -1, so nothing
            // is pasted.
            if (StartViewModel.Current.MaxFrequencyPairs - (Frequencies.Count + StartViewModel.Current.CopiedFrequencyPairs.Count) < 0)
            {
                Controller.Message($"Unable to paste Frequencies, as will go over the {StartViewModel.Current.MaxFrequencyPairs} max Frequency count.", "Frequency Pair Limit", MessageBoxButtons.OK, MessageBoxImages.Information);
                return;
            }
            var max = Frequencies.Count > 0 ? Frequencies.Max(x => x.Sequence) : 0;
            foreach (var copied in StartViewModel.Current.CopiedFrequencyPairs)
            {
                var pair = new ClientProtocolFrequencyPairViewModel { Active = true, Mode = "Auto" };
                Mapper.Map(copied, pair);
                // ID -1 makes each pasted pair a new row, bound to this protocol and client.
                pair.ID = -1;
                pair.ProtocolID = ID;
                pair.ClientID = ClientID;
                // Numbering continues after the highest Sequence: pairs 1 to 4 plus two pasted
                // pairs gives 5 and 6.
                pair.Sequence = ++max;
                pair.IsSelected = false;
                pair.Deleted = false;
                pair.Edited = true;
                Frequencies.Add(pair);
            }
            UpdateDuration();
            HasChanges = true;
        }

        private void DoMove(bool up)
        {
            if (SelectedFrequency == null) return;
            var moved = SelectedFrequency;
            var index = Frequencies.IndexOf(moved);
            // Moving the first row up gives -1 and moving the last row down gives Count; both beep
            // and change nothing.
            var target = up ? index - 1 : index + 1;
            if (target < 0 || target >= Frequencies.Count)
            {
                SystemSounds.Beep.Play();
                return;
            }
            Frequencies.Move(index, target);
            Resequence();
            HasChanges = true;
            // The selection is set again because Resequence swaps in a new collection instance.
            SelectedFrequency = moved;
        }

        /// <summary>
        /// Adds a new pair or updates an existing one from the pair edit dialog: unsaved pairs (ID -1)
        /// are matched by Sequence, stored ones by ID.
        /// </summary>
        public void AddFrequencyPair(ClientProgramFrequencyPairEditViewModel frequencyPairVM)
        {
            if (frequencyPairVM == null) return;
            ClientProtocolFrequencyPairViewModel pair = null;
            // An unsaved pair is found by Sequence, so re-editing it updates the same row instead
            // of adding a second. If none matches and there is room, a new row is made; stored
            // pairs are matched by ID.
            if (frequencyPairVM.ID == -1)
            {
                pair = Frequencies.FirstOrDefault(x => x.Sequence == frequencyPairVM.Sequence);
                if (pair == null && Frequencies.Count < StartViewModel.Current.MaxFrequencyPairs)
                    pair = new ClientProtocolFrequencyPairViewModel();
            }
            else if (frequencyPairVM.ID > 0)
                pair = Frequencies.FirstOrDefault(x => x.ID == frequencyPairVM.ID);

            // Reached when the list is full, when the ID is 0 or below -1, or when a stored ID is
            // no longer listed.
            if (pair == null)
            {
                LoggingMediator.Log("Failed to add Client Frequency Pair.", LogEventType.Error);
                Controller.Message("Unable to save Frequency Pair.", Resources.MessageHeader_SaveError);
                return;
            }
            // Remove does nothing for a newly made row; for an existing row it avoids a duplicate
            // when the row is added back.
            Frequencies.Remove(pair);
            Mapper.Map(frequencyPairVM, pair);
            pair.Edited = true;
            Frequencies.Add(pair);
            // Re-sorting by Sequence places the row where its Sequence says, and the new
            // collection raises one change for the whole list.
            Frequencies = new ObservableCollection<ClientProtocolFrequencyPairViewModel>(Frequencies.OrderBy(x => x.Sequence));
            UpdateDuration();
            HasChanges = true;
        }

        /// <summary>
        /// Sets the given values on every pair; a negative value keeps each pair's own.
        /// </summary>
        public void UpdateAllFrequencyPairs(int waveShape, decimal frequency1, decimal frequency2, int current, int duration, int polarity)
        {
            foreach (var fvm in Frequencies)
            {
                // A negative argument keeps the pair's current value, so -1 leaves a field
                // unchanged while 0 sets it to zero. Non-negative ints are cast to the WaveShape
                // and Polarity enums.
                fvm.Waveshape = waveShape < 0 ? fvm.Waveshape : (WaveShape)waveShape;
                fvm.Frequency1 = frequency1 < 0 ? fvm.Frequency1 : frequency1;
                fvm.Frequency2 = frequency2 < 0 ? fvm.Frequency2 : frequency2;
                fvm.Current = current < 0 ? fvm.Current : current;
                fvm.Duration = duration < 0 ? fvm.Duration : duration;
                fvm.Polarity = polarity < 0 ? fvm.Polarity : (Polarity)polarity;
                // The service stores only pairs flagged Edited.
                fvm.Edited = true;
            }
            UpdateDuration();
            HasChanges = true;
        }

        private void DoSave()
        {
            // A null Instr2 is checked as empty, and ProtocolName must pass ValidProtocolName.
            if (!ProtocolName.ValidProtocolName() || !Utilities.ValidLine2(Instr2 ?? string.Empty))
            {
                Controller.Message("Protocol Names cannot be empty, and neither line may contain the following characters:" + Environment.NewLine + Utilities.InvalidProtocolCharacters(), "Invalid input");
                return;
            }
            if (Frequencies.Count == 0)
            {
                Controller.Message("You cannot save an empty Protocol. Please add at least one (1) Frequency Pair.", "Message");
                return;
            }

            // The first delegate builds the request and calls the service. Its return value is
            // handed to the second delegate, which handles the response.
            AsyncWorker.Execute(() =>
            {
                SaveClientProtocolResponse response = null;
                var request = new SaveClientProtocolRequest();
                // Frequencies is excluded here too; the pairs are copied one by one below as
                // ClientFrequencyPairInformation.
                Mapper.Map(this, request.Protocol, new MappingOptions { ExcludedFields = new List<string> { "Frequencies" } });
                request.Protocol.Edited = true;
                // Live pairs come first, followed by the removed stored pairs that have Deleted
                // set.
                foreach (var fp in Frequencies.Concat(_forDelete))
                {
                    var pair = new ClientFrequencyPairInformation();
                    Mapper.Map(fp, pair);
                    request.Protocol.Frequencies.Add(pair);
                }
                ServiceClient.Call<ICalriRenService>(s => response = s.SaveClientProtocol(request));
                return response;
            }, response =>
            {
                HandleSaveResponse(response);
                // A reload is requested after HandleSaveResponse, whatever the response holds.
                _parent.RequestReload();
            }, this);
        }

        private void DoCancel()
        {
            // With no changes, the editor closes without asking.
            if (!HasChanges)
            {
                DoClose(this);
                return;
            }
            Controller.Message("Data has changed. Save changes?", Resources.MessageHeader_SaveChanges, MessageBoxButtons.YesNo, MessageBoxImages.Information, callback: x =>
            {
                // If the box returns no result, the editor stays open.
                if (x?.ModelMessageBox == null) return;
                // Yes saves, and the save closes the view once it succeeds.
                if (x.ModelMessageBox.Result == MessageBoxResults.Yes) DoSave();
                else DoClose(this);
            });
        }

        /// <summary>
        /// Numbers the pairs 1, 2, 3 in list order and flags them Edited so the new order is stored.
        /// </summary>
        private void Resequence()
        {
            var count = 1;
            foreach (var frequency in Frequencies)
            {
                frequency.Sequence = count++;
                frequency.Edited = true;
            }
            // Assigning a new collection makes the Frequencies setter raise a change for the whole
            // list.
            Frequencies = new ObservableCollection<ClientProtocolFrequencyPairViewModel>(Frequencies);
        }

        private void UpdateDuration()
        {
            // Sums every pair's Duration before formatting; an empty list sums to 0. The following
            // InvalidateAllActions checks Add and Paste against the new count.
            Duration = Utilities.HourMinuteFormat(Frequencies.Sum(x => x.Duration));
            InvalidateAllActions();
        }

        public ObservableCollection<ClientProtocolFrequencyPairViewModel> Frequencies
        {
            get => _frequencies;
            // Replacing the list raises a change but does not set HasChanges; callers set it
            // themselves.
            set
            {
                _frequencies = value;
                NotifyChanged();
            }
        }

        public ClientProtocolFrequencyPairViewModel SelectedFrequency
        {
            get => _selectedFrequency;
            set
            {
                _selectedFrequency = value;
                NotifyChanged();
                // Edit and Delete depend on the selection, so the actions are re-evaluated on
                // every change.
                InvalidateAllActions();
            }
        }

        /// <summary>
        /// Ticks or unticks every pair.
        /// </summary>
        public bool SelectAll
        {
            get => _selectAll;
            set
            {
                _selectAll = value;
                NotifyChanged();
                // Only rows in the list at this moment are ticked or unticked; rows added later
                // are not affected.
                foreach (var frequency in Frequencies) frequency.IsSelected = value;
            }
        }

        /// <summary>
        /// This protocol row's own ID, which DoPaste copies into ProtocolID on each pasted pair; it
        /// stays -1 until mapping supplies a value.
        /// </summary>
        public int ID { get; set; } = -1;
        public int ClientID { get; set; } = -1;
        public int ProtocolID { get; set; } = -1;
        public int Sequence { get; set; } = -1;
        /// <summary>
        /// Editable fields call FieldHasChanged from their setters, whereas Duration and
        /// Frequencies only raise a change.
        /// </summary>
        public string ProtocolFullName
        {
            get => _protocolFullName;
            set
            {
                _protocolFullName = value;
                FieldHasChanged();
            }
        }

        public bool IsPrint
        {
            get => _isPrint;
            set
            {
                _isPrint = value;
                FieldHasChanged();
            }
        }

        /// <summary>
        /// Filled by mapping in the constructor and mapped back into the request on save.
        /// </summary>
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }

        public string ProtocolName
        {
            get => _protocolName;
            set
            {
                _protocolName = value;
                FieldHasChanged();
            }
        }

        /// <summary>
        /// Second line shown on the device.
        /// </summary>
        public string Instr2
        {
            get => _instr2;
            set
            {
                _instr2 = value;
                FieldHasChanged();
            }
        }

        public string Note
        {
            get => _note;
            set
            {
                _note = value;
                FieldHasChanged();
            }
        }

        /// <summary>
        /// Only raises a change, so recomputing it in UpdateDuration never counts as a field edit.
        /// </summary>
        public string Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                NotifyChanged();
            }
        }
    }
}
