/*
 * Drives the dialog that applies chosen values to all frequency pairs of a protocol bank at once.
 * Each editable field starts at a default and has a flag that its setter raises. The constructor
 * writes the backing fields directly, so all six flags start false. Update validates all six
 * values, calls the parent's UpdateAllFrequencyPairs with -1 in place of each field the user never
 * set, and then closes. Close asks about saving when HasChanges is set, as the single-pair dialog
 * does.
 */
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Common;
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

    public class FrequencyPairSetAllViewModel : BaseEditViewModel
    {
        /// <summary>
        /// Receives the bulk update, and supplies the standard flag that disables editing.
        /// </summary>
        private ProtocolBankEditViewModel _parent;

        private bool _isReadOnly;
        private bool _isEnabled;

        /// <summary>
        /// Placeholder lists, replaced by PrefillLists in the constructor.
        /// </summary>
        public List<Common.SelectListItemInt> WaveShapes { get; set; } =
            new List<Common.SelectListItemInt> { new Common.SelectListItemInt { Text = "Default", Value = 0 } };

        public List<Common.SelectListItemInt> Polarities { get; set; } =
            new List<Common.SelectListItemInt> { new Common.SelectListItemInt { Text = "Default", Value = 0 } };

        public List<Common.SelectListItemInt> Currents { get; set; } =
            new List<Common.SelectListItemInt> { new Common.SelectListItemInt { Text = "0", Value = 0 } };

        private Brush _defaultColour = Brushes.Black;
        private Brush _durationBorderColour = Brushes.Black;
        private Brush _freq1BorderColour = Brushes.Black;
        private Brush _freq2BorderColour = Brushes.Black;

        /// <summary>
        /// Each flag is raised by its property's setter and never cleared. A field therefore counts
        /// as set once assigned, even if it is set back to its starting value.
        /// </summary>
        private bool _waveShapeChanged = false;

        private bool _frequency1Changed = false;

        private bool _frequency2Changed = false;

        private bool _currentChanged = false;

        private bool _durationChanged = false;

        private bool _polarityChanged = false;


        /// <summary>
        /// These starting values are what the dialog shows, and Validate checks them even when
        /// untouched. They are in range (0.1, 0.1 and 10), so an untouched field never blocks
        /// Update.
        /// </summary>
        private int _waveshape = (int)Services.Contracts.WaveShape.Sharp;

        private decimal _frequency1 = 0.1M;

        private decimal _frequency2 = 0.1M;

        private int _current = 100;

        private int _duration = 10;

        private int _polarity = (int)Services.Contracts.Polarity.Alternating;

        public FrequencyPairSetAllViewModel(ProtocolBankEditViewModel parent)
        {
            _parent = parent;

            // The lists are filled before the actions and colours are set up; none of these steps
            // touches the field flags.
            PrefillLists();

            AddActions();

            // Also resets all three border brushes to the theme brush.
            DefaultColor = new SolidColorBrush(StartViewModel.Current.ThemeColors.BackgroundBrush4);

            FormTitle = "Update All Frequency Pairs";

            // if standard they are unable to edit values.

            IsEnabled = !parent.IsStandard;
        }

        private void PrefillLists()
        {
            WaveShapes = ClientUtilities.GetWaveShapeList();
            Polarities = ClientUtilities.GetPolarityList();
            Currents = ClientUtilities.GetCurrents();
        }

        private void AddActions()
        {
            // Update comes first and is enabled only while HasChanges is set. It has no
            // standard-bank test of its own; editing is blocked through IsEnabled instead.
            Actions.Add(new ViewAction("Update", false, (a, o) => DoSave(), (a, o) => HasChanges, 
                string.Empty, string.Empty, string.Empty, standardIcon: StandardIcons.Save));

            Actions.Add(new ViewAction("Close", false, (a, o) => DoCancel()));
        }

        protected override void NotifyChanged([CallerMemberName] string propertyName = "")
        {
            base.NotifyChanged(propertyName);
        }

        // Save changes to grid.
        private void DoSave()
        {
            if (Validate())
            {
                // Untouched fields become -1. For example, if only Duration was set, to 20, the
                // call receives (-1, -1, -1, -1, 20, -1). The frequencies take -1 as a decimal,
                // and the other fields as an int.
                _parent.UpdateAllFrequencyPairs(_waveShapeChanged ? Waveshape : -1,
                    _frequency1Changed ? Frequency1 : -1,
                    _frequency2Changed ? Frequency2 : -1,
                    _currentChanged ? Current : -1,
                    _durationChanged ? Duration : -1,
                    _polarityChanged ? Polarity : -1);

                DoClose(this);
            }
        }

        /// <summary>
        /// As in the single-pair dialog, it closes at once when there are no changes.
        /// </summary>
        private void DoCancel()
        {
            if (HasChanges)
                Controller.Message("Data has changed. Save changes?",
                    Properties.Resources.MessageHeader_SaveChanges,
                    MessageBoxButtons.YesNo, MessageBoxImages.Information,
                    MessageBoxResults.Ok,
                    s =>
                    {
                        // Without a message box result, or with the box closed unanswered (Cancel),
                        // nothing happens and the dialog stays open. Yes saves, closing the dialog
                        // only when the fields are valid; No closes without saving.
                        if (s != null && s.ModelMessageBox != null)
                        {
                            if (s.ModelMessageBox.Result == MessageBoxResults.Yes)
                                DoSave();
                            else if (s.ModelMessageBox.Result == MessageBoxResults.No)
                                DoClose(this);
                        }
                    });
            else
                DoClose(this);
        }

        /// <summary>
        /// Same rules as the single-pair dialog: frequencies from 0.1 to 999 inclusive and Duration
        /// of at least 1, with a red border and a message line for each failure. All five checks
        /// run on the current values, whether their fields were flagged or not.
        /// </summary>
        private bool Validate()
        {
            // frequency 1 > 0
            // frequency 2 > 0
            // duration > 0

            int invalidCount = 0;
            var invalidFields = new List<string>();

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

        /// <summary>
        /// Setting this resets all three borders, while each field setter resets only its own.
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
        /// Each editable setter reports through FieldHasChanged and raises its own flag. The flag
        /// decides whether DoSave forwards the value or -1.
        /// </summary>
        public int Waveshape
        {
            get => _waveshape;
            set
            {
                _waveshape = value;
                FieldHasChanged(nameof(Waveshape));
                _waveShapeChanged = true;
            }
        }

        public decimal Frequency1
        {
            get => _frequency1;
            set
            {
                _frequency1 = value;
                FieldHasChanged(nameof(Frequency1));
                // Editing the value clears any red border left by a failed Validate.
                Freq1BorderColour = DefaultColor;
                _frequency1Changed = true;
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
                _frequency2Changed = true;
            }
        }

        public int Current
        {
            get => _current;
            set
            {
                _current = value;
                FieldHasChanged(nameof(Current));
                _currentChanged = true;
            }
        }

        public int Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                FieldHasChanged(nameof(Duration));
                DurationBorderColour = DefaultColor;
                _durationChanged = true;
            }
        }

        public int Polarity
        {
            get => _polarity;
            set
            {
                _polarity = value;
                FieldHasChanged(nameof(Polarity));
                _polarityChanged = true;
            }
        }
    }
}
