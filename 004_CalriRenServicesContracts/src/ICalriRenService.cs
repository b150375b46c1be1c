/*
 * Declares the main WCF service contract. Every operation takes one request object and returns its
 * own response object, and each is marked with the CODE.Framework Rest attribute for HTTP POST.
 * The operations fall into groups: database setup, stored settings, clients, client devices,
 * notes, frequency pairs, protocols, and client copies of protocols and frequency pairs. Because
 * the interface fixes the operation names and message types, renaming a method or swapping its
 * request type changes what every caller must send.
 */
using System.ServiceModel;
using CODE.Framework.Services.Contracts;

namespace CalriRen.Services.Contracts
{
    /// <summary>
    /// The contract namespace qualifies the operation names and message types on the wire.
    /// IProtocolImportExportService and IReportService declare the same namespace, so changing it
    /// here alone puts this contract in a different namespace from the other two.
    /// </summary>
    [ServiceContract(Namespace = "http://www.yourdomain.com/service")]
    public interface ICalriRenService
    {
        /// <summary>
        /// Uses the bare BaseRequest and BaseResponse rather than a dedicated pair, so the call
        /// carries no payload of its own beyond what those base types hold.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        BaseResponse PingService(BaseRequest request);

        //  other service methods

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        WriteAccessResponse GetWriteAccess(WriteAccessRequest request);

        /// <summary>
        /// The main, client and network databases each get their own request and response types, so
        /// the three setup calls cannot be swapped by passing one request type to another
        /// operation.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        InitialiseDataBaseResponse InitialiseDataBase(InitialiseDataBaseRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        InitialiseClientDataBaseResponse InitialiseClientDataBase(InitialiseClientDataBaseRequest request);

        /// <summary>
        /// The type names spell this one Database, unlike the DataBase spelling on the two
        /// operations above; callers must match each spelling exactly.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        InitialiseNetworkDatabaseResponse InitialiseNetworkDatabase(InitialiseNetworkDatabaseRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GenerateTestDataResponse GenerateTestData(GenerateTestDataRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        RuntimeScriptsResponse RuntimeScripts(RuntimeScriptsRequest request);

        /// <summary>
        /// The standard protocol version has its own Get and Save operations further down, separate
        /// from this update call.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        StandardProtocolUpdateResponse StandardProtocolUpdate(StandardProtocolUpdateRequest request);

        /// <summary>
        /// From here on, stored settings come in Get and Save pairs, each with its own request and
        /// response types, so adding a setting means adding two operations and four message types.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetDatabaseDetailsResponse GetDatabaseDetails(GetDatabaseDetailsRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveDatabaseDetailsResponse SaveDatabaseDetails(SaveDatabaseDetailsRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetComPortPreferenceResponse GetComPortPreference(GetComPortPreferenceRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveComPortPreferenceResponse SaveComPortPreference(SaveComPortPreferenceRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetMultiUserPreferenceResponse GetMultiUserPreference(GetMultiUserPreferenceRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveMultiUserPreferenceResponse SaveMultiUserPreference(SaveMultiUserPreferenceRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetHasMigratedToAppDataResponse GetHasMigratedToAppData(GetHasMigratedToAppDataRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveHasMigratedToAppDataResponse SaveHasMigratedToAppData(SaveHasMigratedToAppDataRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetStandardProtocolVersionResponse GetStandardProtocolVersion(GetStandardProtocolVersionRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveStandardProtocolVersionResponse SaveStandardProtocolVersion(SaveStandardProtocolVersionRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetProfileResponse GetProfile(GetProfileRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveProfileResponse SaveProfile(SaveProfileRequest request);

        /// <summary>
        /// Clients can be read three ways: a single client, a single client by details, and a list
        /// through GetClients.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientResponse GetClient(GetClientRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientByDetailsResponse GetClientByDetails(GetClientByDetailsRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientsResponse GetClients(GetClientsRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveClientResponse SaveClient(SaveClientRequest request);

        /// <summary>
        /// The expiration can be saved on its own through SaveClientExpiration without sending a
        /// whole client through SaveClient; GetExpiration and SaveExpiration below form a second
        /// get and save pair.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveClientExpirationResponse SaveClientExpiration(SaveClientExpirationRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        DeleteClientResponse DeleteClient(DeleteClientRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetExpirationResponse GetExpiration(GetExpirationRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveExpirationResponse SaveExpiration(SaveExpirationRequest request);

        /// <summary>
        /// The method takes its own UpdatePatientClientRequest type rather than reusing
        /// SaveClientRequest.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        UpdatePatientClientResponse UpdatePatientClient(UpdatePatientClientRequest request);

        /// <summary>
        /// Client devices can be looked up by record, by device ID or by client ID, or fetched all
        /// at once. SaveClientDevices is the only save operation for devices, and its name is
        /// plural.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientDeviceResponse GetClientDevice(GetClientDeviceRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientDeviceByDeviceIDResponse GetClientDeviceByDeviceID(GetClientDeviceByDeviceIDRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientDevicesByClientIDResponse GetClientDevicesByClientID(GetClientDevicesByClientIDRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientDevicesResponse GetClientDevices(GetClientDevicesRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveClientDevicesResponse SaveClientDevices(SaveClientDevicesRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        DeleteClientDeviceResponse DeleteClientDevice(DeleteClientDeviceRequest request);

        /// <summary>
        /// Notes can be read singly, all together, or per client.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetNoteResponse GetNote(GetNoteRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetNotesResponse GetNotes(GetNotesRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientNotesResponse GetClientNotes(GetClientNotesRequest request);

        /// <summary>
        /// The operation name is plural, but its message types are singular. Callers invoke
        /// SaveClientNotes and pass a SaveClientNoteRequest.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveClientNoteResponse SaveClientNotes(SaveClientNoteRequest request);

        /// <summary>
        /// Frequency pairs have single and batch versions of both get and save. They can also be
        /// fetched or deleted as a group by protocol ID.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetFrequencyPairResponse GetFrequencyPair(GetFrequencyPairRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetFrequencyPairByProtocolIDResponse GetFrequencyPairByProtocolID(GetFrequencyPairByProtocolIDRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetFrequencyPairsResponse GetFrequencyPairs(GetFrequencyPairsRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetFrequencyPairsByProtocolIDResponse GetFrequencyPairsByProtocolID(GetFrequencyPairsByProtocolIDRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveFrequencyPairResponse SaveFrequencyPair(SaveFrequencyPairRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveFrequencyPairsResponse SaveFrequencyPairs(SaveFrequencyPairsRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        DeleteFrequencyPairResponse DeleteFrequencyPair(DeleteFrequencyPairRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        DeleteFrequencyPairsByProtocolIDResponse DeleteFrequencyPairsByProtocolID(DeleteFrequencyPairsByProtocolIDRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetProtocolResponse GetProtocol(GetProtocolRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetProtocolByDetailsResponse GetProtocolByDetails(GetProtocolByDetailsRequest request);

        /// <summary>
        /// Protocols can be listed with or without their frequencies. The two operations use
        /// separate response types, so a caller picks the shape it needs by the operation it calls.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetProtocolsListResponse GetProtocolsList(GetProtocolsListRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetProtocolsListWithFrequenciesResponse GetProtocolsListWithFrequencies(GetProtocolsListWithFrequenciesRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetStandardProtocolsResponse GetStandardProtocols(GetStandardProtocolsRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveProtocolResponse SaveProtocol(SaveProtocolRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        DeleteProtocolResponse DeleteProtocol(DeleteProtocolRequest request);

        /// <summary>
        /// DeleteProtocols and ClearProtocols take different request types, and nothing in this
        /// contract says how they differ in effect.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        DeleteProtocolsResponse DeleteProtocols(DeleteProtocolsRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        ClearProtocolsResponse ClearProtocols(ClearProtocolsRequest request);

        /// <summary>
        /// The client operations mirror the frequency pair and protocol groups above, with separate
        /// message types for the client copies.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientFrequencyPairResponse GetClientFrequencyPair(GetClientFrequencyPairRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientFrequencyPairsByProtocolIDResponse GetClientFrequencyPairsByProtocolID(GetClientFrequencyPairsByProtocolIDRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveClientFrequencyPairResponse SaveClientFrequencyPair(SaveClientFrequencyPairRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveClientFrequencyPairsResponse SaveClientFrequencyPairs(SaveClientFrequencyPairsRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        DeleteClientFrequencyPairResponse DeleteClientFrequencyPair(DeleteClientFrequencyPairRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientProtocolResponse GetClientProtocol(GetClientProtocolRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientProtocolsByIDResponse GetClientProtocolsByID(GetClientProtocolsByIDRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        GetClientProtocolsResponse GetClientProtocols(GetClientProtocolsRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveClientProtocolResponse SaveClientProtocol(SaveClientProtocolRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveClientProtocolsResponse SaveClientProtocols(SaveClientProtocolsRequest request);

        /// <summary>
        /// Takes and returns the same message types as SaveClientProtocols. The two operations
        /// therefore accept identical payloads and are told apart only by operation name.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        SaveClientProtocolsResponse ImportProtocols(SaveClientProtocolsRequest request);

        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        DeleteClientProtocolResponse DeleteClientProtocol(DeleteClientProtocolRequest request);

        /// <summary>
        /// Like ClearProtocols, this has its own request type, distinct from DeleteClientProtocol.
        /// </summary>
        [OperationContract]
        [Rest(Method = RestMethods.Post)]
        ClearClientProtocolsResponse ClearClientProtocols(ClearClientProtocolsRequest request);
    }
}
