/*
 * Holds one protocol step for a detail listing. ProtocolID is the only int column; the code, name,
 * type and step settings (waveshape, frequencies, current, duration, polarity, mode and
 * TotalDuration) are all strings.
 */
using System;

namespace CalriRen.Services.Implementation.Reports.Models
{
    public class ProtocolDetailRow
    {
        public int ProtocolID { get; set; }
        public string ProtocolCode { get; set; }
        public string ProtocolName { get; set; }
        public string Type { get; set; }
        public string Sequence { get; set; }
        public string Waveshape { get; set; }
        public string Frequency1 { get; set; }
        public string Frequency2 { get; set; }
        public string Current { get; set; }
        public string Duration { get; set; }
        public string Polarity { get; set; }
        public string Mode { get; set; }
        public string TotalDuration { get; set; }
    }
}
