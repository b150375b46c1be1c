/*
 * Defines a protocol by its code and names, with its list of FrequencyPairInformation items and
 * flags for standard status and selection.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace CalriRen.Services.Contracts
{
    public class ProtocolInformation
    {
        [DataMember(IsRequired = true)]
        public int ID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string ProtocolCode { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string ProtocolName { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string ProtocolFullName { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public bool IsStandard { get; set; } = false;

        /// <summary>
        /// ClonedFromID starts at -1, the same starting value as ID.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ClonedFromID { get; set; } = -1;

        /// <summary>
        /// IsSelect and IsStandard both start false.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool IsSelect { get; set; } = false;

        [DataMember(IsRequired = true)]
        public DateTime DateCreated { get; set; }

        [DataMember(IsRequired = true)]
        public DateTime DateModified { get; set; }

        /// <summary>
        /// FrequencyPairs starts as an empty list; each item carries its own ProtocolID, separate
        /// from this record's ID.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<FrequencyPairInformation> FrequencyPairs { get; set; } = new List<FrequencyPairInformation>();
    }
}
