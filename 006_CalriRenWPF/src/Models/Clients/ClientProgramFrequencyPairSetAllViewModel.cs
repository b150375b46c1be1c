/*
 * A dialog view model edits one set of frequency-pair values and sends only the fields the user
 * touched to the parent edit view model, whose UpdateAllFrequencyPairs applies them to all pairs.
 * Each value setter stores the value, calls FieldHasChanged and raises a per-field flag. DoSave
 * reads those flags and passes -1 for every field left untouched. Validate checks all fields,
 * whether changed or not. It marks bad inputs by turning their border brushes red. Setting a
 * frequency or duration again puts that border back to DefaultColor.
 */
#region using
using CODE.Framework.Wpf.Mvvm;
using CalriRen.WPF.Common;
using CalriRen.Services.Implementation;
using CalriRen.WPF.Models.Home;
#endregion
#region Imports
using CalriRen.WPF.Properties;
using CalriRen.WPF.Utility;
using System.Runtime.CompilerServices;
#endregion
namespace CalriRen.WPF.Models.Clients
{
	#region Class: ClientProgramFrequencyPairSetAllViewModel
	public class ClientProgramFrequencyPairSetAllViewModel : BaseEditViewModel
	{
		private readonly ClientProgramEditViewModel _parent;

		#region Constructor
		public ClientProgramFrequencyPairSetAllViewModel(ClientProgramEditViewModel parent)
		{
			_parent = parent;
			PrefillLists();
			AddActions();
			// The DefaultColor setter also copies this themed brush into the three border brushes,
			// replacing their black initial values. This makes the theme colour the one that a
			// field's setter later restores after a red error.
			DefaultColor = new System.Windows.Media.SolidColorBrush(StartViewModel.Current.ThemeColors.BackgroundBrush4);
			FormTitle = "Update All Client Frequency Pairs";
		}
		#endregion

		#region Prefill Lists
		private void PrefillLists()
		{
			WaveShapes = ClientUtilities.GetWaveShapeList();
			Polarities = ClientUtilities.GetPolarityList();
			Currents = ClientUtilities.GetCurrents();
		}
		#endregion

		#region Action Bindings

		#region AddActions

		private void AddActions()
		{
			// The Update button is enabled only while HasChanges is true. Close is always
			// available.
			Actions.Add(new ViewAction("Update", false, (a, o) => DoSave(), (a, o) => HasChanges, IconImage: StandardIcons.Save));
			Actions.Add(new ViewAction("Close", false, (a, o) => DoCancel(), IconImage: StandardIcons.Exit));
		}
		#endregion
	
		#region Overridables

		/// <summary>
		/// CallerMemberName lets each setter call NotifyChanged() with no argument and still raise
		/// the name of the property it sits in.
		/// </summary>
		protected override void NotifyChanged([CallerMemberName] string propertyName = "") { base.NotifyChanged(propertyName); }

		#endregion

		#region DoSave

		private void DoSave()
		{
			if (Validate())
			{
				// Untouched fields are sent as -1. For example, if only Duration was set to 20,
				// the call is (-1, -1, -1, -1, 20, -1). For the decimal frequencies, the -1
				// becomes -1m.
				_parent.UpdateAllFrequencyPairs(
					_waveShapeChanged ? Waveshape : -1, 
					_frequency1Changed ? Frequency1 : -1, 
					_frequency2Changed ? Frequency2 : -1,
					_currentChanged ? Current : -1, 
					_durationChanged ? Duration : -1, 
					_polarityChanged ? Polarity : -1
					);
				// The dialog closes only after validation passes. On failure it stays open with
				// the red borders showing.
				DoClose(this);
			}
		}

		#endregion

		#region DoCancel

		private void DoCancel()
		{
			// With unsaved changes, Yes saves, which may still fail validation and keep the dialog
			// open, and No closes without saving.
			if (HasChanges)
				Controller.Message("Data has changed. Save changes?", Resources.MessageHeader_SaveChanges, MessageBoxButtons.YesNoCancel, MessageBoxImages.Warning, MessageBoxResults.OK, 
					s =>
					{
						// With no message box result, or Cancel, nothing happens and the dialog
						// stays open.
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
			else
				DoClose(this);
		}

		#endregion

		private bool Validate()
		{
			// Every failed check adds one to the count and one message, so a single field can fail
			// at most one of its two bounds.
			var errorCount = 0;
			var errorMessages = new System.Collections.Generic.List<string>();

			// Valid frequencies lie in the range 0.1 to 999 inclusive. For example, 0.05 fails the
			// lower check, 999 passes and 999.5 fails the upper one.
			if (Frequency1 < 0.1m)
			{
				errorCount++;
				Freq1BorderColour = System.Windows.Media.Brushes.Red;
				errorMessages.Add(nameof(Frequency1).SplitCamelCase() + ": needs to be greater than 0.0.");
			}

			if (Frequency1 > 999)
			{
				errorCount++;
				Freq1BorderColour = System.Windows.Media.Brushes.Red;
				errorMessages.Add(nameof(Frequency1).SplitCamelCase() + ": needs to be fewer than 999.");
			}

			if (Frequency2 < 0.1m)
			{
				errorCount++;
				Freq2BorderColour = System.Windows.Media.Brushes.Red;
				errorMessages.Add(nameof(Frequency2).SplitCamelCase() + ": needs to be greater than 0.0.");
			}

			if (Frequency2 > 999)
			{
				errorCount++;
				Freq2BorderColour = System.Windows.Media.Brushes.Red;
				errorMessages.Add(nameof(Frequency2).SplitCamelCase() + ": needs to be fewer than 999.");
			}

			// Duration must be at least 1. The initial value of 10 passes even if the user never
			// edits it.
			if (Duration < 1)
			{
				errorCount++;
				DurationBorderColour = System.Windows.Media.Brushes.Red;
				errorMessages.Add("Duration: needs to be greater than 0.");
			}

			// The wording follows the count: one error reads "field is" and two or more read
			// "fields are".
			if (errorCount > 0)
				Controller.Message(
					$"The following input field{(errorCount > 1 ? "s are" : " is")} invalid:{System.Environment.NewLine + errorMessages.ToDotPointList(indentDepth:1)}",
					"Invalid input", icon: MessageBoxImages.Warning);

			return errorCount == 0;
		}

		#endregion

		#region Properties

		#region Display Properties
		private bool _isReadOnly;
		public bool IsReadOnly
		{
			get => _isReadOnly;
			set
			{
				_isReadOnly = value;
				NotifyChanged();
			}
		}

		private bool _isEnabled = true;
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
		/// These one-item placeholder lists are replaced in the constructor by PrefillLists.
		/// </summary>
		public System.Collections.Generic.List<SelectListItemInt> WaveShapes { get; set; } = new System.Collections.Generic.List<SelectListItemInt>() { new SelectListItemInt() { Text = "Default", Value = 0 }, };

		public System.Collections.Generic.List<SelectListItemInt> Polarities { get; set; } = new System.Collections.Generic.List<SelectListItemInt>() { new SelectListItemInt() { Text = "Default", Value = 0 }, };

		public System.Collections.Generic.List<SelectListItemInt> Currents { get; set; } = new System.Collections.Generic.List<SelectListItemInt>() { new SelectListItemInt() { Text = "0", Value = 0 }, };
		#endregion

		#region Borders
		private System.Windows.Media.Brush _defaultColour = System.Windows.Media.Brushes.Black;
		/// <summary>
		/// This setter raises no notification of its own. The three border setters it calls each
		/// raise theirs.
		/// </summary>
		public System.Windows.Media.Brush DefaultColor
		{
			get => _defaultColour;
			set
			{
				_defaultColour = value;
				DurationBorderColour = value;
				Freq1BorderColour = value;
				Freq2BorderColour = value;
			}
		}

		private System.Windows.Media.Brush _durationBorderColour = System.Windows.Media.Brushes.Black;
		public System.Windows.Media.Brush DurationBorderColour
		{
			get => _durationBorderColour;
			set
			{
				_durationBorderColour = value;
				NotifyChanged();
			}
		}

		private System.Windows.Media.Brush _freq1BorderColour = System.Windows.Media.Brushes.Black;
		public System.Windows.Media.Brush Freq1BorderColour
		{
			get => _freq1BorderColour;
			set
			{
				_freq1BorderColour = value;
				NotifyChanged();
			}
		}

		private System.Windows.Media.Brush _freq2BorderColour = System.Windows.Media.Brushes.Black;
		public System.Windows.Media.Brush Freq2BorderColour
		{
			get => _freq2BorderColour;
			set
			{
				_freq2BorderColour = value;
				NotifyChanged();
			}
		}
		#endregion

		#region Properties

		#region Flags
		/// <summary>
		/// Each flag is set to true by its property setter and is never reset in this class. Once a
		/// field is touched, it is always sent to the parent on save.
		/// </summary>
		private bool _waveShapeChanged = false;

		private bool _frequency1Changed = false;

		private bool _frequency2Changed = false;

		private bool _currentChanged = false;

		private bool _durationChanged = false;

		private bool _polarityChanged = false;
		#endregion

		#region Waveshape
		/// <summary>
		/// The initial wave shape is Sharp, which is what gets sent if the user changes the field
		/// to a value and back.
		/// </summary>
		private int _waveshape = (int)Services.Contracts.WaveShape.Sharp;
		public int Waveshape
		{
			get => _waveshape;
			set
			{
				_waveshape = value;
				FieldHasChanged();
				_waveShapeChanged = true;
			}
		}
		#endregion

		#region Frequency1
		private decimal _frequency1 = 0.1m;
		public decimal Frequency1
		{
			get => _frequency1;
			set
			{
				_frequency1 = value;
				FieldHasChanged();
				// Editing the field clears any red error border left by an earlier Validate.
				Freq1BorderColour = DefaultColor;
				_frequency1Changed = true;
			}
		}
		#endregion

		#region Frequency2
		private decimal _frequency2 = 0.1m;
		public decimal Frequency2
		{
			get => _frequency2;
			set
			{
				_frequency2 = value;
				FieldHasChanged();
				Freq2BorderColour = DefaultColor;
				_frequency2Changed = true;
			}
		}
		#endregion

		#region Current
		/// <summary>
		/// Current and Polarity have no validation or border, so any chosen value is passed on as
		/// is.
		/// </summary>
		private int _current = 100;
		public int Current
		{
			get => _current;
			set
			{
				_current = value;
				FieldHasChanged();
				_currentChanged = true;
			}
		}
		#endregion

		#region Duration
		private int _duration = 10;
		public int Duration
		{
			get => _duration;
			set
			{
				_duration = value;
				FieldHasChanged();
				DurationBorderColour = DefaultColor;
				_durationChanged = true;
			}
		}
		#endregion

		#region Polarity
		/// <summary>
		/// The initial polarity is Alternating, cast to int to match the values in the Polarities
		/// list.
		/// </summary>
		private int _polarity = (int)Services.Contracts.Polarity.Alternating;
		public int Polarity
		{
			get => _polarity;
			set
			{
				_polarity = value;
				FieldHasChanged();
				_polarityChanged = true;
			}
		}
		#endregion

		#endregion

		#endregion
	}
	#endregion
}
