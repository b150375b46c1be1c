/*
 * Describes one device linked to a client through ClientID. It also holds a display name, two
 * timestamps and edit and delete flags, and is exchanged as a data contract.
 */
using System;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    [DataContract]
    public class ClientDeviceInformation
    {
        [DataMember(IsRequired = true)]
        public DateTime DateCreated { get; set; }

        [DataMember(IsRequired = true)]
        public DateTime DateModified { get; set; }

        [DataMember(IsRequired = true)]
        public int ID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string DeviceID { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public int ClientID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string DeviceName { get; set; } = string.Empty;

        /// <summary>
        /// Edited is the only member here that may be absent from a payload; every other member is
        /// marked required.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool Edited { get; set; } = false;

        [DataMember(IsRequired = true)]
        public bool Deleted { get; set; } = false;
    }
}
