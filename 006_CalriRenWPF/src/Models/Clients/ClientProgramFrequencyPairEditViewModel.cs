/*
 * Backs a dialog that adds or edits one frequency pair of a client program. The constructor picks
 * add or edit mode from sentinel values on the passed pair, copies an existing pair in with
 * Mapper.Map, and puts an Add or Update action ahead of Close. Saving runs Validate, which turns
 * invalid fields' borders red and shows one message listing every problem. Only a valid pair is
 * handed to the parent through AddFrequencyPair before the dialog closes. Editing a frequency or
 * duration afterwards returns that field's border to DefaultColor, as long as a parent was given.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using CODE.Framework.Core.Utilities;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Common;
using CalriRen.WPF.Models.Home;
using CalriRen.WPF.Properties;

namespace CalriRen.WPF.Models.Clients
{
    public class ClientProgramFrequencyPairEditViewModel : BaseEditViewModel
    {
        /// <summary>
        /// Set only by the parameterized constructor. While it is null, as after the parameterless
        /// one, the frequency and duration setters leave the border colours alone.
        /// </summary>
        private ClientProgramEditViewModel _parent;
        private bool _isSelected = false;

        /// <summary>
        /// Leaves every option list at its single placeholder entry and adds no actions.
        /// </summary>
        public ClientProgramFrequencyPairEditViewModel()
        {
            
        }
        
        public ClientProgramFrequencyPairEditViewModel(ClientProgramEditViewModel parent, ClientProtocolFrequencyPairViewModel frequencyPair, int sequence)
        {
            // These three lists replace the single-entry placeholders set by the property
            // initializers.
            WaveShapes = CalriRen.WPF.Utility.ClientUtilities.GetWaveShapeList();
            Polarities = CalriRen.WPF.Utility.ClientUtilities.GetPolarityList();
            Currents = CalriRen.WPF.Utility.ClientUtilities.GetCurrents();

            _parent = parent;

            Actions.Add(new ViewAction("Close", execute: (a, o) => DoCancel(), standardIcon: StandardIcons.Close));

            // The parent protocol's ID and its client's ID. When editing, Mapper.Map below may
            // overwrite them.
            ProtocolID = _parent.ID;
            ClientID = _parent.ClientID;

            // A pair counts as new only when all three sentinels hold: a negative ID, a ProtocolID
            // of -1 and a Current of -1. Any other combination is treated as an existing pair and
            // mapped in.
            if ((frequencyPair.ID < 0) && (frequencyPair.ProtocolID == -1) && (frequencyPair.Current == -1))
            {
                FormTitle = "Add Client Frequency Pair";
                ID = -1;
                // New pairs go after the given sequence. For example, a sequence of 3 gives this
                // pair 4.
                Sequence = sequence + 1;
                // Inserted at index 0 so the save action comes before Close. It is enabled only
                // while HasChanges is true.
                Actions.Insert(0, new ViewAction("Add", execute: (a, o) => DoSave(), canExecute: (a, o) => HasChanges, standardIcon: StandardIcons.Save));
                Edited = true;
            }
            else
            {
                FormTitle = "Edit Client Frequency Pair";
                Mapper.Map(frequencyPair, this);
                Actions.Insert(0, new ViewAction("Update", execute: (a, o) => DoSave(), canExecute: (a, o) => HasChanges, standardIcon: StandardIcons.Save));
                Edited = true;
            }
            // Set after mapping, this resets all three field borders to the theme brush, so the
            // dialog opens with no red borders.
            DefaultColor = new SolidColorBrush(StartViewModel.Current.ThemeColors.BackgroundBrush4);
            Edited = true;
            // Assigned last, so it depends only on the final ID. A new pair (ID -1) starts with
            // changes, so Add is enabled at once. A mapped pair with ID 1 or higher starts
            // unchanged, and Update waits for an edit.
            HasChanges = (ID < 1);
        }

        private void DoSave()
        {
            SaveClientData();
        }

        /// <summary>
        /// When validation fails, the parent is not touched and the dialog stays open after
        /// Validate's message, so the user can correct the red-bordered fields. A valid pair is
        /// passed to the parent before the dialog closes.
        /// </summary>
        private void SaveClientData()
        {
            if (!Validate()) return;
            
            _parent.AddFrequencyPair(this);
            DoClose(this);
        }

        private void DoCancel()
        {
            // Without changes the dialog closes at once. With changes the user is asked first, and
            // the answer is handled in the callback.
            if (HasChanges)
            {
                Controller.Message(@"Data has changed. Save changes?", Resources.MessageHeader_SaveChanges, MessageBoxButtons.YesNoCancel,
                    MessageBoxImages.Information, MessageBoxResults.OK,
                    s =>
                    {
                        // With no message box result, or Cancel, the form stays open. Yes closes
                        // it only once the pair is valid and saved.
                        if (s?.ModelMessageBox != null)
                        {
                            if (s.ModelMessageBox.Result == MessageBoxResults.Yes)
                            {
                                DoSave();
                            }
                            else if (s.ModelMessageBox.Result == MessageBoxResults.No)
                                DoClose(this);
                        }
                    });
            }
            else
            {
                DoClose(this); // No changes to save
            }
        }

        /// <summary>
        /// Raises change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                NotifyChanged(nameof(IsSelected));
            }
        }
        /// <summary>
        /// Placeholders used until the parameterized constructor loads the real lists.
        /// </summary>
        public List<SelectListItemInt> WaveShapes { get; set; } = new List<SelectListItemInt> { new SelectListItemInt { Text = "Default", Value = 0 } };
        public List<SelectListItemInt> Polarities { get; set; } = new List<SelectListItemInt> { new SelectListItemInt { Text = "Default", Value = 0 } };
        public List<SelectListItemInt> Currents { get; set; } = new List<SelectListItemInt> { new SelectListItemInt { Text = "0", Value = 0 } };

        private Brush _defaultColour = Brushes.Black;
        /// <summary>
        /// Setting this copies the brush into all three border properties, each of which raises its
        /// own notification, while DefaultColor itself raises none. The field setters use it as the
        /// brush a field returns to once edited.
        /// </summary>
        public Brush DefaultColor
        {
            get { return _defaultColour; }
            set
            {
                _defaultColour = value;
                DurationBorderColour = value;
                Freq1BorderColour = value;
                Freq2BorderColour = value;
            }
        }

        private Brush _durationBorderColour = Brushes.Black;
        public Brush DurationBorderColour
        {
            get { return _durationBorderColour; }
            set
            {
                _durationBorderColour = value;
                NotifyChanged(nameof(DurationBorderColour));
            }
        }

        private Brush _freq1BorderColour = Brushes.Black;
        public Brush Freq1BorderColour
        {
            get { return _freq1BorderColour; }
            set
            {
                _freq1BorderColour = value;
                NotifyChanged(nameof(Freq1BorderColour));
            }
        }

        private Brush _freq2BorderColour = Brushes.Black;
        public Brush Freq2BorderColour
        {
            get { return _freq2BorderColour; }
            set
            {
                _freq2BorderColour = value;
                NotifyChanged(nameof(Freq2BorderColour));
            }
        }

        /// <summary>
        /// Checks every field before reporting, so all problems appear in one message rather than
        /// stopping at the first. Frequencies must lie from 0.1 through 999 inclusive, and Duration
        /// must be at least 1. For example, a Frequency1 of 0.05 and a Duration of 0 give two
        /// errors and red borders on both fields. The message then starts "The following input
        /// fields are invalid:" and lists both entries. A valid pair shows no message and returns
        /// true.
        /// </summary>
        private bool Validate()
        {
            var errorCount = 0;
            var errors = new List<string>();

            // The lower and upper bounds are checked separately, but a single value can fail only
            // one of them, so each frequency adds at most one error.
            if (Frequency1 < .1M)
            {
                errorCount++;
                Freq1BorderColour = Brushes.Red;
                errors.Add(nameof(Frequency1).SplitCamelCase() + ": needs to be greater than 0.0.");
            }
            if (Frequency1 > 999)
            {
                errorCount++;
                Freq1BorderColour = Brushes.Red;
                errors.Add(nameof(Frequency1).SplitCamelCase() + ": needs to be fewer than 999.");
            }

            if (Frequency2 < .1M)
            {
                errorCount++;
                Freq2BorderColour = Brushes.Red;
                errors.Add(nameof(Frequency2).SplitCamelCase() + ": needs to be greater than 0.0.");
            }
            if (Frequency2 > 999)
            {
                errorCount++;
                Freq2BorderColour = Brushes.Red;
                errors.Add(nameof(Frequency2).SplitCamelCase() + ": needs to be fewer than 999.");
            }

            if (Duration < 1)
            {
                errorCount++;
                DurationBorderColour = Brushes.Red;
                errors.Add("Duration: needs to be greater than 0.");
            }

            if (errorCount > 0)
            {
                var message = "The following input field" + (errorCount > 1 ? "s are" : " is") + " invalid:" + Environment.NewLine + errors.ToDotPointList();
                Controller.Message(message, "Invalid input");
            }

            return errorCount == 0;
        }

        /// <summary>
        /// CallerMemberName lets a caller omit the name, which is then filled in from the calling
        /// member. The calls in this class pass the name explicitly.
        /// </summary>
        protected override void NotifyChanged([CallerMemberName] string propertyName = "") => base.NotifyChanged(propertyName);

        /// <summary>
        /// -1 is the same ID the add path assigns. The constructor sets HasChanges from whether ID
        /// is below 1.
        /// </summary>
        private int _id = -1;

        public int ID
        {
            get => _id;
            set
            {
                _id = value;
                NotifyChanged(nameof(ID));
            }
        }
        
        private int _protocolID;

        public int ProtocolID
        {
            get => _protocolID;
            set
            {
                _protocolID = value;
                NotifyChanged(nameof(ProtocolID));
            }
        }

        private int _clientID;

        public int ClientID
        {
            get => _clientID;
            set
            {
                _clientID = value;
                NotifyChanged(nameof(ClientID));
            }
        }

        /// <summary>
        /// Backing field for the Active property declared further down.
        /// </summary>
        private bool _active = true;

        private string _ctop = string.Empty;
        public string Ctop
        {
            get => _ctop;
            set
            {
                _ctop = value;
                NotifyChanged(nameof(Ctop));
            }
        }

        private int _sequence;
        public int Sequence
        {
            get => _sequence;
            set
            {
                _sequence = value;
                NotifyChanged(nameof(Sequence));
            }
        }

        /// <summary>
        /// Waveshape, Frequency1, Frequency2, Current, Duration and Polarity report through
        /// FieldHasChanged, while the other properties use NotifyChanged.
        /// </summary>
        private int _waveshape = (int)Services.Contracts.WaveShape.Sharp;
        public int Waveshape
        {
            get => _waveshape;
            set
            {
                _waveshape = value;
                FieldHasChanged(nameof(Waveshape));
            }
        }

        /// <summary>
        /// Defaults to 0.1, the smallest value Validate accepts.
        /// </summary>
        private decimal _frequency1 = .1M;
        public decimal Frequency1
        {
            get => _frequency1;
            set
            {
                _frequency1 = value;
                FieldHasChanged(nameof(Frequency1));
                // Editing the value clears a red border left by an earlier failed validation, but
                // only when a parent exists.
                if (_parent != null)
                {
                    Freq1BorderColour = DefaultColor;
                }
            }
        }

        private decimal _frequency2 = .1M;
        public decimal Frequency2
        {
            get => _frequency2;
            set
            {
                _frequency2 = value;
                FieldHasChanged(nameof(Frequency2));
                if (_parent != null)
                {
                    Freq2BorderColour = DefaultColor;
                }
            }
        }

        private int _current = 100;
        public int Current
        {
            get => _current;
            set
            {
                _current = value;
                FieldHasChanged(nameof(Current));
            }
        }

        /// <summary>
        /// Defaults to 10, which passes the Duration check of at least 1.
        /// </summary>
        private int _duration = 10;
        public int Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                FieldHasChanged(nameof(Duration));
                if (_parent != null)
                {
                    DurationBorderColour = DefaultColor;
                }
            }
        }

        private int _polarity = (int)Services.Contracts.Polarity.Alternating;
        public int Polarity
        {
            get => _polarity;
            set
            {
                _polarity = value;
                FieldHasChanged(nameof(Polarity));
            }
        }

        public bool Active
        {
            get => _active;
            set
            {
                _active = value;
                NotifyChanged(nameof(Active));
            }
        }

        private string _mode = "Auto";
        public string Mode
        {
            get => _mode;
            set
            {
                _mode = value;
                NotifyChanged(nameof(Mode));
            }
        }

        private DateTime _dateCreated;

        public DateTime DateCreated
        {
            get => _dateCreated;
            set
            {
                _dateCreated = value;
                NotifyChanged(nameof(DateCreated));
            }
        }

        private DateTime _dateModified;
        public DateTime DateModified
        {
            get => _dateModified;
            set
            {
                _dateModified = value;
                NotifyChanged(nameof(DateModified));
            }
        }

        private bool _edited = true;
        public bool Edited
        {
            get => _edited;
            set
            {
                _edited = value;
                NotifyChanged(nameof(Edited));
            }
        }

        private bool _deleted;

        public bool Deleted
        {
            get { return _deleted; }
            set
            {
                _deleted = value;
                NotifyChanged(nameof(Deleted));
            }
        }
    }
}
