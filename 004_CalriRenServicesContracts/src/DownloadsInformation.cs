/*
 * Flattens one frequency pair of a client's protocol into a single row. It holds client and
 * protocol links, a protocol-level Sequence, Instr2 and ModeNote, and then the pair's own ID,
 * sequence, settings and timestamps.
 */
using System;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    public class DownloadsInformation
    {
        [DataMember(IsRequired = true)]
        public int ID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int ClientID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int ProtocolID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int Sequence { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string Instr2 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string ModeNote { get; set; } = string.Empty;

        /// <summary>
        /// NewSequence is a decimal, unlike the int Sequence and FrequencyPairSequence, so it can
        /// hold a fractional value such as 1.5; it starts at -1.
        /// </summary>
        [DataMember(IsRequired = true)]
        public decimal NewSequence { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int FrequencyPairID { get; set; } = -1;

        /// <summary>
        /// BankU is an int that starts at -1, like the ID fields.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int BankU { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string Ctop { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public int FrequencyPairSequence { get; set; } = -1;

        /// <summary>
        /// Waveshape and Polarity have no initializer and start at the enum's zero value.
        /// </summary>
        [DataMember(IsRequired = true)]
        public WaveShape Waveshape { get; set; }

        [DataMember(IsRequired = true)]
        public Polarity Polarity { get; set; }

        [DataMember(IsRequired = true)]
        public bool Active { get; set; } = false;

        [DataMember(IsRequired = true)]
        public decimal Frequency1 { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public decimal Frequency2 { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int Current { get; set; } = -1;

        /// <summary>
        /// Duration is an int here, as in the frequency pair contracts, not the "0h 0m" text of
        /// ClientProtocolInformation.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int Duration { get; set; } = -1;
        
        [DataMember(IsRequired = true)]
        public DateTime DateCreated { get; set; }

        [DataMember(IsRequired = true)]
        public DateTime DateModified { get; set; }
    }
}
