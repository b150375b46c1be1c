/*
 * Pairs a file path with the protocols read from it and a FullyImported flag that starts false.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace CalriRen.Services.Contracts
{
    [DataContract]
    public class RuntimeFileImportInformation
    {
        [DataMember(IsRequired = true)]
        public string FilePath { get; set; } = string.Empty;

        /// <summary>
        /// Protocols is optional; under DataContractSerializer an absent list stays null rather
        /// than empty, since initializers are not run.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<ProtocolInformation> Protocols { get; set; } = new List<ProtocolInformation>();

        [DataMember(IsRequired = true)]
        public bool FullyImported { get; set; } = false;
    }
}
