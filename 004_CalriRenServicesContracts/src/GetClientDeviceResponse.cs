/*
 * Has the same shape as the by-DeviceID response: one device, starting blank, plus the shared
 * success fields.
 */
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    public class GetClientDeviceResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public ClientDeviceInformation Device { get; set; } = new ClientDeviceInformation();
    }
}
