/*
 * Result of GetProtocols, holding each parsed protocol with its pairs and usage.
 */
using System.Collections.Generic;

namespace CalriRen.Serial
{
    public class ProtocolsResponse : BaseComResponse
    {
        public List<ProtocolModel> Protocols { get; set; } = new List<ProtocolModel>();
    }
}
