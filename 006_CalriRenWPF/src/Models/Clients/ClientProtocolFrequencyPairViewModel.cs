using CalriRen.WPF.Models.FrequencyPair;

namespace CalriRen.WPF.Models.Clients
{
    /// <summary>
    /// Row model for one frequency pair of a client protocol: a protocol bank pair
    /// (FrequencyPairViewModel) plus the client, active flag and mode of ClientFrequencyPairInformation.
    /// </summary>
    public class ClientProtocolFrequencyPairViewModel : FrequencyPairViewModel
    {
        private int _clientID = -1;
        private bool _active;
        private string _mode = string.Empty;

        public int ClientID
        {
            get => _clientID;
            set
            {
                _clientID = value;
                NotifyChanged(nameof(ClientID));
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

        public string Mode
        {
            get => _mode;
            set
            {
                _mode = value;
                NotifyChanged(nameof(Mode));
            }
        }
    }
}
