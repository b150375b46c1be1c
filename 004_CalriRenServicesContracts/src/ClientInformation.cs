/*
 * Carries a client's full record across the service boundary. It holds identity and patient
 * number, contact details, the doctor name, a script date pair and timestamps, with the client's
 * notes and devices as nested lists. Each nested ClientNoteInformation and ClientDeviceInformation
 * item carries its own ClientID beside this record's ID. When built in code, strings start empty,
 * ints at -1 and both lists empty, so a new instance has no null strings or lists.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace CalriRen.Services.Contracts
{
    /// <summary>
    /// Hours and Minutes are separate ints, each starting at -1 rather than the int default of 0,
    /// which sets them apart from an explicit zero. ScriptDate and ScriptExpires are nullable and
    /// start as null, while DateCreated and DateModified start at DateTime.MinValue. Every member
    /// is marked required, so under DataContractSerializer a payload missing any of them, including
    /// Notes and Devices, fails to deserialize. A nullable date must still be present, even if its
    /// value is null. That serializer does not run the initializers, so the empty defaults hold
    /// only for objects built in code.
    /// </summary>
    [DataContract]
    public class ClientInformation
    {
        /// <summary>
        /// ID
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ID { get; set; } = -1;

        /// <summary>
        /// PatientNumber
        /// </summary>
        [DataMember(IsRequired = true)]
        public string PatientNumber { get; set; } = string.Empty;

        /// <summary>
        /// FirstName
        /// </summary>
        [DataMember(IsRequired = true)]
        public string FirstName { get; set; } = string.Empty;

        /// <summary>
        /// LastName
        /// </summary>
        [DataMember(IsRequired = true)]
        public string LastName { get; set; } = string.Empty;

        /// <summary>
        /// Address
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Address { get; set; } = string.Empty;

        /// <summary>
        /// City
        /// </summary>
        [DataMember(IsRequired = true)]
        public string City { get; set; } = string.Empty;

        /// <summary>
        /// State
        /// </summary>
        [DataMember(IsRequired = true)]
        public string State { get; set; } = string.Empty;

        /// <summary>
        /// ZipCode
        /// </summary>
        [DataMember(IsRequired = true)]
        public string ZipCode { get; set; } = string.Empty;

        /// <summary>
        /// Country
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Country { get; set; } = string.Empty;

        /// <summary>
        /// HomePhone
        /// </summary>
        [DataMember(IsRequired = true)]
        public string HomePhone { get; set; } = string.Empty;

        /// <summary>
        /// WorkPhone
        /// </summary>
        [DataMember(IsRequired = true)]
        public string WorkPhone { get; set; } = string.Empty;

        /// <summary>
        /// CellPhone
        /// </summary>
        [DataMember(IsRequired = true)]
        public string CellPhone { get; set; } = string.Empty;

        /// <summary>
        /// Hours
        /// </summary>
        [DataMember(IsRequired = true)]
        public int Hours { get; set; } = -1;

        /// <summary>
        /// Minutes
        /// </summary>
        [DataMember(IsRequired = true)]
        public int Minutes { get; set; } = -1;

        /// <summary>
        /// DoctorName
        /// </summary>
        [DataMember(IsRequired = true)]
        public string DoctorName { get; set; } = string.Empty;

        /// <summary>
        /// Email
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Email { get; set; } = string.Empty;

        /// <summary>
        /// ScriptDate
        /// </summary>
        [DataMember(IsRequired = true)]
        public DateTime? ScriptDate { get; set; }

        /// <summary>
        /// ScriptExpires
        /// </summary>
        [DataMember(IsRequired = true)]
        public DateTime? ScriptExpires { get; set; }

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
        /// Notes
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<ClientNoteInformation> Notes { get; set; } = new List<ClientNoteInformation>();

        /// <summary>
        /// Devices
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<ClientDeviceInformation> Devices { get; set; } = new List<ClientDeviceInformation>();
    }
}
