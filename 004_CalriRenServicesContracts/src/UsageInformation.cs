/*
 * Records one usage entry for a client. It holds the protocol's number, name and code, the
 * frequency settings, and status and timing details, most of them stored as text rather than typed
 * values. Timestamp sits beside DateCreated and DateModified as a third date.
 */
using System;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    public class UsageInformation
    {
        [DataMember(IsRequired = true)]
        public int ID { get; set; } = -1;
        
        [DataMember(IsRequired = true)]
        public int ClientID { get; set; } = -1;
        
        /// <summary>
        /// ProtocolNumber is an int, separate from the ProtocolName and ProtocolCode strings.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ProtocolNumber { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string ProtocolName { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string ProtocolCode { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Instr2 { get; set; } = string.Empty;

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
        /// Log starts at -1, as do Nmc and the other ints.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int Log { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public WaveShape Waveshape { get; set; }
        
        [DataMember(IsRequired = true)]
        public Polarity Polarity { get; set; }

        [DataMember(IsRequired = true)]
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// Minutes is a string here, not an int as in ClientInformation, so any arithmetic on it
        /// needs parsing first.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Minutes { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public DateTime Timestamp { get; set; }

        [DataMember(IsRequired = true)]
        public int Nmc { get; set; } = -1;

        /// <summary>
        /// StartTime and StopTime are strings rather than DateTime values, as are Valid, Voltage
        /// and Sent, so comparing them is textual unless they are parsed.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string StartTime { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string StopTime { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Valid { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Voltage { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Sent { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public DateTime DateCreated { get; set; }

        [DataMember(IsRequired = true)]
        public DateTime DateModified { get; set; }

        /// <summary>
        /// Sequence is declared last but, like the other ints, starts at -1.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int Sequence { get; set; } = -1;
    }
}
