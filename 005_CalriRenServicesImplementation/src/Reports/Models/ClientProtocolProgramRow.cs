/*
 * Holds one row of a client protocol program, with every column stored as a string,
 * numeric-looking ones such as frequencies, current and duration included.
 */
namespace CalriRen.Services.Implementation.Reports.Models
{
    public class ClientProtocolProgramRow
    {
        public string ID { get; set; }
        public string ProtocolSequence { get; set; }
        public string ProtocolName { get; set; }
        public string Sequence { get; set; }
        public string Active { get; set; }
        public string Waveshape { get; set; }
        public string Freq1 { get; set; }
        public string Freq2 { get; set; }
        public string Current { get; set; }
        public string Duration { get; set; }
        public string Polarity { get; set; }
        public string Mode { get; set; }
        public string Note { get; set; }
    }
}
