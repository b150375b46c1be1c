/*
 * Asks for a client's devices; ClientID here starts at 0, not -1.
 */
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    public class GetClientDevicesByClientIDRequest
    {
        [DataMember(IsRequired = true)]
        public int ClientID { get; set; } = 0;
    }
}
