/*
 * Holds one row of protocol usage data: ID and ProtocolNumber are ints, and the string columns
 * cover the protocol's identity, its step settings, minutes, voltage, start and end times and
 * status.
 */
using System;

namespace CalriRen.Services.Implementation.Reports.Models
{
    public class ProtocolUsageRow
    {
        public int ID { get; set; }
        public int ProtocolNumber { get; set; }
        public string ProtocolID { get; set; }
        public string ProtocolCode { get; set; }
        public string ProtocolName { get; set; }
        public string PairSequence { get; set; }
        public string Type { get; set; }
        public string Sequence { get; set; }
        public string Waveshape { get; set; }
        public string Frequency1 { get; set; }
        public string Frequency2 { get; set; }
        public string Current { get; set; }
        public string Duration { get; set; }
        public string Polarity { get; set; }
        public string Mode { get; set; }
        public string Minutes { get; set; }
        /// <summary>
        /// Unlike the other string columns, Instr2 starts as an empty string rather than null, so a
        /// row that never sets it still carries a blank value.
        /// </summary>
        public string Instr2 { get; set; } = string.Empty;
        public string Voltage { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Status { get; set; }
    }
}
