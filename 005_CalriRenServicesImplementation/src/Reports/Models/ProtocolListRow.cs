/*
 * Holds one row of a protocol list, with every column, IsStandard included, stored as text.
 */
namespace CalriRen.Services.Implementation.Reports.Models
{
    public class ProtocolListRow
    {
        public string ProtocolID { get; set; }
        public string ProtocolName { get; set; }
        public string Duration { get; set; }
        public string IsStandard { get; set; }
    }
}
