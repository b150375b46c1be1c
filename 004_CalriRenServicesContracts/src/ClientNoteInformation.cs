/*
 * A single free-text note tied to a client through ClientID, as carried in
 * ClientInformation.Notes.
 */
using System;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    /// <summary>
    /// DateCreated is nullable here, unlike the timestamps of the other contracts, and starts as
    /// null; Edited is the only optional member and starts false.
    /// </summary>
    [DataContract]
    public class ClientNoteInformation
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
        /// Note
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// DateCreated
        /// </summary>
        [DataMember(IsRequired = true)]
        public DateTime? DateCreated { get; set; }

        /// <summary>
        /// Edited
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool Edited { get; set; } = false;
    }
}
