/*
 * Holds one protocol row for display, with id, sequence, name, duration text and note as
 * properties that raise a change notification on every assignment so bound views refresh.
 * ProfileViewModel fills one of these per protocol returned by the service and orders them by
 * Sequence.
 */
using CODE.Framework.Wpf.Mvvm;

namespace CalriRen.Patient.Models.User
{
    public class PatientProtocol : ViewModel
    {
        #region Internal variables
        private int _id = 0;
        private int _sequence = 0;
        /// <summary>
        /// Strings start empty rather than null, so a bound view shows blank text before any value
        /// arrives.
        /// </summary>
        private string _name = string.Empty;
        private string _duration = string.Empty;
        private string _note = string.Empty;
        #endregion
        #region Public Properties
        /// <summary>
        /// Id of the summary
        /// </summary>
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                // The notification fires even when the value is unchanged, since no equality check
                // comes before it.
                NotifyChanged("Id");
            }
        }
        /// <summary>
        /// Sequence of the summary
        /// </summary>
        public int Sequence 
        { 
            get { return _sequence; }
            set
            {
                _sequence = value;
                NotifyChanged("Sequence");
            }
        }
        /// <summary>
        /// Name of the Summary
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyChanged("Name");
            }
        }

        /// <summary>
        /// Duration of the protocol
        /// </summary>
        public string Duration 
        {
            get { return _duration; }
            set
            {
                _duration = value;
                NotifyChanged("Duration");
            }
        }
        /// <summary>
        /// Note of this Protocol
        /// </summary>
        public string Note 
        {
            get { return _note; }
            set
            {
                _note = value;
                NotifyChanged("Note");
            }
        }

        #endregion
    }
}
