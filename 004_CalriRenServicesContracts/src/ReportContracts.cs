/*
 * Declares the messages for reading protocols from a CSV file and writing them to one. A read
 * names the file and returns the protocols. A write names the file, passes the protocols, chooses
 * whether their frequency pairs are included, and returns the path that was written.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    #region Csv

    public class GetProtocolsFromCsvRequest
    {
        [DataMember(IsRequired = true)]
        public string FilePath { get; set; } = string.Empty;
    }

    public class GetProtocolsFromCsvResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public List<ProtocolInformation> Protocols { get; set; } = new List<ProtocolInformation>();
    }

    public class SaveProtocolsToCsvRequest
    {
        [DataMember(IsRequired = true)]
        public string FilePath { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public List<ProtocolInformation> Protocols { get; set; } = new List<ProtocolInformation>();

        /// <summary>
        /// False by default, so frequency pairs are left out unless the caller asks for them.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool IncludeFrequencyPairs { get; set; } = false;
    }

    /// <summary>
    /// FilePath echoes the file written.
    /// </summary>
    public class SaveProtocolsToCsvResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public string FilePath { get; set; } = string.Empty;
    }

    #endregion
}
