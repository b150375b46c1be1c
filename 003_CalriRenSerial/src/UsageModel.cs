/*
 * Holds one run from the device's usage log as text, filled by GetProtocols from J reply lines.
 */
namespace CalriRen.Serial
{
    public class UsageModel
    {
        public int ProtocolNumber { get; set; }
        public string? Duration { get; set; }
        public string? Voltage { get; set; }
        public string? StartTime { get; set; }
        public string? EndTime { get; set; }
        public string? Status { get; set; }
    }
}
