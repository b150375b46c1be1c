/*
 * Holds one client protocol as bindable properties. Each setter stores its value and raises
 * NotifyChanged with its own property name, so bound views refresh one field at a time. The class
 * does no validation or change tracking of its own. A fresh row has IDs and Sequence of -1, empty
 * strings, a Duration of "0h 0m" and an empty pair list.
 */
using System;
using System.Collections.Generic;
using CODE.Framework.Wpf.Mvvm;

namespace CalriRen.WPF.Models.Clients
{
    /// <summary>
    /// Row model for one protocol of a client's program (the fields of ClientProtocolInformation),
    /// with its frequency pairs as ClientProtocolFrequencyPairViewModel and Duration as display text.
    /// </summary>
    public class ClientProtocolViewModel : ViewModel
    {
        /// <summary>
        /// IDs default to -1 until mapping or a caller sets them; nothing in this class treats -1
        /// specially.
        /// </summary>
        private int _id = -1;
        private int _clientID = -1;
        private int _protocolID = -1;
        private string _protocolName = string.Empty;
        private string _protocolFullName = string.Empty;
        private string _instr2 = string.Empty;
        private string _note = string.Empty;
        private int _sequence = -1;
        /// <summary>
        /// Duration is display text, not a number, so its default is already formatted.
        /// </summary>
        private string _duration = "0h 0m";
        private bool _isPrint;
        private DateTime _dateCreated;
        private DateTime _dateModified;
        /// <summary>
        /// A plain List, so adding or removing pairs raises no notification; only assigning a new
        /// list through Frequencies does.
        /// </summary>
        private List<ClientProtocolFrequencyPairViewModel> _frequencies = new List<ClientProtocolFrequencyPairViewModel>();
        /// <summary>
        /// Deleted and Edited are flags for callers to set; this class only stores them and
        /// announces changes.
        /// </summary>
        private bool _deleted;
        private bool _edited;

        public int ID
        {
            get => _id;
            set
            {
                _id = value;
                NotifyChanged(nameof(ID));
            }
        }

        public int ClientID
        {
            get => _clientID;
            set
            {
                _clientID = value;
                NotifyChanged(nameof(ClientID));
            }
        }

        public int ProtocolID
        {
            get => _protocolID;
            set
            {
                _protocolID = value;
                NotifyChanged(nameof(ProtocolID));
            }
        }

        public string ProtocolName
        {
            get => _protocolName;
            set
            {
                _protocolName = value;
                NotifyChanged(nameof(ProtocolName));
            }
        }

        public string ProtocolFullName
        {
            get => _protocolFullName;
            set
            {
                _protocolFullName = value;
                NotifyChanged(nameof(ProtocolFullName));
            }
        }

        public string Instr2
        {
            get => _instr2;
            set
            {
                _instr2 = value;
                NotifyChanged(nameof(Instr2));
            }
        }

        public string Note
        {
            get => _note;
            set
            {
                _note = value;
                NotifyChanged(nameof(Note));
            }
        }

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
        /// Set as text directly; nothing here recomputes it from Frequencies.
        /// </summary>
        public string Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                NotifyChanged(nameof(Duration));
            }
        }

        public bool IsPrint
        {
            get => _isPrint;
            set
            {
                _isPrint = value;
                NotifyChanged(nameof(IsPrint));
            }
        }

        /// <summary>
        /// Holds DateTime.MinValue until a value is assigned.
        /// </summary>
        public DateTime DateCreated
        {
            get => _dateCreated;
            set
            {
                _dateCreated = value;
                NotifyChanged(nameof(DateCreated));
            }
        }

        public DateTime DateModified
        {
            get => _dateModified;
            set
            {
                _dateModified = value;
                NotifyChanged(nameof(DateModified));
            }
        }

        public List<ClientProtocolFrequencyPairViewModel> Frequencies
        {
            get => _frequencies;
            set
            {
                _frequencies = value;
                NotifyChanged(nameof(Frequencies));
            }
        }

        public bool Deleted
        {
            get => _deleted;
            set
            {
                _deleted = value;
                NotifyChanged(nameof(Deleted));
            }
        }

        public bool Edited
        {
            get => _edited;
            set
            {
                _edited = value;
                NotifyChanged(nameof(Edited));
            }
        }
    }
}
