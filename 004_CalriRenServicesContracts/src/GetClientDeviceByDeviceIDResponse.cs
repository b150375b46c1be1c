/*
 * Returns one device with the shared success and failure fields; Device starts as a blank
 * instance, not null.
 */
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    public class GetClientDeviceByDeviceIDResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public ClientDeviceInformation Device { get; set; } = new ClientDeviceInformation();
    }
}
