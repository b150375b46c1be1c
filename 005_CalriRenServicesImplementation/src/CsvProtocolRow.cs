/*
 * Holds the protocol columns of one CSV row under a data contract, with every member required. ID
 * starts at -1, IsStandard at 0, Code and Name as empty text, and ProtocolDateCreated as null.
 */
using System.Runtime.Serialization;

namespace CalriRen.Services.Implementation
{
    [DataContract]
    public class CsvProtocolRow
    {
        [DataMember(IsRequired = true)]
        public int ID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string Code { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Name { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public int IsStandard { get; set; } = 0;

        [DataMember(IsRequired = true)]
        public string ProtocolDateCreated { get; set; }
    }
}
