/*
 * Returns a client's devices as a list, which starts empty, with the shared success and failure
 * fields.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace CalriRen.Services.Contracts
{
    public class GetClientDevicesByClientIDResponse : BaseResponse
    {
        [DataMember(IsRequired= true)]
        public List<ClientDeviceInformation> Devices { get; set; } = new List<ClientDeviceInformation>();
    }
}
