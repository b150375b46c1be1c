/*
 * Bundles one ClientInformation with a list of ClientProtocolInformation; when built in code, both
 * start as non-null blank values.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace CalriRen.Services.Contracts
{
    [DataContract]
    public class PrescriptionInformation
    {
        [DataMember(IsRequired = true)]
        public List<ClientProtocolInformation> Protocols { get; set; } = new List<ClientProtocolInformation>();

        [DataMember(IsRequired = true)]
        public ClientInformation Client { get; set; } = new ClientInformation();
    }
}
