/*
 * Adds an optional byte array for a report to the shared success and failure response.
 */
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    public class BaseReportResponse : BaseResponse
    {
        [DataMember(IsRequired = false)]
        public byte[] ReportBytes { get; set; }
    }
}
