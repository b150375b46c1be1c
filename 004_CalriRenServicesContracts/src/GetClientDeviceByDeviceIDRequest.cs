/*
 * Asks for a device by its text DeviceID, which starts empty.
 */
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    public class GetClientDeviceByDeviceIDRequest
    {
        [DataMember(IsRequired = true)]
        public string DeviceID { get; set; } = string.Empty;
    }
}
