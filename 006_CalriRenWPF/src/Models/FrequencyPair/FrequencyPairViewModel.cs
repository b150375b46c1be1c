/*
 * Holds one frequency pair as a row of a protocol bank, and every property except Enabled raises a
 * change notification when set. Numeric values start at -1 until filled in. A row that still holds
 * -1 for ProtocolID and Current, with a negative ID, is what FrequencyPairEditViewModel takes to
 * mean a new pair to add. Wave shape and polarity are held here as their enum types, whereas the
 * edit dialog holds them as ints.
 */
using CODE.Framework.Wpf.Mvvm;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using System;

namespace CalriRen.WPF.Models.FrequencyPair
{
    public class FrequencyPairViewModel : ViewModel
    {
        /// <summary>
        /// A plain auto-property: unlike every other property here, it raises no change
        /// notification.
        /// </summary>
        public bool Enabled { get; set; } = true;

        private string _ctop;
        /// <summary>
        /// With no initializer, these two start at their enums' default value, 0.
        /// </summary>
        private WaveShape _waveshape;
        private Polarity _polarity;
        private DateTime _dateCreated;
        private DateTime _dateModified;
        private bool _edited;
        private bool _deleted;

        private bool _isSelected;

        /// <summary>
        /// -1 marks a value not yet filled in. The add check in FrequencyPairEditViewModel's
        /// constructor relies on ID, ProtocolID and Current keeping these -1 defaults.
        /// </summary>
        private int _id = -1;
        private int _protocolID = -1;
        private int _sequence = -1;
        private decimal _frequency1 = -1M;
        private decimal _frequency2 = -1M;
        private int _current = -1;
        private int _duration = -1;

        public FrequencyPairViewModel()
        {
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

        public WaveShape Waveshape
        {
            get => _waveshape;
            set
            {
                _waveshape = value;
                NotifyChanged();
            }
        }

        public decimal Frequency1
        {
            get => _frequency1;
            set
            {
                _frequency1 = value;
                NotifyChanged();
            }
        }

        public decimal Frequency2
        {
            get => _frequency2;
            set
            {
                _frequency2 = value;
                NotifyChanged();
            }
        }

        public int Current
        {
            get => _current;
            set
            {
                _current = value;
                NotifyChanged();
            }
        }

        public int Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                NotifyChanged();
            }
        }

        public Polarity Polarity
        {
            get => _polarity;
            set
            {
                _polarity = value;
                NotifyChanged();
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

        public bool Edited
        {
            get => _edited;
            set
            {
                _edited = value;
                NotifyChanged();
            }
        }

        /// <summary>
        /// This class only stores the flag; setting it just raises the notification.
        /// </summary>
        public bool Deleted
        {
            get => _deleted;
            set
            {
                _deleted = value;
                NotifyChanged();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                NotifyChanged();
            }
        }
    }
}
