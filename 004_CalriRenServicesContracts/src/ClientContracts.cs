/*
 * Declares the request and response messages for client records, client devices and client notes.
 * Each operation pairs a request, which names the target or carries the data, with a response
 * derived from BaseResponse. Requests derived from BaseRequest add no members, so the record they
 * address can only be named through the base class. The other requests carry their own client ID
 * or payload. On a newly constructed message every collection and nested object starts non-null,
 * strings start empty and integer IDs start at -1 as the unset value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    #region Clients

    public class GetClientRequest : BaseRequest
    {
    }

    /// <summary>
    /// The client starts as an empty ClientInformation, so a response that is never filled in still
    /// holds an object rather than null.
    /// </summary>
    public class GetClientResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public ClientInformation Client { get; set; } = new ClientInformation();
    }

    /// <summary>
    /// All three values are matched as text; DateCreated is the short date string of the client's
    /// creation date.
    /// </summary>
    public class GetClientByDetailsRequest
    {
        [DataMember(IsRequired = true)]
        public string PatientNumber { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string LastName { get; set; } = string.Empty;

        /// <summary>
        /// Because the match is on text, a date written in another format, for example with day and
        /// month in the other order, will not match.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string DateCreated { get; set; } = string.Empty;
    }

    public class GetClientByDetailsResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public ClientInformation Client { get; set; } = new ClientInformation();
    }

    /// <summary>
    /// Has no filter fields; the response carries the short ClientQuickInformation form of each
    /// client, not full records.
    /// </summary>
    public class GetClientsRequest
    {
    }

    public class GetClientsResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public List<ClientQuickInformation> Clients { get; set; } = new List<ClientQuickInformation>();
    }

    public class SaveClientRequest
    {
        [DataMember(IsRequired = true)]
        public ClientInformation Client { get; set; } = new ClientInformation();
    }

    public class SaveClientResponse : BaseResponse
    {
    }

    public class SaveClientExpirationRequest
    {
        /// <summary>
        /// -1 is the unset value and must be replaced by a real client ID.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ClientID { get; set; } = -1;

        /// <summary>
        /// A plain DateTime cannot be null, so this message has no way to send "no expiry"; the
        /// nullable date in SaveExpirationRequest can.
        /// </summary>
        [DataMember(IsRequired = true)]
        public DateTime ExpirationDate { get; set; }
    }

    public class SaveClientExpirationResponse : BaseResponse
    {
    }

    public class DeleteClientRequest : BaseRequest
    {
    }

    public class DeleteClientResponse : BaseResponse
    {
    }

    /// <summary>
    /// ID is the client's ID.
    /// </summary>
    public class GetExpirationRequest : BaseRequest
    {
    }

    public class GetExpirationResponse : BaseResponse
    {
        /// <summary>
        /// Stays null when the client has no expiry stored.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DateTime? ExpirationDate { get; set; }
    }

    /// <summary>
    /// ID is the client's ID.
    /// </summary>
    public class SaveExpirationRequest : BaseRequest
    {
        /// <summary>
        /// Null is a valid value here, matching the null that GetExpirationResponse holds for a
        /// client with no stored expiry.
        /// </summary>
        [DataMember(IsRequired = false)]
        public DateTime? ExpirationDate { get; set; }
    }

    public class SaveExpirationResponse : BaseResponse
    {
    }

    /// <summary>
    /// ID is the client's ID; Date is the new prescription (script) date.
    /// </summary>
    public class SavePrescriptionDateRequest : BaseRequest
    {
        [DataMember(IsRequired = true)]
        public DateTime Date { get; set; }
    }

    public class SavePrescriptionDateResponse : BaseResponse
    {
    }

    public class UpdatePatientClientRequest
    {
        /// <summary>
        /// The payload is a prescription, not a ClientInformation record.
        /// </summary>
        [DataMember(IsRequired = true)]
        public PrescriptionInformation Prescription { get; set; } = new PrescriptionInformation();
    }

    public class UpdatePatientClientResponse : BaseResponse
    {
    }

    #endregion

    #region Client Devices

    /// <summary>
    /// Starts as an empty list, so a response with no devices holds an empty list rather than null.
    /// </summary>
    public class GetClientDevicesResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public List<ClientDeviceInformation> Devices { get; set; } = new List<ClientDeviceInformation>();
    }

    public class SaveClientDevicesRequest
    {
        /// <summary>
        /// The whole list goes in one request, so several devices can be saved in one call.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<ClientDeviceInformation> Devices { get; set; } = new List<ClientDeviceInformation>();
    }

    public class SaveClientDevicesResponse : BaseResponse
    {
    }

    public class DeleteClientDeviceRequest : BaseRequest
    {
    }

    public class DeleteClientDeviceResponse : BaseResponse
    {
    }

    #endregion

    #region Client Notes

    public class GetNoteRequest : BaseRequest
    {
    }

    public class GetNoteResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public ClientNoteInformation Note { get; set; } = new ClientNoteInformation();
    }

    public class GetNotesRequest
    {
    }

    public class GetNotesResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public List<ClientNoteInformation> Notes { get; set; } = new List<ClientNoteInformation>();
    }

    public class GetClientNotesRequest
    {
        /// <summary>
        /// -1 until set; notes are requested for one client at a time.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ClientID { get; set; } = -1;
    }

    public class GetClientNotesResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public List<ClientNoteInformation> Notes { get; set; } = new List<ClientNoteInformation>();
    }

    public class SaveClientNoteRequest
    {
        /// <summary>
        /// Despite the singular class name this takes a list; ClientNoteAddViewModel sends a
        /// one-element list when it stores a note directly.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<ClientNoteInformation> Notes { get; set; } = new List<ClientNoteInformation>();
    }

    public class SaveClientNoteResponse : BaseResponse
    {
    }

    public class DeleteClientNoteResponse : BaseResponse
    {
    }

    public class ClearClientNotesResponse : BaseResponse
    {
    }

    #endregion
}
