/*
 * Holds one frequency pair as it sits inside a client's protocol, found in
 * ClientProtocolInformation.Frequencies and linked through ProtocolID and ClientID. It repeats the
 * fields of FrequencyPairInformation and adds the client link, an Active flag and a Mode string.
 */
using System;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    [DataContract]
    public class ClientFrequencyPairInformation
    {
        [DataMember(IsRequired = true)]
        public int ID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int ProtocolID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int ClientID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string Ctop { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public int Sequence { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public bool Active { get; set; } = false;

        /// <summary>
        /// Both frequencies start at -1, converted implicitly from the int literal to decimal -1m.
        /// </summary>
        [DataMember(IsRequired = true)]
        public decimal Frequency1 { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public decimal Frequency2 { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int Current { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int Duration { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string Mode { get; set; } = string.Empty;

        /// <summary>
        /// Waveshape and Polarity have no initializer, so they start at the enum's zero value.
        /// </summary>
        [DataMember(IsRequired = true)]
        public WaveShape Waveshape { get; set; }

        [DataMember(IsRequired = true)]
        public Polarity Polarity { get; set; }

        [DataMember(IsRequired = true)]
        public DateTime DateCreated { get; set; }

        [DataMember(IsRequired = true)]
        public DateTime DateModified { get; set; }

        /// <summary>
        /// Edited, Deleted and IsSelected are optional in the contract and, having no initializer,
        /// start false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool Edited { get; set; }

        [DataMember(IsRequired = false)]
        public bool Deleted { get; set; }

        [DataMember(IsRequired = false)]
        public bool IsSelected { get; set; }
    }
}
