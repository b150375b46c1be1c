/*
 * Declares the messages for setting up and maintaining the database and for the stored preferences
 * and profiles. They cover write access checks, creating the local, client and network databases,
 * running scripts, applying standard protocol updates, and reading or saving database details.
 * They also cover the migration and protocol version flags, the COM port and multi-user settings,
 * and profiles. Each request is paired with a response derived from BaseResponse, and a request
 * with no members only selects the operation. Booleans start false, integers at -1 or 0 and
 * strings empty, so a response that is never filled in reads as not done or not set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CalriRen.Services.Contracts
{
    #region Database

    public class WriteAccessRequest
    {
    }

    public class WriteAccessResponse : BaseResponse
    {
        /// <summary>
        /// Starts false, so a response that is never filled in reports no write access.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool HasWriteAccess { get; set; } = false;
    }

    public class InitialiseDataBaseRequest
    {
        /// <summary>
        /// Only changes the logged wording ("re-initialized").
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool Resetting { get; set; } = false;
    }

    public class InitialiseDataBaseResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public bool Initialised { get; set; } = false;

        /// <summary>
        /// True when the database file was created by this call.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool New { get; set; } = false;
    }

    public class InitialiseClientDataBaseRequest
    {
    }

    /// <summary>
    /// Carries the same pair of flags as InitialiseDataBaseResponse, here for the client database.
    /// </summary>
    public class InitialiseClientDataBaseResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public bool Initialised { get; set; } = false;

        [DataMember(IsRequired = true)]
        public bool New { get; set; } = false;
    }

    public class InitialiseNetworkDatabaseRequest
    {
        /// <summary>
        /// The network folder that holds (or will hold) the shared database.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string FilePath { get; set; } = string.Empty;
    }

    public class InitialiseNetworkDatabaseResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public bool Initialised { get; set; } = false;
    }

    public class GenerateTestDataRequest
    {
    }

    public class GenerateTestDataResponse : BaseResponse
    {
        /// <summary>
        /// Starts empty, so an empty string means no message was returned.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string GeneratedMessage { get; set; } = string.Empty;
    }

    public class RuntimeScriptsRequest
    {
        /// <summary>
        /// When true, the scripts run against the database in NetworkDatabasePath instead of the
        /// local one.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool IsMultiUser { get; set; } = false;

        /// <summary>
        /// Pairs with IsMultiUser and must hold the network database path whenever IsMultiUser is
        /// true.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string NetworkDatabasePath { get; set; } = string.Empty;
    }

    public class RuntimeScriptsResponse : BaseResponse
    {
    }

    public class StandardProtocolUpdateRequest
    {
        /// <summary>
        /// Paths of the "Index_DateTime.sqlite" standard protocol files; the latest one is applied.
        /// </summary>
        [DataMember(IsRequired = true)]
        public List<string> SqliteFiles { get; set; } = new List<string>();
    }

    public class StandardProtocolUpdateResponse : BaseResponse
    {
        /// <summary>
        /// False until the call sets it, so an unfilled response reads as not updated.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool Updated { get; set; } = false;
    }

    public class GetDatabaseDetailsRequest
    {
        /// <summary>
        /// Empty means the local database.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string ConnectionString { get; set; } = string.Empty;
    }

    public class GetDatabaseDetailsResponse : BaseResponse
    {
        /// <summary>
        /// Starts as an empty DatabaseDetailsInformation, never null, even before any details are
        /// read.
        /// </summary>
        [DataMember(IsRequired = true)]
        public DatabaseDetailsInformation DatabaseDetails { get; set; } = new DatabaseDetailsInformation();
    }

    public class SaveDatabaseDetailsRequest
    {
        /// <summary>
        /// -1 until set; a real version number must replace it.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int Version { get; set; } = -1;
    }

    public class SaveDatabaseDetailsResponse : BaseResponse
    {
        /// <summary>
        /// A save also returns a DatabaseDetailsInformation, which stays empty until the call fills
        /// it.
        /// </summary>
        [DataMember(IsRequired = true)]
        public DatabaseDetailsInformation DatabaseDetails { get; set; } = new DatabaseDetailsInformation();
    }

    public class GetHasMigratedToAppDataRequest
    {
    }

    public class GetHasMigratedToAppDataResponse : BaseResponse
    {
        /// <summary>
        /// False until the call sets it.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool HasMigrated { get; set; } = false;
    }

    /// <summary>
    /// Has no members, so it can only record one state; nothing in this message can set the flag
    /// back to false.
    /// </summary>
    public class SaveHasMigratedToAppDataRequest
    {
    }

    public class SaveHasMigratedToAppDataResponse : BaseResponse
    {
    }

    public class GetStandardProtocolVersionRequest
    {
    }

    public class GetStandardProtocolVersionResponse : BaseResponse
    {
        /// <summary>
        /// -1 until a stored version is read.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int Version { get; set; } = -1;
    }

    public class SaveStandardProtocolVersionRequest
    {
        /// <summary>
        /// -1 until set.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int NewVersion { get; set; } = -1;
    }

    public class SaveStandardProtocolVersionResponse : BaseResponse
    {
    }

    #endregion

    #region Preferences

    public class GetComPortPreferenceRequest
    {
    }

    public class GetComPortPreferenceResponse : BaseResponse
    {
        /// <summary>
        /// 0 means no port chosen, as in ProfileInformation.ComPort.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int Port { get; set; } = 0;
    }

    public class SaveComPortPreferenceRequest
    {
        /// <summary>
        /// 0 here is the same "no port" value that GetComPortPreferenceResponse uses.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int Port { get; set; } = 0;
    }

    public class SaveComPortPreferenceResponse : BaseResponse
    {
        /// <summary>
        /// The save response repeats a Port value, which stays 0 until the call fills it.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int Port { get; set; } = 0;
    }

    public class GetMultiUserPreferenceRequest
    {
    }

    public class GetMultiUserPreferenceResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public bool IsMultiUser { get; set; } = false;

        /// <summary>
        /// Empty until set; it is read together with IsMultiUser and NetworkLocationReset.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string NetworkDataBaseLocation { get; set; } = string.Empty;

        /// <summary>
        /// True when a stored network location could not be used and the preference was set back
        /// to single user.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool NetworkLocationReset { get; set; } = false;
    }

    public class SaveMultiUserPreferenceRequest
    {
        [DataMember(IsRequired = true)]
        public bool IsMultiUser { get; set; } = false;

        /// <summary>
        /// Empty by default, so a multi-user save must fill it in to name a location.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string NetworkDataBaseLocation { get; set; } = string.Empty;

        /// <summary>
        /// When true, a network database is created at NetworkDataBaseLocation instead of an
        /// existing one being required there.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool NewDatabase { get; set; } = false;
    }

    public class SaveMultiUserPreferenceResponse : BaseResponse
    {
    }

    public class GetProfileRequest
    {
    }

    public class GetProfileResponse : BaseResponse
    {
        /// <summary>
        /// A single profile here and a list in GetProfilesResponse; both start non-null.
        /// </summary>
        [DataMember(IsRequired = true)]
        public ProfileInformation Profile { get; set; } = new ProfileInformation();
    }

    public class GetProfilesResponse : BaseResponse
    {
        [DataMember(IsRequired = true)]
        public List<ProfileInformation> Profiles { get; set; } = new List<ProfileInformation>();
    }

    public class SaveProfileRequest
    {
        [DataMember(IsRequired = true)]
        public ProfileInformation Profile { get; set; } = new ProfileInformation();
    }

    public class SaveProfileResponse : BaseResponse
    {
    }

    #endregion
}
