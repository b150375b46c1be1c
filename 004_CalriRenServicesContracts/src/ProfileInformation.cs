/*
 * Holds one profile record of office, contact and licence details. It keeps ten fixed doctor-name
 * slots rather than a list, plus a serial port number and timestamps.
 */
using System;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    /// <summary>
    /// Every member is marked required, so under DataContractSerializer a payload lacking any of
    /// them, even an unused Doctor10, fails to deserialize. An empty string still counts as
    /// present.
    /// </summary>
    [DataContract]
    public class ProfileInformation
    {
        [DataMember(IsRequired = true)]
        public int ID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string LicenseNumber { get; set; } = string.Empty;

        /// <summary>
        /// ComPort starts at 0, unlike the -1 used for ID, so a fresh profile reads as port 0.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ComPort { get; set; } = 0;

        [DataMember(IsRequired = true)]
        public string Office { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Address1 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Address2 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string City { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string State { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string ZipCode { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Country { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Comments { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Phone1 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Phone2 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string CellPhone { get; set; } = string.Empty;

        /// <summary>
        /// Doctor1 through Doctor10 are ten separate required strings, each starting empty. Storing
        /// an eleventh name needs a new member, and reading them together means naming each
        /// property, because they are not a collection.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Doctor1 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Doctor2 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Doctor3 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Doctor4 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Doctor5 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Doctor6 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Doctor7 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Doctor8 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Doctor9 { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Doctor10 { get; set; } = string.Empty;

        /// <summary>
        /// DateCreated and DateModified have no initializer and start at DateTime.MinValue.
        /// </summary>
        [DataMember(IsRequired = true)]
        public DateTime DateCreated { get; set; }

        [DataMember(IsRequired = true)]
        public DateTime DateModified { get; set; }
    }
}
