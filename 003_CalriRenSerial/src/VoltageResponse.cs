/*
 * Result of GetVoltage; on success Voltage carries a sentence ready to display.
 */
namespace CalriRen.Serial
{
    public class VoltageResponse : BaseComResponse
    {
        public string Voltage { get; set; } = string.Empty;
    }
}
