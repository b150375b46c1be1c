/*
 * Drives the dialog for one frequency pair of a protocol bank. The constructor picks one of three
 * modes: read-only viewing when the parent bank is standard, adding when it is handed a blank row,
 * and editing otherwise. It fills the drop-down lists, maps the row's values in, and then sets up
 * the actions, colours and change state, in that order. Add or Update runs DoSave, which validates
 * the fields and, only when every check passes, hands this model to the parent bank and closes.
 * Close asks first when there are unsaved changes. A failed field gets a red border, which that
 * field's setter turns back to the theme brush on the next edit.
 */
using CODE.Framework.Core.Utilities;
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Models.Home;
using CalriRen.WPF.Models.ProtocolBank;
using CalriRen.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace CalriRen.WPF.Models.FrequencyPair
{
    using Common = CalriRen.WPF.Common;

    public class FrequencyPairEditViewModel : BaseEditViewModel
    {
        /// <summary>
        /// The owning bank dialog. It supplies the protocol ID and the standard flag, and receives
        /// the saved pair through AddFrequencyPair.
        /// </summary>
        private ProtocolBankEditViewModel _parent;

        /// <summary>
        /// Single-entry placeholder. The constructor replaces it with the full list or, for a
        /// standard bank, with one entry for the pair's own wave shape.
        /// </summary>
        public List<Common.SelectListItemInt> WaveShapes { get; set; } =
            new List<Common.SelectListItemInt> { new Common.SelectListItemInt { Text = "Default", Value = 0 } };

        /// <summary>
        /// Single-entry placeholder. The constructor replaces it with the full list or, for a
        /// standard bank, with one entry for the pair's own polarity.
        /// </summary>
        public List<Common.SelectListItemInt> Polarities { get; set; } =
            new List<Common.SelectListItemInt> { new Common.SelectListItemInt { Text = "Default", Value = 0 } };

        /// <summary>
        /// The constructor replaces this with the full list in every mode; the standard branch does
        /// not narrow it.
        /// </summary>
        public List<Common.SelectListItemInt> Currents { get; set; } =
            new List<Common.SelectListItemInt> { new Common.SelectListItemInt { Text = "0", Value = 0 } };

        private bool _isReadOnly;

        private bool _isEnabled;

        private bool _isSelected;

        private Brush _defaultColour = Brushes.Black;
        private Brush _durationBorderColour = Brushes.Black;
        private Brush _freq1BorderColour = Brushes.Black;
        private Brush _freq2BorderColour = Brushes.Black;

        /// <summary>
        /// Starts at -1, and an existing pair gets its ID from the mapped row. The last line of the
        /// constructor treats any ID below 1 as a pair that has not been saved yet.
        /// </summary>
        private int _id = -1;
        private int _protocolID;
        private string _ctop = string.Empty;
        private int _sequence;
        private int _waveshape = (int)Services.Contracts.WaveShape.Sharp;
        private decimal _frequency1 = 0.1M;
        private decimal _frequency2 = 0.1M;
        private int _current = 100;
        private int _duration = 10;
        private int _polarity = (int)Services.Contracts.Polarity.Alternating;
        private DateTime _dateCreated;
        private DateTime _dateModified;
        private bool _edited = true;

        /// <summary>
        /// sequence is used only when adding: the new pair takes sequence + 1. A frequencyPair with
        /// a negative ID and with ProtocolID and Current both -1 is treated as a new pair; a
        /// freshly constructed FrequencyPairViewModel holds exactly these values.
        /// </summary>
        public FrequencyPairEditViewModel(ProtocolBankEditViewModel parent, FrequencyPairViewModel frequencyPair, int sequence)
        {
            WaveShapes = ClientUtilities.GetWaveShapeList();
            Polarities = ClientUtilities.GetPolarityList();
            Currents = ClientUtilities.GetCurrents();
            _parent = parent;

            // Close is added first. The Add or Update action is later inserted at index 0, so it
            // comes before Close, and a standard bank gets only Close.
            Actions.Add(new ViewAction("Close", false, (a, o) => DoCancel()));

            ProtocolID = _parent.ID;

            // A standard bank is view-only: values are mapped in, but no save action is added.
            if (parent.IsStandard)
            {
                FormTitle = "View Frequency Pair";
                Mapper.Map(frequencyPair, this);

                // The wave shape and polarity lists are cut down to the single mapped value, so
                // each drop-down shows that value and offers nothing else.
                WaveShapes = new List<Common.SelectListItemInt>
                {
                    new Common.SelectListItemInt
                    {
                        Text = ((Services.Contracts.WaveShape)Waveshape).ToWaveshapeString(),
                        Value = Waveshape
                    }
                };

                Polarities = new List<Common.SelectListItemInt>
                {
                    new Common.SelectListItemInt
                    {
                        Text = ((Services.Contracts.Polarity)Polarity).ToPolarityString(),
                        Value = Polarity
                    }
                };
            }
            else if (frequencyPair.ID < 0 && frequencyPair.ProtocolID == -1 && frequencyPair.Current == -1)
            {
                FormTitle = "Add Frequency Pair";
                // Nothing is mapped in, so a new pair starts from the field defaults: wave shape
                // Sharp, frequencies 0.1, current 100, duration 10, polarity Alternating.
                ID = -1;
                // For example, a sequence of 3 gives the new pair sequence 4.
                Sequence = sequence + 1;
                // Enabled only while HasChanges is set. The standard-bank test repeats the one
                // that chose this branch.
                Actions.Insert(0, new ViewAction("Add",
                    false, (a, o) => DoSave(), (a, o) => HasChanges && !parent.IsStandard,
                    string.Empty, string.Empty, string.Empty, standardIcon: StandardIcons.Save));
                Edited = true;
            }
            else
            {
                FormTitle = "Edit Frequency Pair";
                // Copies the existing row's values onto this model's properties. The editable
                // fields' setters run during the copy, and each one resets its border to whatever
                // brush DefaultColor holds at that moment.
                Mapper.Map(frequencyPair, this);
                Actions.Insert(0, new ViewAction("Update",
                    false, (a, o) => DoSave(),
                    (a, o) => HasChanges && !parent.IsStandard,
                    string.Empty, string.Empty, string.Empty,
                    standardIcon: StandardIcons.Save));
                Edited = true;
            }

            // Set after mapping, so the three border brushes end on the theme brush rather than
            // the black they held while the row was mapped.
            DefaultColor = new SolidColorBrush(StartViewModel.Current.ThemeColors.BackgroundBrush4);

            // if standard only allow view.
            IsReadOnly = parent.IsStandard;
            // Fields are editable only for a non-standard bank; IsReadOnly, set just above, holds
            // the inverse.
            IsEnabled = !parent.IsStandard;

            Edited = true;
            // Assigned last, after every setter call made during mapping, so this value is the
            // state the dialog opens with. A new pair (ID -1) in a non-standard bank gives true,
            // so Add can be used at once. An existing pair with an ID of 1 or more starts false.
            HasChanges = (ID < 1) && !parent.IsStandard;
        }

        private void DoSave()
        {
            SaveFrequencyPairData();
        }

        /// <summary>
        /// Both Add and Update lead here. If input is invalid, the dialog stays open and Validate's
        /// message is shown.
        /// </summary>
        private void SaveFrequencyPairData()
        {
            // validate fields
            if (Validate())
            {
                // Adding and updating use the same parent call, which receives this model itself.
                // The dialog closes only after that call.
                _parent.AddFrequencyPair(this);
                DoClose(this);
            }
        }

        private void DoCancel()
        {
            // if any of the input fields have changed then message about saving changes.

            if (HasChanges)
            {
                Controller.Message("Data has changed. Save changes?",
                    Properties.Resources.MessageHeader_SaveChanges,
                    MessageBoxButtons.YesNo, MessageBoxImages.Information,
                    MessageBoxResults.Ok,
                    s =>
                    {
                        // Without a message box result, or with the box closed unanswered (Cancel),
                        // nothing happens and the dialog stays open.
                        if (s != null && s.ModelMessageBox != null)
                        {
                            // Yes saves, closing the dialog only when the fields are valid; No
                            // closes without saving.
                            if (s.ModelMessageBox.Result == MessageBoxResults.Yes)
                                DoSave();
                            else if (s.ModelMessageBox.Result == MessageBoxResults.No)
                                DoClose(this);
                        }
                    });
            }
            else
                DoClose(this);
        }

        /// <summary>
        /// Forwards to the base. [CallerMemberName] fills in the calling property's name, so the
        /// setters call NotifyChanged() with no argument.
        /// </summary>
        protected override void NotifyChanged([CallerMemberName] string propertyName = "")
        {
            base.NotifyChanged(propertyName);
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                _isReadOnly = value;
                NotifyChanged();
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                NotifyChanged();
            }
        }

        public bool IssSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Holds the theme brush that the borders return to. Setting it resets all three borders,
        /// while each field setter resets only its own.
        /// </summary>
        public Brush DefaultColor
        {
            get => _defaultColour;
            set
            {
                // all borders
                _defaultColour = value;
                DurationBorderColour = value;
                Freq1BorderColour = value;
                Freq2BorderColour = value;
            }
        }

        public Brush DurationBorderColour
        {
            get => _durationBorderColour;
            set
            {
                _durationBorderColour = value;
                NotifyChanged();
            }
        }

        public Brush Freq1BorderColour
        {
            get => _freq1BorderColour;
            set
            {
                _freq1BorderColour = value;
                NotifyChanged();
            }
        }

        public Brush Freq2BorderColour
        {
            get => _freq2BorderColour;
            set
            {
                _freq2BorderColour = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// Accepted ranges: each frequency from 0.1 to 999 inclusive, and Duration of 1 or more.
        /// Each failed check turns its field's border red and adds a line to a single message that
        /// lists every failure. The result is true only when no check fails. For example,
        /// Frequency1 = 1000 with Duration = 0 gives invalidCount 2 and the heading "The following
        /// input fields are invalid:" followed by two lines.
        /// </summary>
        private bool Validate()
        {
            // frequency 1 > 0
            // frequency 2 > 0
            // duration > 0

            int invalidCount = 0;
            var invalidFields = new List<string>();

            // A frequency can fail only one of its two checks, so invalidCount counts bad fields. One
            // gives "field is", two or more give "fields are".
            if (Frequency1 < 0.1M)
            {
                invalidCount += 1;
                Freq1BorderColour = Brushes.Red;
                invalidFields.Add($"{nameof(Frequency1).SplitCamelCase()}: needs to be greater than 0.0.");
            }

            if (Frequency1 > 999)
            {
                invalidCount += 1;
                Freq1BorderColour = Brushes.Red;
                invalidFields.Add($"{nameof(Frequency1).SplitCamelCase()}: needs to be fewer than 999.");
            }

            if (Frequency2 < 0.1M)
            {
                invalidCount += 1;
                Freq2BorderColour = Brushes.Red;
                invalidFields.Add($"{nameof(Frequency2).SplitCamelCase()}: needs to be greater than 0.0.");
            }

            if (Frequency2 > 999)
            {
                invalidCount += 1;
                Freq2BorderColour = Brushes.Red;
                invalidFields.Add($"{nameof(Frequency2).SplitCamelCase()}: needs to be fewer than 999.");
            }

            if (Duration < 1)
            {
                invalidCount += 1;
                DurationBorderColour = Brushes.Red;
                invalidFields.Add("Duration: needs to be greater than 0.");
            }

            // if invalidCount > 0 then
            if (invalidCount > 0)
            {
                // message with list of invalids
                Controller.Message(
                    $@"The following input field{(invalidCount > 1 ? "s are" : " is")} invalid:{Environment.NewLine}{invalidFields.ToDotPointList("-")}",
                    "Invalid input", MessageBoxButtons.OK, MessageBoxImages.Information,
                    MessageBoxResults.Ok, null);
            }

            // return 't' or 'f' depending on invalids
            return invalidCount == 0;
        }

        public int ID
        {
            get => _id;
            set
            {
                _id = value;
                NotifyChanged();
            }
        }

        public int ProtocolID
        {
            get => _protocolID;
            set
            {
                _protocolID = value;
                NotifyChanged();
            }
        }

        public string Ctop
        {
            get => _ctop;
            set
            {
                _ctop = value;
                NotifyChanged();
            }
        }

        public int Sequence
        {
            get => _sequence;
            set
            {
                _sequence = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// The editable values (Waveshape, Frequency1, Frequency2, Current, Duration, Polarity)
        /// report through FieldHasChanged. ID, Sequence, Ctop, the dates and Edited only raise
        /// NotifyChanged.
        /// </summary>
        public int Waveshape
        {
            get => _waveshape;
            set
            {
                _waveshape = value;
                FieldHasChanged(nameof(Waveshape));
            }
        }

        public decimal Frequency1
        {
            get => _frequency1;
            set
            {
                _frequency1 = value;
                FieldHasChanged(nameof(Frequency1));
                // Editing the value clears any red border left by a failed Validate, returning it
                // to the DefaultColor brush.
                Freq1BorderColour = DefaultColor;
            }
        }

        public decimal Frequency2
        {
            get => _frequency2;
            set
            {
                _frequency2 = value;
                FieldHasChanged(nameof(Frequency2));
                Freq2BorderColour = DefaultColor;
            }
        }

        public int Current
        {
            get => _current;
            set
            {
                _current = value;
                FieldHasChanged(nameof(Current));
            }
        }

        public int Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                FieldHasChanged(nameof(Duration));
                // Same border reset as for the frequencies.
                DurationBorderColour = DefaultColor;
            }
        }

        public int Polarity
        {
            get => _polarity;
            set
            {
                _polarity = value;
                FieldHasChanged(nameof(Polarity));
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

        /// <summary>
        /// The constructor leaves this true in every mode.
        /// </summary>
        public bool Edited
        {
            get => _edited;
            set
            {
                _edited = value;
                NotifyChanged();
            }
        }
    }
}
