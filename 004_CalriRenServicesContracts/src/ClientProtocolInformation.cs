/*
 * Describes one protocol as assigned to a client. It links ClientID and ProtocolID, holds copies
 * of the protocol's names, and keeps its own ordered list of ClientFrequencyPairInformation items.
 * It also has a sequence position, a print flag, and edit and delete flags.
 * PrescriptionInformation holds a list of these beside a ClientInformation.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace CalriRen.Services.Contracts
{
    /// <summary>
    /// Duration is text and starts as "0h 0m", an hours-then-minutes form, whereas the frequency
    /// items in Frequencies keep Duration as an int. Unlike the other client contracts, both
    /// Deleted and Edited are marked required here. Strings start empty, ints at -1, Frequencies as
    /// an empty list, and the two dates at DateTime.MinValue.
    /// </summary>
    public class ClientProtocolInformation
    {
        /// <summary>
        /// ID
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ID { get; set; } = -1;

        /// <summary>
        /// ClientID
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ClientID { get; set; } = -1;

        /// <summary>
        /// ProtocolID
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ProtocolID { get; set; } = -1;

        /// <summary>
        /// ProtocolName
        /// </summary>
        [DataMember(IsRequired = true)]
        public string ProtocolName { get; set; } = string.Empty;

        /// <summary>
        /// ProtocolFullName
        /// </summary>
        [DataMember(IsRequired = true)]
        public string ProtocolFullName { get; set; } = string.Empty;

        /// <summary>
        /// Instr2
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Instr2 { get; set; } = string.Empty;

        /// <summary>
        /// Note
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// Sequence
        /// </summary>
        [DataMember(IsRequired = true)]
        public int Sequence { get; set; } = -1;

        /// <summary>
        /// Duration
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Duration { get; set; } = "0h 0m";

        /// <summary>
        /// IsPrint
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool IsPrint { get; set; } = false;

        /// <summary>
        /// DateCreated
        /// </summary>
        [DataMember(IsRequired = true)]
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// DateModified
        /// </summary>
        [DataMember(IsRequired = true)]
        public DateTime DateModified { get; set; }

        /// <summary>
        /// Frequencies
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<ClientFrequencyPairInformation> Frequencies { get; set; } = new List<ClientFrequencyPairInformation>();

        /// <summary>
        /// Deleted
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool Deleted { get; set; } = false;

        /// <summary>
        /// Edited
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool Edited { get; set; } = false;
    }
}
