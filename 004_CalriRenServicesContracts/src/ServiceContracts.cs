/*
 * Defines the request and response shapes for listing, reporting, saving, deleting, importing and
 * exporting protocols and for reading and saving usage records. It also holds a report-parameter
 * struct, the enums those messages use, and a helper that maps Cultures values to culture codes.
 * Each operation pairs a request with a response that derives from BaseResponse or
 * BaseReportResponse. List and object members start as empty instances rather than null when built
 * with new. ContractUtilities keeps one shared static table, which it fills from Description
 * attributes on the first GetCultureCode call and then reads on every later call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace CalriRen.Services.Contracts {

    #region Protocols

    #region Get Protocol Lists

    /// <summary>
    /// A request with no members of its own names the operation by its type alone; the listing,
    /// clear and get-all requests below follow the same pattern.
    /// </summary>
    public class GetProtocolsListReportRequest
    {
    }

    [DataContract]
    public class GetProtocolsListWithFrequenciesRequest {
    }

    [DataContract]
    public class GetProtocolsListWithFrequenciesResponse : BaseResponse {
        /// <summary>
        /// The list starts empty, so a response built with new that finds no protocols still
        /// returns a list with zero items and never null.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<ProtocolInformation> Protocols = new List<ProtocolInformation>();
    }

    /// <summary>
    /// Report responses add nothing here; anything they return comes from BaseReportResponse.
    /// </summary>
    public class GetProtocolsListReportResponse : BaseReportResponse
    {
    }

    [DataContract]
    public class GetStandardProtocolsRequest {
        /// <summary>
        /// Frequency pairs are left out unless the caller sets this to true.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool IncludeFrequencyPairs { get; set; } = false;
    }

    [DataContract]
    public class GetStandardProtocolsResponse : BaseResponse {
        [DataMember(IsRequired = true)]
        public List<ProtocolInformation> Protocols = new List<ProtocolInformation>();
    }

    public class GetProtocolUsageReportRequest
    {
        /// <summary>
        /// The items are UsageInformation records even though the member is named Protocols, so the
        /// report is built from usage data.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<UsageInformation> Protocols = new List<UsageInformation>();
    }

    public class GetProtocolUsageReportResponse : BaseReportResponse
    {
    }

    public class GetProtocolsDetailReportRequest
    {
        [DataMember(IsRequired = true)]
        public List<ProtocolInformation> Protocols = new List<ProtocolInformation>();
    }

    public class GetProtocolsDetailReportResponse : BaseReportResponse
    {
    }

    public class GetClientProtocolsReportRequest
    {
        [DataMember(IsRequired = true)]
        public ClientInformation Client = new ClientInformation();

        [DataMember(IsRequired = true)]
        public List<ClientProtocolInformation> Protocols = new List<ClientProtocolInformation>();

        [DataMember(IsRequired = true)]
        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// Only the client report request has a summary switch, and it starts off.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool IsSummary { get; set; } = false;

        [DataMember(IsRequired = true)]
        public bool ShowClient { get; set; } = true;

        /// <summary>
        /// Here ShowClient and PatientReport both default to true, while the prescription report
        /// request below defaults both to false, so a caller who leaves them unset gets different
        /// output from the two reports.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool PatientReport { get; set; } = true;

        /// <summary>
        /// Duration is free text that starts as "0h 0m"; nothing in these contracts parses or
        /// checks it.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Duration { get; set; } = "0h 0m";
    }

    public class GetClientProtocolsReportResponse : BaseReportResponse
    {
    }

    public class GetProtocolsPrescriptionReportRequest
    {
        [DataMember(IsRequired = true)]
        public ClientInformation Client = new ClientInformation();

        [DataMember(IsRequired = true)]
        public List<ClientProtocolInformation> Protocols = new List<ClientProtocolInformation>();

        [DataMember(IsRequired = true)]
        public string Note { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public bool ShowClient { get; set; } = false;

        [DataMember(IsRequired = true)]
        public bool PatientReport { get; set; } = false;

        [DataMember(IsRequired = true)]
        public string Duration { get; set; } = "0h 0m";
    }

    public class GetProtocolsPrescriptionReportResponse : BaseReportResponse
    {
    }

    /// <summary>
    /// Unlike the two report requests above, this one has no ShowClient or PatientReport flags,
    /// only client, protocols, note and duration.
    /// </summary>
    public class GetPatientPrescriptionReportRequest
    {
        [DataMember(IsRequired = true)]
        public ClientInformation Client = new ClientInformation();

        [DataMember(IsRequired = true)]
        public List<ClientProtocolInformation> Protocols = new List<ClientProtocolInformation>();

        [DataMember(IsRequired = true)]
        public string Note { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public string Duration { get; set; } = "0h 0m";
    }

    public class GetPatientPrescriptionReportResponse : BaseReportResponse
    {
    }

    #endregion

    #region Get Protocols

    /// <summary>
    /// Adds no members beyond BaseRequest; the delete, get-usage and delete-usage requests are
    /// built the same way.
    /// </summary>
    public class GetProtocolRequest : BaseRequest
    {
    }

    public class GetProtocolResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public ProtocolInformation Protocol { get; set; } = new ProtocolInformation();
    }

    public class GetProtocolByNameRequest
    {
        public string ProtocolName { get; set; } = string.Empty;
    }

    public class GetProtocolByNameResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public ProtocolInformation Protocol { get; set; } = new ProtocolInformation();
    }

    public class GetProtocolByDetailsRequest
    {
        public string ProtocolCode { get; set; } = string.Empty;

        public string ProtocolName { get; set; } = string.Empty;

        /// <summary>
        /// The creation date is passed as a string, so these contracts fix no date format.
        /// </summary>
        public string DateCreated { get; set; } = string.Empty;
    }

    public class GetProtocolByDetailsResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public ProtocolInformation Protocol { get; set; } = new ProtocolInformation();
    }

    public class SaveProtocolRequest
    {
        [DataMember(IsRequired = true)]
        public ProtocolInformation Protocol { get; set; } = new ProtocolInformation();
    }

    public class SaveProtocolResponse : BaseResponse {
        /// <summary>
        /// Id starts at -1 and keeps that value unless the service sets it.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int Id { get; set; } = -1;
    }

    public class DeleteProtocolRequest : BaseRequest
    {
    }

    public class DeleteProtocolResponse : BaseResponse
    {
    }

    /// <summary>
    /// Batch counterpart of DeleteProtocolRequest, which carries whole ProtocolInformation objects
    /// rather than only ids.
    /// </summary>
    [DataContract]
    public class DeleteProtocolsRequest {
        [DataMember(IsRequired = true)]
        public List<ProtocolInformation> Protocols { get; set; } = new List<ProtocolInformation>();
    }

    [DataContract]
    public class DeleteProtocolsResponse : BaseResponse {
    }

    [DataContract]
    public class ClearProtocolsRequest { 
    }

    [DataContract]
    public class ClearProtocolsResponse : BaseResponse {
    }

    [DataContract]
    public class ProtocolExportRequest
    {
        [DataMember(IsRequired = true)]
        public List<ProtocolInformation> Protocols { get; set; } = new List<ProtocolInformation>();

        [DataMember(IsRequired = true)]
        public string FilePath { get; set; } = string.Empty;

        /// <summary>
        /// Export defaults to None. Because several CryptographyType names share values, comparing
        /// against ICare also matches ICareOrMobile and iCare.
        /// </summary>
        [DataMember(IsRequired = true)]
        public CryptographyType CryptographyType { get; set; } = CryptographyType.None;
    }

    [DataContract]
    public class ProtocolExportResponse : BaseResponse
    {
    }

    [DataContract]
    public class ClientProtocolExportRequest
    {
        [DataMember(IsRequired = true)]
        public List<ClientProtocolInformation> Protocols { get; set; } = new List<ClientProtocolInformation>();

        [DataMember(IsRequired = true)]
        public ClientInformation Client { get; set; } = new ClientInformation();

        [DataMember(IsRequired = true)]
        public string FilePath { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public CryptographyType CryptographyType { get; set; } = CryptographyType.None;
    }

    [DataContract]
    public class ClientProtocolExportResponse : BaseResponse
    {
    }

    #region Protocol Imports
    [DataContract]
    public class ProtocolImportRequest
    {
        [DataMember(IsRequired = true)]
        public string FilePath { get; set; } = string.Empty;

        /// <summary>
        /// The caller chooses between a standard import and a regular one, and the default is
        /// regular.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool StandardImport { get; set; } = false;
    }

    [DataContract]
    public class ProtocolImportResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public List<ProtocolInformation> Protocols { get; set; } = new List<ProtocolInformation>();

        [DataMember(IsRequired = true)]
        public string ImportInformation { get; set; } = string.Empty;

        /// <summary>
        /// Starts false and stays false unless the service sets it.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool AlreadyExists { get; set; } = false;
    }

    [DataContract]
    public class ImportProtocolsRequest
    {
        [DataMember(IsRequired = true)]
        public bool StandardImport { get; set; } = false;

        /// <summary>
        /// The same RuntimeFileImportInformation list type is used in both the request and the
        /// response, so per-file details can be sent in and returned.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<RuntimeFileImportInformation> RuntimeFiles { get; set; } = new List<RuntimeFileImportInformation>();
    }

    [DataContract]
    public class ImportProtocolsResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public string ImportInformation { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public List<RuntimeFileImportInformation> RuntimeFiles { get; set; } = new List<RuntimeFileImportInformation>();
    }

    [DataContract]
    public class ClientProtocolImportRequest
    {
        /// <summary>
        /// ClientID starts at -1 and keeps that value until the caller sets a client.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ClientID { get; set; } = -1;

        [DataMember(IsRequired = true)]
        public string FilePath { get; set; } = string.Empty;

        [DataMember(IsRequired = true)]
        public bool IsPatient { get; set; } = false;
    }

    [DataContract]
    public class ClientProtocolImportResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public List<ClientProtocolInformation> Protocols { get; set; } = new List<ClientProtocolInformation>();

        [DataMember(IsRequired = true)]
        public ClientInformation Client { get; set; } = new ClientInformation();

        [DataMember(IsRequired = true)]
        public string ImportInformation { get; set; } = string.Empty;
    }

    #endregion

    #endregion

    #region Usage

    public class GetUsageRequest : BaseRequest
    {
    }

    public class GetUsageResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public UsageInformation Usage { get; set; } = new UsageInformation();
    }

    public class GetAllUsageRequest
    {
    }

    public class GetAllUsageResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public List<UsageInformation> UsageList { get; set; } = new List<UsageInformation>();
    }

    public class SaveUsageRequest
    {
        /// <summary>
        /// The member is serialized under the name UageList exactly as written, so renaming it
        /// changes the wire contract for both sides.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<UsageInformation> UageList { get; set; } = new List<UsageInformation>();
    }

    public class SaveUsageResponse : BaseResponse
    {
    }

    public class DeleteUsageRequest : BaseRequest
    {
    }

    public class DeleteUsageResponse : BaseResponse
    {
    }

    #endregion

    #endregion

    #region Common

    /// <summary>
    /// Being a struct, this is copied when assigned or passed by value, and its string properties
    /// are null until set. The two helpers join address and name parts and return an empty string
    /// when only separators remain.
    /// </summary>
    public struct ProgramReportParameters
    {
        public int clientID { get; set; }

        public string clientFirstName { get; set; }

        public string clientLastName { get; set; }

        public string address { get; set; }

        public string city { get; set; }

        public string state { get; set; }

        public string zip { get; set; }

        public string homePhone { get; set; }

        public string workPhone { get; set; }

        public string cellPhone { get; set; }

        public string note { get; set; }

        public string doctor { get; set; }

        public string email { get; set; }

        public string maximumRunTime { get; set; }

        public DateTime? expirationDate { get; set; }

        public bool isSummary { get; set; }
        
        public bool showClient { get; set; }

        public bool patientReport { get; set; }

        public string duration { get; set; }

        public string GetCityStateZip()
        {
            // Null parts concatenate as empty text. With city "Austin", state "TX" and zip "78701"
            // the result is "Austin, TX 78701"; with only city "Austin" set it is "Austin,  ",
            // which keeps its trailing spaces.
            string citystatezip = city + ", " + state + " " + zip;
            // Once the comma is stripped, a result made only of spaces counts as empty. For
            // example, ", " with all parts blank becomes " ", which is whitespace, so the method
            // returns string.Empty instead of a lone comma.
            return !string.IsNullOrWhiteSpace(citystatezip.Replace(",", string.Empty)) ? citystatezip : string.Empty;
        }

        public string GetClientName()
        {
            // Names are joined last-name first. With last name "Smith" and no first name the
            // result is "Smith, "; with both names blank the check below returns string.Empty.
            string clientName = clientLastName + ", " + clientFirstName;
            return !string.IsNullOrWhiteSpace(clientName.Replace(",", string.Empty)) ? clientName : string.Empty;
        }
    }

    public static class ContractUtilities
    {
        /// <summary>
        /// The table is public and static, so it is shared by every caller in the process. It stays
        /// empty until the first GetCultureCode call fills it.
        /// </summary>
        public static Dictionary<Cultures, string> CulturesLookup { get; } = new Dictionary<Cultures, string>();

        public static string GetCultureCode(Cultures culture)
        {
            // The table is built only while it is empty, so the reflection over the enum runs once
            // and later calls only do a dictionary read. The lock keeps two first callers from
            // filling it together, and no caller reads it before the fill is done.
            lock (CulturesLookup)
            {
                if (CulturesLookup.Count == 0)
                {
                    foreach (Cultures foundCulture in Enum.GetValues(typeof(Cultures)))
                    {
                        // Get the cultures of the associated defined cultures names
                        string cultureCode = GetEnumDescription(foundCulture);

                        // Add this culture to the list of available cultures
                        CulturesLookup.Add(foundCulture, cultureCode);
                    }
                }
            }

            // If the value passed is not a defined Cultures member, for example an int cast to
            // Cultures, it is not a key in the table and the indexer throws KeyNotFoundException.
            return CulturesLookup[culture];
        }

        /// <summary>
        /// Returns the text of the member's Description attribute when one is present, and
        /// otherwise the member's name.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            // Looking up the field by its name only works for a named member. For an undefined
            // numeric value, ToString yields digits, GetField returns null, and the next line
            // throws.
            FieldInfo fi = value.GetType().GetField(value.ToString());

            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Any())
                return attributes.First().Description;

            // Members without a Description fall back to their name; for example,
            // CryptographyType.None gives "None".
            return value.ToString();
        }
    }

    /// <summary>
    /// Only three distinct values exist: None is 0, CalriRen is 1 and ICare is 2. Because the
    /// aliases share these values, Enum.ToString on an aliased value may return any name that has
    /// that value, which in turn affects what GetEnumDescription returns for it.
    /// </summary>
    public enum CryptographyType {
        None,
        CalriRen,
        ICare,

        /// <summary>
        /// Other names the callers use for the two schemes above; they share those values.
        /// </summary>
        ICareOrMobile = ICare,
        iCare = ICare,
        Custom = CalriRen,
        BlowFish = CalriRen
    }

    /// <summary>
    /// Two values: Practitioner is 0 and Client is 1.
    /// </summary>
    public enum DataBaseType
    {
        Practitioner,

        Client
    }

    /// <summary>
    /// Each member's Description holds the culture code that GetCultureCode returns. A member added
    /// without a Description maps to its own name instead, and since the table fills only once, new
    /// members are picked up only by a process that has not yet called GetCultureCode.
    /// </summary>
    public enum Cultures
    {
        [Description("ar-EG")]
        Arabic_Egypt,

        [Description("ar-IQ")]
        Arabic_Iraq,

        [Description("ar-LB")]
        Arabic_Lebanon,

        [Description("ar-MA")]
        Arabic_Morocco,

        [Description("ar-OM")]
        Arabic_Oman,

        [Description("ar-QA")]
        Arabic_Qatar,

        [Description("ar-SA")]
        Arabic_SaudiArabia,

        [Description("ar-AE")]
        Arabic_UnitedArabEmirates,

        [Description("en-AU")]
        English_Australia,

        [Description("en-CA")]
        English_Canada,

        [Description("en-IE")]
        English_Ireland,

        [Description("en-NZ")]
        English_NewZealand,

        [Description("en-ZA")]
        English_SouthAfrica,

        [Description("en-GB")]
        English_UnitedKingdom,

        [Description("en-US")]
        English_UnitedStates,
        
        [Description("zh-HK")]
        Chinese_HongKongSAR,

        [Description("zh-MO")]
        Chinese_MacauSAR,

        [Description("zh-CN")]
        Chinese_China,

        [Description("zh-CHS")]
        Chinese_Simplified,

        [Description("zh-SG")]
        Chinese_Singapore,

        [Description("zh-TW")]
        Chinese_Taiwan,

        [Description("zh-CHT")]
        Chinese_Traditional,

        [Description("fr-FR")]
        French,

        [Description("de-DE")]
        German_Germany,

        [Description("de-CH")]
        German_Switzerland,

        [Description("el-GR")]
        Greek_Greece,

        [Description("hi-IN")]
        Hindi_India,

        [Description("it-IT")]
        Italian_Italy,

        [Description("ja-JP")]
        Japanese_Japan,

        [Description("ko-KR")]
        Korean_Korea,

        [Description("ru-RU")]
        Russian_Russia,

        [Description("es-MX")]
        Spanish_Mexico,

        [Description("es-ES")]
        Spanish_Spain,

        [Description("sv-SE")]
        Swedish_Sweden
    }

    #endregion
}
