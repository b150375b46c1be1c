/*
 * A trimmed client summary with the identifying, location, doctor and last-modified fields of
 * ClientInformation, without contact details, notes or devices.
 */
using System;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    /// <summary>
    /// Each member matches the same-named member of ClientInformation and has the same starting
    /// value: empty strings, ID at -1 and DateModified at DateTime.MinValue. Adding a field to
    /// ClientInformation does not add it here.
    /// </summary>
    public class ClientQuickInformation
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
        /// State
        /// </summary>
        [DataMember(IsRequired = true)]
        public string State { get; set; } = string.Empty;

        /// <summary>
        /// Country
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Country { get; set; } = string.Empty;

        /// <summary>
        /// DoctorName
        /// </summary>
        [DataMember(IsRequired = true)]
        public string DoctorName { get; set; } = string.Empty;

        /// <summary>
        /// DateModified
        /// </summary>
        [DataMember(IsRequired = true)]
        public DateTime DateModified { get; set; }
    }
}
