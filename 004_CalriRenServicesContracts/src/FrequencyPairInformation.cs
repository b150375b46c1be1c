/*
 * One frequency pair belonging to a protocol through ProtocolID, ordered by Sequence and listed in
 * ProtocolInformation.FrequencyPairs. ClientFrequencyPairInformation repeats these fields and adds
 * a client link, an Active flag and a Mode.
 */
using System;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    public class FrequencyPairInformation
    {
        [DataMember(IsRequired = true)]
        public int ID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int ProtocolID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string Ctop { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public int Sequence { get; set; } = -1;

        /// <summary>
        /// Frequencies are decimals, so non-integer values keep their exact base-10 digits; both
        /// start at -1.
        /// </summary>
        [DataMember(IsRequired = true)]
        public decimal Frequency1 { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public decimal Frequency2 { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int Current { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public int Duration { get; set; } = -1;

        /// <summary>
        /// Waveshape and Polarity start at the enum's zero value.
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
        /// Edited, Deleted and IsSelected are the only optional members, and each starts false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool Edited { get; set; } = false;

        [DataMember(IsRequired = false)]
        public bool Deleted { get; set; } = false;

        [DataMember(IsRequired = false)]
        public bool IsSelected { get; set; } = false;
    }
}
