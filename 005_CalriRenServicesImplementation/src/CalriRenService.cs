/*
 * Serves the ICalriRenService contract over SQLite. Nearly every public operation rejects a null
 * request, opens a connection through DatabaseUtilities, hands the work to a connection helper
 * method, and returns either that helper's response or a failure response with a fixed message,
 * while exception detail goes only to LoggingMediator. Save operations choose insert or update
 * from the record's ID: -1 means a new row and a positive value an existing one. Composite
 * operations such as SaveClient, SaveClientProtocol and DeleteClient call other public operations
 * of this class, each opening its own connection, and several of them edit the request's child
 * lists in place before saving. The standard protocol update backs up the database, clears it,
 * runs a SQL file, records the version and reinserts user protocols, restoring the backup when a
 * step fails, while RuntimeScripts applies JSON-described scripts strictly one version at a time.
 */
using CODE.Framework.Core.Newtonsoft;
using CODE.Framework.Core.Utilities;
using CODE.Framework.Services.Client;
using CalriRen.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace CalriRen.Services.Implementation
{
    /// <summary>
    /// The class declares no fields, so instances share nothing with each other. State lives in the
    /// database files and in the static members of DatabaseUtilities read throughout, such as
    /// ConnectionString, MultiUser and DataBaseName, which the multi-user operations switch through
    /// LoadMultiUserDatabase.
    /// </summary>
    [ServiceBehavior(Namespace = "http://www.yourdomain.com/service")]
    public class CalriRenService : ICalriRenService
    {
        #region ClientDevice Service

        /// <summary>
        /// Retrieve a single ClientDevice record from the database using the provided request
        /// </summary>
        /// <param name="request"></param>
        /// <returns>KeyValuePair containing the success value and message produced by the service upon fault</returns>
        public GetClientDeviceResponse GetClientDevice(GetClientDeviceRequest request)
        {
            // This fixed text is all the caller ever sees on failure; the exception itself is
            // written only to the log in the catch block below.
            string failureMessage = "Error while retrieving Client Device.";
            // This default is replaced by the helper's response on success, so it is only returned
            // if the helper returns one without throwing.
            GetClientDeviceResponse response = new GetClientDeviceResponse();

            // A null request produces a failure response instead of an exception, so a caller
            // always receives a response object it can inspect.
            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetClientDeviceResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                // The using block disposes the connection even when the helper throws; the
                // explicit Close inside it only runs on the success path.
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // The helper builds the whole response, including Success and
                    // FailureInformation, so this method adds nothing to the outcome except the
                    // exception handling around it. Any ID, including zero or negative, is passed
                    // through unchecked.
                    response = connection.GetClientDeviceRecord(request.ID);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                // Every exception type is caught here, so database, I/O and helper errors all turn
                // into the same generic failure response.
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetClientDeviceResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Looks a device up by its DeviceID value rather than by the row ID used in
        /// GetClientDevice; the value is passed to the helper without any range or null check.
        /// </summary>
        public GetClientDeviceByDeviceIDResponse GetClientDeviceByDeviceID(GetClientDeviceByDeviceIDRequest request)
        {
            string failureMessage = "Error while retrieving Client Device.";
            GetClientDeviceByDeviceIDResponse response = new GetClientDeviceByDeviceIDResponse();

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetClientDeviceByDeviceIDResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // The helper decides what an unknown DeviceID produces; this method returns
                    // that response as it is.
                    response = connection.GetClientDeviceRecordByDeviceID(request.DeviceID);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetClientDeviceByDeviceIDResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Returns all device rows belonging to one client. ClientID is not range-checked, so a
        /// zero or negative value reaches the helper, which decides what an empty match means.
        /// </summary>
        public GetClientDevicesByClientIDResponse GetClientDevicesByClientID(GetClientDevicesByClientIDRequest request)
        {
            string failureMessage = "Error while retrieving Client Devices.";
            GetClientDevicesByClientIDResponse response = new GetClientDevicesByClientIDResponse();

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetClientDevicesByClientIDResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // The same helper is also called directly by GetClient on its own connection,
                    // so changes to its response shape affect both paths.
                    response = connection.GetClientDeviceRecordsByClientID(request.ClientID);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetClientDevicesByClientIDResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to retrieve all ClientDevice records
        /// </summary>
        /// <param name="request"></param>
        /// <returns>GetClientDevicesResponse</returns>
        public GetClientDevicesResponse GetClientDevices(GetClientDevicesRequest request)
        {
            // Apart from the null check, nothing in the request is read; every device row is
            // requested.
            string failureMessage = "Error while retrieving Client Devices.";
            GetClientDevicesResponse response = new GetClientDevicesResponse();

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetClientDevicesResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // The helper returns the full list, so the cost grows with the number of
                    // stored devices.
                    response = connection.GetClientDeviceRecords();
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetClientDevicesResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save ClientDevice information to the database
        /// Note: Determines whether the provided ClientDevice list needs to be inserted or updated
        /// </summary>
        /// <param name="request"></param>
        /// <returns>KeyValuePair containing the success value and message produced by the service upon fault</returns>
        public SaveClientDevicesResponse SaveClientDevices(SaveClientDevicesRequest request)
        {
            // Saves a mixed list in one call: items are split into new and existing rows, inserts
            // run first and updates second, all on one connection.
            string failureMessage = "Error while saving Client Devices.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new SaveClientDevicesResponse { Success = false, FailureInformation = failureMessage };
            }

            // A null list is rejected, but an empty list is not: it passes through, both
            // collections stay null, no helper runs, and the freshly created response is returned
            // with whatever Success value that type starts with.
            if (request.Devices == null)
            {
                LoggingMediator.Log("\r\nProvided Device List was NULL.", LogEventType.Error);
                return new SaveClientDevicesResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                // The lists stay null until an item needs them, and the null state is what tells
                // the steps below whether any inserts or updates exist.
                List<ClientDeviceInformation> updateCollection = null;
                List<ClientDeviceInformation> insertCollection = null;

                // Partition rule: ID -1 goes to the insert list, ID greater than zero to the
                // update list, and any other ID is dropped without a message. For IDs [-1, 5, 0,
                // 7] the insert list holds the -1 item, the update list holds 5 and 7, and the 0
                // item is not saved at all.
                foreach (ClientDeviceInformation device in request.Devices)
                {
                    if (device.ID == -1)
                    {
                        if (insertCollection == null)
                            insertCollection = new List<ClientDeviceInformation>();

                        insertCollection.Add(device);
                    }
                    else if (device.ID > 0)
                    {
                        if (updateCollection == null)
                            updateCollection = new List<ClientDeviceInformation>();

                        updateCollection.Add(device);
                    }
                }

                // Holds the response of the last helper that ran; when nothing runs, this default
                // is what is returned.
                SaveClientDevicesResponse saveResponse = new SaveClientDevicesResponse();

                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();

                    // Inserts run before updates. The inserted-row count is discarded; only the
                    // helper's response is kept.
                    if (insertCollection != null)
                        saveResponse = connection.InsertClientDeviceRecords(insertCollection, out int count);

                    // Updates run only when there were no inserts or the inserts succeeded. If the
                    // insert helper failed, its response is returned and updates are skipped; if
                    // both run, the update response overwrites the insert response, so an insert
                    // result is not visible to the caller.
                    if (updateCollection != null && (insertCollection == null || saveResponse.Success))
                        saveResponse = connection.UpdateClientDeviceRecords(updateCollection, out int count);
                    connection.Close();
                }

                return saveResponse;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SaveClientDevicesResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Deletes one device row by its ID. Used directly by callers and also by
        /// SaveClientAssociated and DeleteClient, which ignore or only count its Success.
        /// </summary>
        public DeleteClientDeviceResponse DeleteClientDevice(DeleteClientDeviceRequest request)
        {
            string failureMessage = "Error while deleting Client Device.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new DeleteClientDeviceResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                // Replaced by the helper's response when the ID is valid; the deleted-row count
                // from the helper is not inspected.
                DeleteClientDeviceResponse response = new DeleteClientDeviceResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();

                    // IDs of zero or below raise an exception that the catch turns into the
                    // generic failure message, so the reason reaches only the log, not the caller.
                    if (request.ID > 0)
                        response = connection.DeleteClientDeviceRecord(request.ID, out int count);
                    else
                        throw new Exception("Request ID was not greater than 0. Unexpected value provided.");
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new DeleteClientDeviceResponse { Success = false, FailureInformation = failureMessage };
            }
        }
        #endregion ClientDevice Service

        #region ClientFrequencyPair Service

        /// <summary>
        /// Retrieve a single ClientFrequencyPair record from the database using the provided request
        /// </summary>
        /// <param name="request"></param>
        /// <returns>KeyValuePair containing the success value and message produced by the service upon fault</returns>
        public GetClientFrequencyPairResponse GetClientFrequencyPair(GetClientFrequencyPairRequest request)
        {
            // Fetches one client frequency pair by its row ID, rejecting IDs below one before any
            // connection is opened.
            string failureMessage = "Error while retrieving Client Frequency Pair.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetClientFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }

            // Unlike GetClientDevice, invalid IDs are stopped here, so the helper only ever
            // receives IDs of one or more.
            if (request.ID < 1)
            {
                LoggingMediator.Log("\r\nProvided Client Frequency Pair ID was less than one.", LogEventType.Error);
                return new GetClientFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }

            // Created outside the try because it is replaced by the helper's response; the catch
            // never returns it.
            GetClientFrequencyPairResponse response = new GetClientFrequencyPairResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // The helper's response is returned unchanged, including its own Success and
                    // FailureInformation.
                    response = connection.GetClientFrequencyPairRecord(request.ID);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetClientFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Retrieve the ClientFrequencyPair records from the database based on the provided ProtocolID
        /// </summary>
        /// <param name="request"></param>
        /// <returns>KeyValuePair containing the success value and message produced by the service upon fault</returns>
        public GetClientFrequencyPairsByProtocolIDResponse GetClientFrequencyPairsByProtocolID(GetClientFrequencyPairsByProtocolIDRequest request)
        {
            // Returns every client frequency pair linked to one client protocol. ProtocolID is
            // passed through without a range check.
            string failureMessage = "Error while retrieving Client Frequency Pairs.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetClientFrequencyPairsByProtocolIDResponse { Success = false, FailureInformation = failureMessage };
            }

            GetClientFrequencyPairsByProtocolIDResponse response = new GetClientFrequencyPairsByProtocolIDResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // The same helper is used by GetClientProtocolsByID and DeleteClientProtocol
                    // on their own open connections, so its results feed three operations.
                    response = connection.GetClientFrequencyPairRecordsByProtocolID(request.ProtocolID);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetClientFrequencyPairsByProtocolIDResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save ClientFrequencyPair information to the database
        /// Note: Determines whether the provided ClientFrequencyPair needs to be inserted or updated
        /// </summary>
        /// <param name="request"></param>
        /// <returns>KeyValuePair containing the success value and message produced by the service upon fault</returns>
        public SaveClientFrequencyPairResponse SaveClientFrequencyPair(SaveClientFrequencyPairRequest request)
        {
            // Saves one client frequency pair by wrapping it in a one-element list and reusing the
            // bulk insert and update helpers.
            string failureMessage = "Error while saving Client Frequency Pair.";
            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new SaveClientFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }

            // A null pair is rejected before opening the database, so the ID checks below can read
            // it.
            if (request.FrequencyPair == null)
            {
                LoggingMediator.Log("\r\nProvided Client Frequency Pair was NULL.", LogEventType.Error);
                return new SaveClientFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                SaveClientFrequencyPairResponse response = new SaveClientFrequencyPairResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();

                    // ID -1 means the pair is new; the bulk helper's plural response is copied
                    // field by field into this single-pair response type.
                    if (request.FrequencyPair.ID == -1)
                    {
                        // The third argument passed as false is interpreted by the insert helper;
                        // the inserted count is discarded.
                        SaveClientFrequencyPairsResponse saveResponse = connection.InsertClientFrequencyPairRecords(new List<ClientFrequencyPairInformation> { request.FrequencyPair }, out int count, false);
                        response.Success = saveResponse.Success;
                        response.FailureInformation = saveResponse.FailureInformation;
                        request.FrequencyPair.DateCreated = DateTime.Now;
                    }
                    else
                    {
                        // Existing pairs go through the bulk update helper as a one-element list;
                        // its Success and FailureInformation are copied across the same way as for
                        // inserts.
                        if (request.FrequencyPair.ID > 0)
                        {
                            SaveClientFrequencyPairsResponse saveResponse = connection.UpdateClientFrequencyPairRecords(new List<ClientFrequencyPairInformation> { request.FrequencyPair }, out int count);
                            response.Success = saveResponse.Success;
                            response.FailureInformation = saveResponse.FailureInformation;
                        }
                        else
                        {
                            // IDs of zero or below -1 throw, so the caller gets the generic
                            // failure message and the reason is only logged.
                            throw new Exception("Request ID was neither -1 nor greater than 0. Unexpected value provided.");
                        }
                    }
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SaveClientFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save ClientFrequencyPair information to the database
        /// Note: Determines whether the provided ClientFrequencyPair list needs to be inserted or updated
        /// </summary>
        /// <param name="request"></param>
        /// <returns>KeyValuePair containing the success value and message produced by the service upon fault</returns>
        public SaveClientFrequencyPairsResponse SaveClientFrequencyPairs(SaveClientFrequencyPairsRequest request)
        {
            #region Error checking
            // Saves a list of client frequency pairs using the same split as SaveClientDevices,
            // but an empty list is treated as an error here.
            string failureMessage = "Error while saving Client Frequency Pairs.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new SaveClientFrequencyPairsResponse { Success = false, FailureInformation = failureMessage };
            }

            // Null and empty lists are both rejected, so at least one item reaches the partition
            // step.
            if (request.FrequencyPairs == null)
            {
                LoggingMediator.Log("\r\nProvided Client Frequency Pairs List was NULL.", LogEventType.Error);
                return new SaveClientFrequencyPairsResponse { Success = false, FailureInformation = failureMessage };
            }

            // This check matters to SaveClientProtocolFrequencyPairs, which guards against calling
            // this method with an empty list.
            if (request.FrequencyPairs.Count < 1)
            {
                LoggingMediator.Log("\r\nProvided Client Frequency Pairs List was empty.", LogEventType.Error);
                return new SaveClientFrequencyPairsResponse { Success = false, FailureInformation = failureMessage };
            }
            #endregion Error checking

            try
            {
                List<ClientFrequencyPairInformation> updateCollection = null;
                List<ClientFrequencyPairInformation> insertCollection = null;

                // Same partition rule as SaveClientDevices: -1 inserts, positive IDs update, and
                // any other ID is skipped. A list holding only skipped IDs passes the empty check
                // but calls no helper and returns the default response.
                foreach (ClientFrequencyPairInformation frequencyPair in request.FrequencyPairs)
                {
                    if (frequencyPair.ID == -1)
                    {
                        if (insertCollection == null)
                            insertCollection = new List<ClientFrequencyPairInformation>();

                        insertCollection.Add(frequencyPair);
                    }
                    else if (frequencyPair.ID > 0)
                    {
                        if (updateCollection == null)
                            updateCollection = new List<ClientFrequencyPairInformation>();

                        updateCollection.Add(frequencyPair);
                    }
                }

                // Holds whichever helper response ran last, so the caller sees the update result
                // when both steps run.
                SaveClientFrequencyPairsResponse saveResponse = new SaveClientFrequencyPairsResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();

                    // All new pairs go in one insert call; false is passed through to the helper
                    // as its third argument.
                    if (insertCollection != null)
                        saveResponse = connection.InsertClientFrequencyPairRecords(insertCollection, out int count, false);

                    // Updates are skipped when the insert step failed, so a failed insert leaves
                    // existing pairs unchanged in this call.
                    if (updateCollection != null && (insertCollection == null || saveResponse.Success))
                        saveResponse = connection.UpdateClientFrequencyPairRecords(updateCollection, out int count);

                    connection.Close();
                }

                return saveResponse;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SaveClientFrequencyPairsResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Deletes one client frequency pair by ID; SaveClientProtocolFrequencyPairs calls it for
        /// pairs flagged Deleted.
        /// </summary>
        public DeleteClientFrequencyPairResponse DeleteClientFrequencyPair(DeleteClientFrequencyPairRequest request)
        {
            string failureMessage = "Error while deleting Client Frequency Pair.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new DeleteClientFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                DeleteClientFrequencyPairResponse response = new DeleteClientFrequencyPairResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();

                    // Unlike the other delete operations, an invalid ID returns a specific failure
                    // message directly instead of throwing, so nothing is logged; the return
                    // inside using still disposes the connection.
                    if (request.ID > 0)
                        response = connection.DeleteClientFrequencyPairRecord(request.ID, out int count);
                    else
                        return new DeleteClientFrequencyPairResponse { Success = false, FailureInformation = "Request ID was not greater than 0. Unexpected value provided." };
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new DeleteClientFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }
        }
        #endregion ClientFrequencyPair Service

        #region ClientProtocol Service

        /// <summary>
        /// Retrieve a single ClientProtocol record from the database using the provided request
        /// </summary>
        /// <param name="request"></param>
        /// <returns>KeyValuePair containing the success value and message produced by the service upon fault</returns>
        public GetClientProtocolResponse GetClientProtocol(GetClientProtocolRequest request)
        {
            // Fetches one client protocol by row ID, rejecting IDs below one before touching the
            // database.
            string failureMessage = "Error while retrieving Client Protocol.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetClientProtocolResponse { Success = false, FailureInformation = failureMessage };
            }

            // The guard keeps zero and negative IDs away from the helper; the caller gets the
            // generic message and the log gets the specific reason.
            if (request.ID < 1)
            {
                LoggingMediator.Log("\r\nProvided Client Protocol ID was less than one.", LogEventType.Error);
                return new GetClientProtocolResponse { Success = false, FailureInformation = failureMessage };
            }

            GetClientProtocolResponse response = new GetClientProtocolResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // Only the protocol row is returned here; frequency pairs are not attached,
                    // unlike GetClientProtocolsByID.
                    response = connection.GetClientProtocolRecord(request.ID);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetClientProtocolResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Retrieve ClientProtocol records from the database using the Client's ID
        /// Note: Also retrieves the related Client Frequency Pairs
        /// </summary>
        /// <param name="request"></param>
        /// <returns>KeyValuePair containing the success value and message produced by the service upon fault</returns>
        public GetClientProtocolsByIDResponse GetClientProtocolsByID(GetClientProtocolsByIDRequest request)
        {
            // Returns the protocols for one ID and fills each protocol's Frequencies from the
            // frequency pair table on the same connection.
            string failureMessage = "Error while retrieving Client Protocols.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetClientProtocolsByIDResponse { Success = false, FailureInformation = failureMessage };
            }

            // The request ID is passed to the helper unchanged; what it matches against is decided
            // by the helper.
            GetClientProtocolsByIDResponse response = new GetClientProtocolsByIDResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // Frequencies are only attached when this response succeeded and holds at
                    // least one protocol; otherwise it is returned as the helper built it.
                    response = connection.GetClientProtocolsRecordsByID(request.ID);
                    if (response != null && response.Success && response.Protocols != null && response.Protocols.Count > 0)
                        foreach (ClientProtocolInformation protocol in response.Protocols)
                            if (protocol != null && protocol.ID > 0)
                            {
                                // One extra query runs per protocol, so a client with five
                                // protocols costs six queries on this connection.
                                var protocolFrequencies = connection.GetClientFrequencyPairRecordsByProtocolID(protocol.ID);
                                // Frequencies is only replaced when the lookup succeeded and found
                                // at least one pair; otherwise the protocol keeps whatever the
                                // protocol helper set.
                                if (protocolFrequencies != null && protocolFrequencies.Success && protocolFrequencies.FrequencyPairs != null && protocolFrequencies.FrequencyPairs.Count > 0)
                                    protocol.Frequencies = protocolFrequencies.FrequencyPairs;
                            }
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetClientProtocolsByIDResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to retrieve all ClientProtocol records
        /// </summary>
        /// <param name="request"></param>
        /// <returns>GetClientProtocolsResponse</returns>
        public GetClientProtocolsResponse GetClientProtocols(GetClientProtocolsRequest request)
        {
            // Returns every client protocol without attaching frequency pairs; only a null request
            // is rejected.
            string failureMessage = "Error while retrieving Client Protocols.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetClientProtocolsResponse { Success = false, FailureInformation = failureMessage };
            }

            GetClientProtocolsResponse response = new GetClientProtocolsResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // One helper call; the request's content is not read.
                    response = connection.GetClientProtocolsRecords();
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetClientProtocolsResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save ClientProtocol information to the database
        /// Note: Determines whether the provided ClientProtocol needs to be inserted or updated
        /// </summary>
        /// <param name="request"></param>
        /// <returns>KeyValuePair containing the success value and message produced by the service upon fault</returns>
        public SaveClientProtocolResponse SaveClientProtocol(SaveClientProtocolRequest request)
        {
            // Saves one client protocol and then its frequency pairs. The Deleted flag is checked
            // first, then the ID chooses insert or update, and pair changes are saved only once
            // the protocol has a usable ID.
            string failureMessage = "Error while saving Client Protocol.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new SaveClientProtocolResponse { Success = false, FailureInformation = failureMessage };
            }

            // A null protocol is rejected before opening a connection, since every branch below
            // reads it.
            if (request.Protocol == null)
            {
                LoggingMediator.Log("\r\nProvided Protocol was NULL.", LogEventType.Error);
                return new SaveClientProtocolResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                SaveClientProtocolResponse response = new SaveClientProtocolResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // Deleted takes precedence over the ID. A deleted protocol with an ID of zero
                    // or below was never stored, so nothing is done and the default response is
                    // returned.
                    if (request.Protocol.Deleted)
                    {
                        if (request.Protocol.ID > 0)
                        {
                            // DeleteClientProtocol opens its own connection while this one is
                            // still open, and it also deletes the protocol's frequency pairs; only
                            // its Success and message are copied here.
                            var protocolDeleteResponse = DeleteClientProtocol(new DeleteClientProtocolRequest { ID = request.Protocol.ID });
                            response.Success = protocolDeleteResponse.Success;
                            response.FailureInformation = protocolDeleteResponse.FailureInformation;
                        }
                    }
                    else
                    {
                        // Starts as the request ID so updates keep their ID; for inserts it is
                        // replaced by the new row's ID, and stays -1 if that lookup fails.
                        int newProtocolID = request.Protocol.ID;
                        if (request.Protocol.ID == -1)
                        {
                            // count is the number of inserted rows; the new ID is only looked up
                            // when at least one row was written.
                            response = connection.InsertClientProtocolRecords(new List<ClientProtocolInformation> { request.Protocol }, out int count);
                            if (response.Success && count > 0)
                            {
                                // The new ID is read back as the last inserted protocol on this
                                // same connection, right after the insert and before any other
                                // write on it.
                                var protocolRetrieveResponse = connection.GetClientProtocolRecordLastInserted();
                                // If the lookup fails, newProtocolID stays -1 and the frequency
                                // pair step below is skipped even though the protocol row was
                                // inserted.
                                if (protocolRetrieveResponse != null && protocolRetrieveResponse.Success)
                                    newProtocolID = protocolRetrieveResponse.Protocol.ID;
                            }
                        }
                        else if (request.Protocol.ID > 0)
                        {
                            // An existing protocol that was not Edited is not written, but Success
                            // is set so its frequency pair changes are still saved below.
                            if (request.Protocol.Edited)
                                response = connection.UpdateClientProtocolRecords(new List<ClientProtocolInformation> { request.Protocol }, out int count);
                            else
                                response.Success = true;
                        }
                        else
                            return new SaveClientProtocolResponse { Success = false, FailureInformation = "Request ID was neither -1 nor greater than 0. Unexpected value provided." };

                        // Pairs are saved only after a successful protocol step with a positive
                        // ID. The outcome of saving them is not reflected in the response, which
                        // carries only the protocol result.
                        if (response != null && response.Success && newProtocolID > 0)
                            SaveClientProtocolFrequencyPairs(request, newProtocolID);
                    }
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SaveClientProtocolResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Turns the protocol's Frequencies list into the set of pairs to write: deleted pairs are
        /// removed from the database and the list, unedited pairs are dropped, and new pairs are
        /// given the protocol's ID before one bulk save.
        /// </summary>
        private void SaveClientProtocolFrequencyPairs(SaveClientProtocolRequest request, int newID)
        {
            // Repeats the caller's ID check so this method can be called on its own; a missing ID
            // is logged as information, not as an error.
            if (newID < 1)
            {
                LoggingMediator.Log("\r\nUnable to Save Client Protocol Frequency Pairs, as new ID was less than one.", LogEventType.Information);
                return;
            }

            // been inserted/updated, insert frequency pairs
            int frequencyPairsCount = request.Protocol.Frequencies.Count;
            // Walks the list from the end so that Remove only shifts items already visited. With
            // three pairs, indices 2, 1 and 0 are read in that order and a removal at index 2 does
            // not move index 1 or 0.
            while (frequencyPairsCount-- > 0)
            {
                ClientFrequencyPairInformation frequencyPair = request.Protocol.Frequencies[frequencyPairsCount];

                // Deleted pairs with a stored ID are removed from the database through
                // DeleteClientFrequencyPair on a separate connection; deleted pairs never stored
                // are just dropped. Both leave the list.
                if (frequencyPair.Deleted)
                {
                    if (frequencyPair.ID > 0)
                        DeleteClientFrequencyPair(new DeleteClientFrequencyPairRequest { ID = frequencyPair.ID });
                    request.Protocol.Frequencies.Remove(frequencyPair);
                }
                else
                {
                    // Unedited pairs are dropped so the bulk save only rewrites what changed.
                    if (!frequencyPair.Edited)
                    {
                        request.Protocol.Frequencies.Remove(frequencyPair);
                        continue;
                    }

                    // Only pairs with no protocol yet take the new ID; a pair that already has a
                    // ProtocolID of one or more keeps it.
                    if (frequencyPair.ProtocolID < 1)
                        frequencyPair.ProtocolID = newID;
                }
            }

            // The request's own list has been edited in place, so afterwards it holds only the
            // pairs sent to the save. The empty check keeps SaveClientFrequencyPairs from
            // rejecting an empty list, and that call's result is not used.
            if (request.Protocol.Frequencies.Count > 0)
                SaveClientFrequencyPairs(new SaveClientFrequencyPairsRequest { FrequencyPairs = request.Protocol.Frequencies });
        }

        /// <summary>
        /// Attempts to save ClientProtocol information to the database
        /// Note: Determines whether the provided ClientProtocol list needs to be inserted or updated
        /// </summary>
        /// <param name="request"></param>
        /// <returns>KeyValuePair containing the success value and message produced by the service upon fault</returns>
        public SaveClientProtocolsResponse SaveClientProtocols(SaveClientProtocolsRequest request)
        {
            // Applies a whole set of protocols for one client: an empty list clears the client's
            // protocols, otherwise each protocol is deleted or saved individually and the
            // prescription date is stamped.
            string failureMessage = "Error while saving Client Protocols.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new SaveClientProtocolsResponse { Success = false, FailureInformation = failureMessage };
            }

            // A null list is an error, but an empty list is a valid instruction handled below.
            if (request.Protocols == null)
            {
                LoggingMediator.Log("\r\nProvided Client Protocol List was NULL.", LogEventType.Error);
                return new SaveClientProtocolsResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                SaveClientProtocolsResponse response = new SaveClientProtocolsResponse();
                // An empty list means the client should have no protocols, so everything stored
                // for ClientID is cleared rather than treating it as nothing to do.
                if (request.Protocols.Count < 1)
                {
                    ClearClientProtocolsResponse clearResponse = ClearClientProtocols(new ClearClientProtocolsRequest { ClientID = request.ClientID });
                    // The clear response's fields are copied directly, so a clear failure reaches
                    // the caller with ClearClientProtocols' message.
                    response.Success = clearResponse.Success;
                    response.FailureInformation = clearResponse.FailureInformation;
                }
                else
                {
                    // Starts true and is ANDed with each result, so one failure makes the whole
                    // call fail while the loop still processes the remaining protocols. With three
                    // protocols where the second fails, all three are attempted and saved ends
                    // false.
                    bool saved = true;
                    foreach (var protocol in request.Protocols)
                    {
                        // Each call opens its own connection, so protocols are saved one at a time
                        // and earlier ones stay saved if a later one fails.
                        if (protocol.Deleted)
                            saved &= DeleteClientProtocol(new DeleteClientProtocolRequest { ID = protocol.ID }).Success;
                        else
                            saved &= SaveClientProtocol(new SaveClientProtocolRequest { Protocol = protocol }).Success;
                    }

                    // The client's prescription date is set to now whenever a non-empty list was
                    // processed, whether or not every save succeeded; its result is not checked.
                    SavePrescriptionDate(new SavePrescriptionDateRequest { ID = request.ClientID, Date = DateTime.Now });

                    response.Success = saved;
                    // The generic message is only set on failure; individual protocol messages are
                    // not passed on.
                    response.FailureInformation = saved ? string.Empty : failureMessage;
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SaveClientProtocolsResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Deletes one client protocol row and, when a row was actually removed, each of its client
        /// frequency pairs on the same connection.
        /// </summary>
        public DeleteClientProtocolResponse DeleteClientProtocol(DeleteClientProtocolRequest request)
        {
            string failureMessage = "Error while deleting Client Protocol.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new DeleteClientProtocolResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                // Returned as is only when the helper replaces it; invalid IDs reach the catch
                // instead.
                DeleteClientProtocolResponse response = new DeleteClientProtocolResponse();

                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    if (request.ID > 0)
                    {
                        // count is the number of protocol rows removed and decides whether pair
                        // cleanup runs.
                        response = connection.DeleteClientProtocolRecord(request.ID, out int count);

                        // Pairs are only deleted when the protocol row really existed; a delete
                        // that matched no row leaves any pairs with that protocol ID in place.
                        if (response != null && response.Success && count > 0)
                        {
                            var frequencyPairs = connection.GetClientFrequencyPairRecordsByProtocolID(request.ID);
                            // Pairs are deleted one by one with their results discarded, so the
                            // response reflects only the protocol delete.
                            if (frequencyPairs != null && frequencyPairs.Success && frequencyPairs.FrequencyPairs.Count > 0)
                                foreach (ClientFrequencyPairInformation frequencyPair in frequencyPairs.FrequencyPairs)
                                    if (frequencyPair != null && frequencyPair.ID > 0)
                                        connection.DeleteClientFrequencyPairRecord(frequencyPair.ID, out int _);
                        }
                    }
                    else
                        throw new Exception("Request ID was not greater than 0. Unexpected value provided.");
                    // On the invalid-ID path the throw skips this line and the catch returns the
                    // generic failure.
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new DeleteClientProtocolResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attemps to clear ClientProtcols and ClientFrequencyPairs for the provided client
        /// </summary>
        /// <param name="request"></param>
        /// <returns>ClearClientProtocolsResponse</returns>
        public ClearClientProtocolsResponse ClearClientProtocols(ClearClientProtocolsRequest request)
        {
            // Removes every client protocol and client frequency pair belonging to one client,
            // with protocols cleared first.
            string failureMessage = "Error while deleting Client Protocol.";

            // Starts as a failure and is only switched to success when both clears succeed, so
            // each early exit below returns this failure.
            ClearClientProtocolsResponse response = new ClearClientProtocolsResponse
            {
                Success = false,
                FailureInformation = failureMessage
            };

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return response;
            }

            try
            {
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();

                    // Both clear helpers return a bool and a count; the count is discarded and
                    // only the bool is used.
                    bool protocolsCleared = connection.ClearClientProtocolRecords(request.ClientID, out int _);
                    if (protocolsCleared)
                    {
                        // Pairs are cleared only after the protocols were cleared; if the protocol
                        // clear fails, pairs are left untouched and the failure response is
                        // returned.
                        bool frequencyPairsCleared = connection.ClearClientFrequencyPairs(request.ClientID, out int _);
                        if (frequencyPairsCleared)
                        {
                            response.FailureInformation = string.Empty;
                            response.Success = true;
                        }
                    }

                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new ClearClientProtocolsResponse
                {
                    Success = false,
                    FailureInformation = failureMessage
                };
            }
        }

        /// <summary>
        /// Inserts a client's protocols and their frequency pairs as new rows, one protocol at a
        /// time, stopping at the first failure.
        /// </summary>
        public SaveClientProtocolsResponse ImportProtocols(SaveClientProtocolsRequest request)
        {
            string failureMessage = "\r\nUnable to import Protocols.";
            // The failure message begins with a line break; this early return writes nothing to
            // the log.
            if (request == null || request.Protocols.Count < 1) return new SaveClientProtocolsResponse { Success = false, FailureInformation = failureMessage };

            SaveClientProtocolsResponse response = new SaveClientProtocolsResponse();
            try
            {
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();

                    // Each protocol is reassigned to request.ClientID, so the protocols' own
                    // ClientID values are overwritten on the request objects.
                    foreach (ClientProtocolInformation protocol in request.Protocols)
                    {
                        protocol.ClientID = request.ClientID;
                        // Protocols are inserted one per call so each new row's ID can be found
                        // before its pairs are written.
                        var protocolResponse = connection.InsertClientProtocolRecords(new List<ClientProtocolInformation> { protocol }, out int _);
                        if (protocolResponse == null || !protocolResponse.Success)
                        {
                            LoggingMediator.Log(failureMessage, LogEventType.Information);
                            return new SaveClientProtocolsResponse { Success = false, FailureInformation = failureMessage };
                        }

                        // The new protocol is found by client ID and Sequence, so this relies on
                        // each Sequence being used once per client; a failed lookup stops the
                        // import.
                        var protocolRetrieveResponse = connection.GetClientProtocolRecordByDetails(request.ClientID, protocol.Sequence);
                        if (!(protocolRetrieveResponse != null && protocolRetrieveResponse.Protocol != null) || protocolRetrieveResponse.Protocol.ID < 1)
                        {
                            LoggingMediator.Log(failureMessage, LogEventType.Information);
                            return new SaveClientProtocolsResponse { Success = false, FailureInformation = failureMessage };
                        }

                        // Every pair of the protocol is pointed at the new protocol ID before the
                        // bulk insert; a protocol with no pairs skips this step.
                        if (protocol.Frequencies.Count > 0)
                        {
                            foreach (ClientFrequencyPairInformation frequencyPair in protocol.Frequencies)
                                frequencyPair.ProtocolID = protocolRetrieveResponse.Protocol.ID;

                            var frequencyImportresponse = connection.InsertClientFrequencyPairRecords(protocol.Frequencies, out int _, false);
                            if (frequencyImportresponse == null || !frequencyImportresponse.Success)
                            {
                                // frequency pair(s) failed to insert, but protocol inserted, attempt to remove protocol so that is not left dangling
                                connection.DeleteClientProtocolRecord(protocolRetrieveResponse.Protocol.ID, out int _);
                                // Protocols imported earlier in the loop are not removed here, so
                                // a failure part-way leaves the earlier ones stored.
                                LoggingMediator.Log("\r\nUnable to insert frequency pair. Protocol " + protocolRetrieveResponse.Protocol.ProtocolName + " not imported.", LogEventType.Information);
                                return new SaveClientProtocolsResponse { Success = false, FailureInformation = failureMessage };
                            }
                        }
                    }

                    connection.Close();
                }

                // Success is set only after every protocol and its pairs were inserted.
                response.Success = true;

                return response;
            }
            catch (Exception ex)
            {
                // This catch logs the exception alone, without the failure message that the other
                // paths use.
                LoggingMediator.Log(ex);
                return new SaveClientProtocolsResponse { Success = false, FailureInformation = failureMessage };
            }
        }
        #endregion ClientProtocol Service

        #region Miscellaneous Service

        /// <summary>
        /// Native assemblies are loaded from the service's base directory before logging is
        /// registered, and every construction repeats both steps.
        /// </summary>
        public CalriRenService()
        {
            // To allow us to determine where the running service is located (net472/bin), and use that location
            // to identify the folders that contain native dependencies
            string assemblyLocation = AppDomain.CurrentDomain.BaseDirectory;

            // Load the native assemblies
            SqlServerTypes.Utilities.LoadNativeAssemblies(assemblyLocation);

            // Registering logging here means each operation on this instance can log from its
            // first line.
            Utilities.RegisterLogging();
        }

        /// <summary>
        /// Simple request to test connectivity and respond with success
        /// </summary>
        public BaseResponse PingService(BaseRequest request)
        {
            // The request is not read, so even a null request returns success.
            return new BaseResponse { Success = true };
        }

        /// <summary>
        /// Attempts to find whether the application has access to the local app data path
        /// (Which is used for the Database location)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public WriteAccessResponse GetWriteAccess(WriteAccessRequest request)
        {
            // Holds the failure wording until the write check succeeds, so exactly one of the two
            // messages is logged.
            string logMessage = "Failed to access local database path.";
            WriteAccessResponse response = new WriteAccessResponse();
            // Only the local application data path is checked, not the network database location
            // used in multi-user mode.
            if (DatabaseUtilities.HasWriteAccess(DatabaseUtilities.GetLocalAppDataPath()))
            {
                logMessage = "Application able to access Database.";
                response.HasWriteAccess = true;
            }

            // Success is true for both outcomes; callers must read HasWriteAccess for the answer.
            // Both messages are logged at Critical level.
            response.Success = true;
            LoggingMediator.Log("\r\n" + logMessage + Environment.NewLine, LogEventType.Critical);
            return response;
        }

        /// <summary>
        /// Attempts to creates the database (if the database already exists then this will not affect anything),
        /// Set the write setting (this will record in the database the new version number)
        /// and to populate test data into the database.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public InitialiseDataBaseResponse InitialiseDataBase(InitialiseDataBaseRequest request)
        {
            // Creates or opens the main database; created reports whether it was made on this
            // call.
            string failureMessage = "Error while initialising Database";
            InitialiseDataBaseResponse response = new InitialiseDataBaseResponse();

            try
            {
                // The helper's second argument is passed as zero. If the helper returns false, the
                // default response is returned with nothing logged and no failure text.
                if (DatabaseUtilities.InitialiseDataBase(out bool created, 0))
                {
                    response.Success = true;
                    response.Initialised = true;
                    response.New = created;

                    // Location details use the main database name, its resolved path and the
                    // current connection string, so the log shows which file was initialised.
                    string locationDetails = $"\r\nDetails:" + $"\r\n  - Name: {DatabaseUtilities.DataBaseName}" + $"\r\n  - Location: {DatabaseUtilities.GetDatabasePath(DatabaseUtilities.DataBaseName)}" + $"\r\n  - Connection String: '{DatabaseUtilities.ConnectionString}'";
                    // The Resetting flag only adds the "re-" prefix to the log text; it does not
                    // change what the helper does.
                    string installationDetails = $"\r\nSuccessfully {(request.Resetting ? "re-" : "")}initialized Database." + $"{(locationDetails.IsNullOrWhiteSpace() ? string.Empty : locationDetails)}" + $"\r\nInitialisation Type: {(created ? "Database was created in this instance." : "Existing Database was found for this instance.")}" + $"\r\nDate: {DateTime.Now}\r\n";
                    LoggingMediator.Log(installationDetails, LogEventType.Success);
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new InitialiseDataBaseResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to creates the database (if the database already exists then this will not affect anything),
        /// Set the write setting (this will record in the database the new version number)
        /// and to populate test data into the database.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public InitialiseClientDataBaseResponse InitialiseClientDataBase(InitialiseClientDataBaseRequest request)
        {
            // Same sequence as InitialiseDataBase, applied to the client database name and the
            // client connection string.
            string failureMessage = "Error while initialising Database";
            InitialiseClientDataBaseResponse response = new InitialiseClientDataBaseResponse();

            try
            {
                // A false result returns the default response without logging anything.
                if (DatabaseUtilities.InitialiseClientDataBase(out bool created))
                {
                    response.Success = true;
                    response.Initialised = true;
                    response.New = created;

                    // Uses ClientDataBaseName and ClientConnectionString, so this log entry
                    // describes a different file from InitialiseDataBase.
                    string locationDetails = $"\r\nDetails:" + $"\r\n  - Name: {DatabaseUtilities.ClientDataBaseName}" + $"\r\n  - Location: {DatabaseUtilities.GetDatabasePath(DatabaseUtilities.ClientDataBaseName)}" + $"\r\n  - Connection String: '{DatabaseUtilities.ClientConnectionString}'";
                    string installationDetails = $"\r\nSuccessfully initialised Database." + $"{(locationDetails.IsNullOrWhiteSpace() ? string.Empty : locationDetails)}" + $"\r\nInitialisation Type: {(created ? "Database was created in this instance." : "Existing Database was found for this instance.")}" + $"\r\nDate: {DateTime.Now}\r\n";
                    LoggingMediator.Log(installationDetails, LogEventType.Success);
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new InitialiseClientDataBaseResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Creates a new shared database under request.FilePath. It switches DatabaseUtilities to
        /// that location first, refuses when a database already exists there, and on an exception
        /// removes what was created.
        /// </summary>
        public InitialiseNetworkDatabaseResponse InitialiseNetworkDatabase(InitialiseNetworkDatabaseRequest request)
        {
            string failureMessage = "Error while initialising Database";
            InitialiseNetworkDatabaseResponse response = new InitialiseNetworkDatabaseResponse();

            try
            {
                // Switching to multi-user mode with the given path comes first, because the
                // existence check and the initialise call that follow rely on it to address the
                // network location.
                DatabaseUtilities.LoadMultiUserDatabase(true, request.FilePath);

                // Check if the database already exists
                if (DatabaseUtilities.DatabaseExists(DatabaseUtilities.DataBaseName))
                {
                    DatabaseUtilities.LoadMultiUserDatabase(false, string.Empty);
                    return new InitialiseNetworkDatabaseResponse
                    {
                        Success = false,
                        FailureInformation = $"Database already exists at the provided location.",
                        Initialised = false
                    };
                }

                // On success the network mode set above stays active, so later calls that read
                // DatabaseUtilities' settings use the new database. The New flag is not set here.
                if (DatabaseUtilities.InitialiseNetworkDataBase(out bool created))
                {
                    response.Success = true;
                    response.Initialised = true;

                    string locationDetails = $"\r\nDetails:" + $"\r\n  - Name: {DatabaseUtilities.DataBaseName}" + $"\r\n  - Location: {DatabaseUtilities.GetDatabasePath(DatabaseUtilities.DataBaseName)}" + $"\r\n  - Connection String: '{DatabaseUtilities.ConnectionString}'";
                    string installationDetails = $"\r\nSuccessfully initialized Network Database." + $"{(locationDetails.IsNullOrWhiteSpace() ? string.Empty : locationDetails)}" + $"\r\nInitialisation Type: {(created ? "Database was created in this instance." : "Existing Database was found for this instance.")}" + $"\r\nDate: {DateTime.Now}\r\n";
                    LoggingMediator.Log(installationDetails, LogEventType.Success);
                }

                return response;
            }
            catch (Exception ex)
            {
                // Cleanup only runs when the folder exists: it switches to that path, deletes the
                // database addressed by the connection string, and switches back to local mode.
                if (Directory.Exists(request.FilePath))
                {
                    DatabaseUtilities.LoadMultiUserDatabase(true, request.FilePath);
                    DatabaseUtilities.DeleteDataBase(DatabaseUtilities.ConnectionString);
                    DatabaseUtilities.LoadMultiUserDatabase(false, string.Empty);
                }

                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new InitialiseNetworkDatabaseResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to populate test data into the database.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GenerateTestDataResponse GenerateTestData(GenerateTestDataRequest request)
        {
            // Fills the database with test data; the message the helper produces is returned and
            // also logged.
            string failureMessage = "Unable to generate test data.";
            GenerateTestDataResponse response = new GenerateTestDataResponse();

            try
            {
                // The helper's message is returned in GeneratedMessage and also logged, so both
                // carry the same text.
                response.GeneratedMessage = DatabaseUtilities.PopulateDatabaseTestData();
                response.Success = true;
                LoggingMediator.Log(response.GeneratedMessage, LogEventType.Success);

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GenerateTestDataResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// After app updates, we should update standard protocols list for clients by running the latest
        /// standard protocol Sqlite Sql command script
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public StandardProtocolUpdateResponse StandardProtocolUpdate(StandardProtocolUpdateRequest request)
        {
            // The local database details row must exist before any step; string.Empty selects the
            // local database here.
            if (!DatabaseUtilities.CheckDatabaseDetailsExists(string.Empty))
                return new StandardProtocolUpdateResponse { Success = false, FailureInformation = "Unable to upgrade standard protocols." };

            if (request == null)
            {
                return new StandardProtocolUpdateResponse { Success = false, FailureInformation = "Unable to upgrade standard protocols." };
            }

            StandardProtocolUpdateResponse response = new StandardProtocolUpdateResponse();

            // Picks the highest-numbered valid .sqlite file from the request; without one the
            // update stops before touching the database.
            if (!GetLatestStandardProtocolFile(request.SqliteFiles, out var latestFile))
            {
                return new StandardProtocolUpdateResponse { Success = false, FailureInformation = "Unable to upgrade standard protocols." };
            }

            // The version stored in the database must be readable and non-negative;
            // GetLatestStandardProtocolVersion also fails when the database schema version is
            // below 6.
            if (!GetLatestStandardProtocolVersion(out int currentVersion) || currentVersion < 0)
            {
                return new StandardProtocolUpdateResponse { Success = false, FailureInformation = "Unable to upgrade standard protocols." };
            }

            // Only an exact match skips work; any other stored version leads to the replacement
            // below. This return leaves Updated unset.
            if (currentVersion == latestFile.Key)
            {
                // No need to update, latest protocol already applied.
                return new StandardProtocolUpdateResponse { Success = true };
            }

            // User protocols are read before anything is cleared, because the clear step removes
            // them and they are reinserted at the end.
            var protocols = GetNonStandardProtocols();
            // Null signals a failed read; the update stops here while the database is still
            // unchanged.
            if (protocols is null)
            {
                LoggingMediator.Log("Protocols was null after running GetProtocolsListWithFrequencies.");
                return new StandardProtocolUpdateResponse { Success = false, FailureInformation = "Unable to upgrade standard protocols." };
            }

            // Can now safely update as we have retrieved the non-standard protocols, and the version number has changed
            if (!DatabaseUtilities.BackupCurrentDataBase(out var backupLocation))
            {
                LoggingMediator.Log("Failed to backup current database during StandardProtocolUpdate.");
                return new StandardProtocolUpdateResponse { Success = false, FailureInformation = "Unable to upgrade standard protocols." };
            }

            // Clears all protocols and frequency pairs, including user ones; their copies are held
            // in protocols.
            if (!ClearProtocolsAndFrequencyPairs())
            {
                DatabaseUtilities.RestoreBackupDatabase(backupLocation);
                return new StandardProtocolUpdateResponse { Success = false, FailureInformation = "Unable to upgrade standard protocols." };
            }

            // Runs the chosen file's SQL text to insert the new standard protocols; a run that
            // affects zero rows counts as failure.
            if (!InsertStandardProtocolsViaSqliteFile(latestFile.Value.SqliteFile))
            {
                DatabaseUtilities.RestoreBackupDatabase(backupLocation);
                return new StandardProtocolUpdateResponse { Success = false, FailureInformation = "Unable to upgrade standard protocols." };
            }

            // The new version is recorded before user protocols are reinserted, so a failure at
            // the reinsert step also goes back to the backup.
            if (!UpdateStandardProtocolVersion(latestFile))
            {
                DatabaseUtilities.RestoreBackupDatabase(backupLocation);
                return new StandardProtocolUpdateResponse { Success = false, FailureInformation = "Unable to upgrade standard protocols." };
            }

            // Restores the user protocols read earlier; an empty set counts as success.
            if (!ReinsertUserProtocols(protocols))
            {
                DatabaseUtilities.RestoreBackupDatabase(backupLocation);
                return new StandardProtocolUpdateResponse { Success = false, FailureInformation = "Unable to upgrade standard protocols." };
            }

            // The backup file is deleted only after every step succeeded.
            if (File.Exists(backupLocation))
                File.Delete(backupLocation);

            // all completed, finish up
            response.Updated = response.Success = true;
            // Logs both the version number and the date parsed from the file name.
            LoggingMediator.Log($"\r\nSuccessfully Updated Standard Protocols to version: '{latestFile.Key}', '{latestFile.Value.FileDate}'", LogEventType.Success);
            return response;
        }

        /// <summary>
        /// Records the file's version number as the stored standard protocol version, calling the
        /// service contract through ServiceClient rather than this instance.
        /// </summary>
        private bool UpdateStandardProtocolVersion(KeyValuePair<int, (DateTime, string)> latest)
        {
            // A negative version or a file date before the year 2000 is rejected without calling
            // the service.
            if (latest.Key < 0 || latest.Value.Item1.Year < 2000)
            {
                return false;
            }

            var saveProtocolVersionResponse = new SaveStandardProtocolVersionResponse();
            // The lambda assigns the outer variable, so the response is only available after the
            // call returns.
            ServiceClient.Call((ICalriRenService s) =>
            {
                saveProtocolVersionResponse = s.SaveStandardProtocolVersion(new SaveStandardProtocolVersionRequest { NewVersion = latest.Key });
            });
            // A null result from the service call becomes an explicit failure, so the Success read
            // below has an object to read.
            saveProtocolVersionResponse ??= new SaveStandardProtocolVersionResponse { Success = false, FailureInformation = "Unable to communicate with the service." };

            return saveProtocolVersionResponse.Success;
        }

        /// <summary>
        /// Finds the newest standard protocol file from a list of paths, reading the version and
        /// date from each file name shaped as "Index_DateTime.sqlite".
        /// </summary>
        private bool GetLatestStandardProtocolFile(List<string> sqliteFiles, out KeyValuePair<int, (DateTime FileDate, string SqliteFile)> latestFile)
        {
            // Set first so every false return leaves the out value at key 0 with a null path.
            latestFile = default;

            try
            {
                // Only files with a .sqlite extension are considered, compared without regard to
                // case; other paths are ignored before any file check.
                var validFiles = sqliteFiles.Where(f => Path.GetExtension(f).Equals(".sqlite", StringComparison.OrdinalIgnoreCase));
                if (!validFiles.Any())
                    return false;

                Dictionary<int, (DateTime FileDate, string SqliteFile)> standardProtocolVersions = new Dictionary<int, (DateTime FileDate, string SqliteFile)>();
                foreach (var sqliteStandardFile in validFiles)
                {
                    // Missing files are logged and skipped rather than failing the whole search.
                    if (!File.Exists(sqliteStandardFile))
                    {
                        LoggingMediator.Log($"Provided Standard Protocol file '{sqliteStandardFile}' does not exist.");
                        continue;
                    }

                    var fileName = Path.GetFileNameWithoutExtension(sqliteStandardFile);

                    // The name without extension is split on underscores with empty parts removed
                    // and must give exactly two parts: an integer version and a parsable date. A
                    // name with a third underscore-separated part is skipped, so the date text
                    // itself cannot contain an underscore.
                    string[] fileParts = fileName.Split("_".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (fileParts.Length != 2 ||
                        !int.TryParse(fileParts[0], out var version) ||
                        !DateTime.TryParse(fileParts[1], out var date))
                    {
                        LoggingMediator.Log($"Unable to extract details from provided Standard Protocol file '{sqliteStandardFile}' (required: Index & DateTime). Check to ensure the file has the format 'Index_DateTime.sqlite'");
                        continue;
                    }

                    // Dictionary.Add throws on a repeated version number; the catch below then
                    // returns false, so two files with the same version fail the whole search.
                    standardProtocolVersions.Add(version, (date, sqliteStandardFile));
                }

                // Sorted highest version first, so versions {2, 5} give 5.
                var highestVersion = standardProtocolVersions.OrderByDescending(f => f.Key);
                var latestVersion = highestVersion.FirstOrDefault();
                // With no valid files FirstOrDefault yields the default pair with key 0, which
                // this check rejects; a file numbered 0 is rejected the same way.
                if (latestVersion.Key < 1 || string.IsNullOrWhiteSpace(latestVersion.Value.SqliteFile))
                {
                    LoggingMediator.Log("Unable to determine latest standard protocol file.");
                    return false;
                }

                latestFile = latestVersion;

                return true;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the standard protocol version stored in the database, but only after confirming
        /// through the service that the database schema version is at least 6.
        /// </summary>
        private bool GetLatestStandardProtocolVersion(out int currentVersion)
        {
            // Starts at -1 so every false return leaves a negative value, which the caller also
            // rejects.
            currentVersion = -1;
            
            var dbVersionDetailsResponse = new GetDatabaseDetailsResponse();
            // Database details are fetched through ServiceClient on the service contract, not by
            // calling GetDatabaseDetails on this instance.
            ServiceClient.Call((ICalriRenService s) =>
            {
                dbVersionDetailsResponse = s.GetDatabaseDetails(new GetDatabaseDetailsRequest());
            });

            dbVersionDetailsResponse ??= new GetDatabaseDetailsResponse { Success = false, FailureInformation = "Unable to communicate with the service." };

            if (!dbVersionDetailsResponse.Success)
            {
                return false;
            }

            // A schema version below 6 ends the check with false; this method does not read the
            // stored standard protocol version in that case.
            if (dbVersionDetailsResponse.DatabaseDetails.Version < 6)
            {
                return false;
            }

            // This call goes directly to the method on this instance.
            var response = GetStandardProtocolVersion(new GetStandardProtocolVersionRequest());
            if (response is null)
            {
                LoggingMediator.Log("GetStandardProtocolVersion returned null.");
                return false;
            }

            if (!response.Success)
            {
                LoggingMediator.Log("GetStandardProtocolVersion returned unsuccessfully.");
                return false;
            }

            // A successful response already means Version is zero or more, since
            // GetStandardProtocolVersion sets Success from that test.
            currentVersion = response.Version;

            return true;
        }

        /// <summary>
        /// Returns the protocols not marked standard, including their frequency pairs, or null when
        /// they cannot be read.
        /// </summary>
        private IEnumerable<ProtocolInformation> GetNonStandardProtocols()
        {
            try
            {
                // Retrieve protocols before clearing them from the database, it is our fall-back/user-defined values
                GetProtocolsListWithFrequenciesResponse protocolsResponse;
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    protocolsResponse = connection.GetProtocolsListWithFrequencies();
                    connection.Close();

                    // An unsuccessful helper response returns null, which StandardProtocolUpdate
                    // treats as a reason to stop before changing anything.
                    if (!protocolsResponse.Success)
                        return null;

                    // Where is deferred, so the IsStandard filter runs when the result is
                    // enumerated later, over the Protocols collection held by this response.
                    return protocolsResponse.Protocols.Where(p => !p.IsStandard);
                }
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("Failed to retrieve non-standard protocols. Exception: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Clears every protocol and every frequency pair; both must succeed for true.
        /// </summary>
        private bool ClearProtocolsAndFrequencyPairs()
        {
            try
            {
                bool cleared = false;
                bool frequencyPairsCleared = false;
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();

                    // Pairs are only cleared after protocols cleared, so a failed protocol clear
                    // leaves both tables as they were.
                    cleared = connection.ClearProtocolRecords();

                    if (cleared)
                        frequencyPairsCleared = connection.ClearFrequencyPairs();

                    connection.Close();
                }

                return cleared && frequencyPairsCleared;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("Failed to clear protocols and frequency pairs during ClearProtocolsAndFrequencyPairs.\r\nException:\r\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Executes the whole file as one SQL command text and treats a positive affected-row count
        /// as success.
        /// </summary>
        private bool InsertStandardProtocolsViaSqliteFile(string sqlFilePath)
        {
            // An empty or whitespace path fails before the file is read.
            if (string.IsNullOrWhiteSpace(sqlFilePath))
                return false;

            // The file is read outside the try, so a missing or unreadable file raises to the
            // caller instead of returning false.
            string command = File.ReadAllText(sqlFilePath);
            try
            {
                int count = 0;
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    using (var cmd = new SQLiteCommand(command, connection))
                    {
                        connection.Open();
                        // ExecuteNonQuery returns the rows affected by the text, so a file whose
                        // statements change no rows gives 0 and the method returns false.
                        count = cmd.ExecuteNonQuery();
                        connection.Close();
                    }
                }
                return count > 0;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("Failed to execute provided sql file.", ex);
                return false;
            }
        }

        /// <summary>
        /// Puts previously saved user protocols back after the clear, using one helper call that
        /// inserts protocols together with their frequency pairs.
        /// </summary>
        private bool ReinsertUserProtocols(IEnumerable<ProtocolInformation> protocols)
        {
            if (protocols is null)
                return false;

            // An empty set means there is nothing to restore, which counts as success, while null
            // counts as failure.
            if (!protocols.Any())
                return true;

            try
            {
                // Attempt to repopulate the database with our previous protocols (non-standard)
                SaveProtocolResponse protocolResponse;

                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // Enumerating protocols here is what runs the deferred non-standard filter
                    // from GetNonStandardProtocols; the inserted count is not used.
                    protocolResponse = connection.InsertProtocolsWithFrequencyPairs(protocols, out int insertedCount);
                    connection.Close();
                }

                return protocolResponse != null && protocolResponse.Success;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("Failed to insert user protocols.", ex, LogEventType.Exception);
                return false;
            }
        }

        /// <summary>
        /// Attempts to run the provided scripts, following the version of db change
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public RuntimeScriptsResponse RuntimeScripts(RuntimeScriptsRequest request)
        {
            // Applies pending schema scripts, read as JSON files from a RuntimeScripts folder
            // beside the running assembly, to either the local or a network database, in version
            // order with no gaps.
            string failureMessage = "Unable to run script";
            if (request == null)
            {
                return new RuntimeScriptsResponse { Success = false, FailureInformation = failureMessage };
            }

            // Multi-user checks the details row through DatabaseUtilities.ConnectionString,
            // otherwise string.Empty selects the local database.
            if (!DatabaseUtilities.CheckDatabaseDetailsExists(request.IsMultiUser ? DatabaseUtilities.ConnectionString : string.Empty))
                return new RuntimeScriptsResponse { Success = false, FailureInformation = failureMessage };

            var response = new RuntimeScriptsResponse();
            try
            {
                // The scripts folder is next to the executing assembly; CreateDirectory makes it
                // when missing, so an absent folder means no scripts instead of an error.
                string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var scriptsDir = Path.Combine(baseDir, "RuntimeScripts");
                Directory.CreateDirectory(scriptsDir);

                var scripts = new List<RuntimeScriptInformation>();
                foreach (var file in Directory.GetFiles(scriptsDir))
                {
                    // Only .json files are read; each is deserialised into a
                    // RuntimeScriptInformation, and files that produce null are skipped.
                    if (!Path.GetExtension(file).Equals(".json", StringComparison.OrdinalIgnoreCase))
                        continue;

                    var scriptJson = File.ReadAllText(file);
                    if (scriptJson != null)
                    {
                        RuntimeScriptInformation script = JsonConvert.DeserializeObject<RuntimeScriptInformation>(scriptJson);
                        if (script != null)
                            scripts.Add(script);
                    }
                }

                // For multi-user the path is NetworkDatabasePath, then DistributorName, then
                // "CalriRen", then DataBaseName plus ".db"; local mode uses an empty string, which
                // the connection and version helpers receive unchanged.
                string connectionString = request.IsMultiUser ? DatabaseUtilities.CreateConnectionString(Path.Combine(request.NetworkDatabasePath, DatabaseUtilities.DistributorName, "CalriRen", DatabaseUtilities.DataBaseName) + ".db") : string.Empty;
                var scriptsRan = new List<string>();

                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(connectionString))
                using (SQLiteCommand cmd = new SQLiteCommand(connection))
                {
                    // 1st time version script would need to run is version '7', as previously no runtime scripts were still set up
                    connection.Open();

                    // Only scripts above the stored version run, in ascending order: with version
                    // 7 and scripts 7, 8 and 9, script 8 runs and then 9.
                    var currentVersion = DatabaseUtilities.GetVersion(connectionString);
                    var runningScripts = scripts.Where(x => x.Version > currentVersion).OrderBy(y => y.Version);
                    foreach (var script in runningScripts)
                    {
                        // version check - ensure script is running sequentially by checking version exists
                        currentVersion = DatabaseUtilities.GetVersion(connectionString);
                        // A gap or duplicate halts everything: with version 7 and scripts 8 and
                        // 10, script 8 runs, the version becomes 8, and 10 is not 9 so the method
                        // fails; two scripts numbered 8 fail the same way on the second.
                        if (script.Version != currentVersion + 1)
                        {
                            LoggingMediator.Log($"\r\nFailed to run script, version is not in sequence:" + DatabaseUtilities.RuntimeScriptLogInformation(script));
                            return new RuntimeScriptsResponse { Success = false, FailureInformation = failureMessage };
                        }

                        // validity checks - ensure script has a value
                        if (script.Script.IsNullOrWhiteSpace())
                        {
                            // An empty script body fails the run without changing the version, so
                            // the same script is found again next time.
                            LoggingMediator.Log($"\r\nScript body is empty:" + DatabaseUtilities.RuntimeScriptLogInformation(script));
                            return new RuntimeScriptsResponse { Success = false, FailureInformation = failureMessage };
                        }

                        // Guard check — skip if there's nothing for this script to do
                        if (!script.Guard.IsNullOrWhiteSpace())
                        {
                            try
                            {
                                cmd.CommandText = script.Guard;
                                // Convert.ToInt32 turns a null scalar into 0, so a guard returning
                                // no row lets the script run; any non-zero value skips it.
                                int guardResult = Convert.ToInt32(cmd.ExecuteScalar());
                                if (guardResult != 0)
                                {
                                    LoggingMediator.Log($"Guard indicated script should be skipped:" + DatabaseUtilities.RuntimeScriptLogInformation(script));
                                    // A skipped script still increments the version, so later
                                    // scripts stay in sequence; the result of this increment is
                                    // not checked.
                                    DatabaseUtilities.IncrementDatabaseVersion(script.Version);
                                    scriptsRan.Add(script.Name + " (skipped by guard)");
                                    continue;
                                }
                            }
                            catch (Exception guardEx)
                            {
                                // A guard that throws stops the run without applying or counting
                                // this script.
                                LoggingMediator.Log($"Guard query threw an exception — halting migrations:" + DatabaseUtilities.RuntimeScriptLogInformation(script), guardEx);
                                return new RuntimeScriptsResponse { Success = false, FailureInformation = failureMessage };
                            }
                        }

                        // execute the script — halt immediately on any failure
                        try
                        {
                            cmd.CommandText = script.Script;
                            // Each script runs on its own with no surrounding transaction, so
                            // scripts applied before a failure stay applied with their versions
                            // recorded and a later run resumes after them.
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception scriptEx)
                        {
                            LoggingMediator.Log($"Script execution failed — halting migrations: " + DatabaseUtilities.RuntimeScriptLogInformation(script), scriptEx);
                            return new RuntimeScriptsResponse { Success = false, FailureInformation = failureMessage };
                        }

                        // The version is raised only after the script body succeeded; a failed
                        // raise stops the run even though the script's changes stay in place.
                        if (DatabaseUtilities.IncrementDatabaseVersion(script.Version))
                        {
                            LoggingMediator.Log($"Successfully ran script:" + DatabaseUtilities.RuntimeScriptLogInformation(script));
                            scriptsRan.Add(script.Name);
                        }
                        else
                        {
                            LoggingMediator.Log($"Script ran but version increment failed: " + DatabaseUtilities.RuntimeScriptLogInformation(script));
                            return new RuntimeScriptsResponse { Success = false, FailureInformation = failureMessage };
                        }
                    }

                    connection.Close();
                }

                // Zero scripts logs "No scripts to run."; one gives "1 script" and two gives "2
                // scripts", followed by a dotted list of the names.
                string scriptsMessage = scriptsRan.Count <= 0 ? "\r\n\r\nNo scripts to run.\r\n" : $"\r\n\r\nSuccessfully ran {scriptsRan.Count} script{(scriptsRan.Count > 1 ? "s" : string.Empty)}:\r\n{scriptsRan.ToDotPointList("-", 1)}\r\n";
                LoggingMediator.Log(scriptsMessage, LogEventType.Success);
                // Success here means every pending script ran or was skipped by its guard.
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\nFailed to execute provided scripts", ex);
                return new RuntimeScriptsResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to retrieve details regarding the database (Version and Creation date)
        /// </summary>
        /// <param name="request"></param>
        /// <returns>The database details, including the latest version number</returns>
        public GetDatabaseDetailsResponse GetDatabaseDetails(GetDatabaseDetailsRequest request)
        {
            // Reads the single DatabaseDetails row with ID 1 from the database chosen by
            // request.ConnectionString.
            string failureMessage = "Unable to retrieve Database Details.";
            try
            {
                // The existence check uses string.Empty, so it tests the local database even when
                // request.ConnectionString addresses another one.
                if (!DatabaseUtilities.CheckDatabaseDetailsExists(string.Empty))
                    return new GetDatabaseDetailsResponse { Success = false, FailureInformation = failureMessage };

                var response = new GetDatabaseDetailsResponse();
                // The request's connection string is passed to the helper unchanged; callers in
                // this class pass either an empty string or the multi-user connection string.
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(request.ConnectionString))
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT ID, Version, DateCreated FROM DatabaseDetails WHERE ID = 1";

                    connection.Open();
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // Only row ID 1 is read; success returns straight from inside the using
                        // blocks, which still dispose the reader, command and connection.
                        if (reader.Read())
                        {
                            response.DatabaseDetails = new DatabaseDetailsInformation
                            {
                                ID = reader.GetInt32(0),
                                Version = reader.GetInt32(1),
                                Created = reader.GetDateTime(2),
                            };

                            response.Success = true;
                            return response;
                        }
                    }

                    connection.Close();
                }

                // Reached when no row with ID 1 exists, giving a failure with the fixed message.
                response.FailureInformation = failureMessage;
                response.Success = false;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
                return new GetDatabaseDetailsResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to retrieve the ComPort preference, which is used to determine which ComPort is preferred.
        /// Due to the database being injectable into any installation, users do not have to install/update the program.
        /// This status is using the database, due to this.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetComPortPreferenceResponse GetComPortPreference(GetComPortPreferenceRequest request)
        {
            // Reads the preferred COM port from the Profile row with ID 1.
            string failureMessage = "Unable to retrieve ComPort Preference.";
            if (request == null)
                return new GetComPortPreferenceResponse { Success = false, FailureInformation = failureMessage };

            try
            {
                var response = new GetComPortPreferenceResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(string.Empty))
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT ComPort FROM Profile WHERE ID = 1";

                    connection.Open();
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // The column is read as a decimal and truncated to int, so a stored
                            // 3.0 becomes 3.
                            decimal port = reader.GetDecimal(0);
                            response.Port = (int)port;
                        }
                    }

                    connection.Close();
                }

                // Success is true even when no profile row exists; Port then keeps the response
                // type's default.
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
                return new GetComPortPreferenceResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save the provided ComPort setting to the database.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SaveComPortPreferenceResponse SaveComPortPreference(SaveComPortPreferenceRequest request)
        {
            // Stores a COM port in the Profile row with ID 1, creating a blank profile first when
            // the table is empty, then re-reads the stored value.
            string failureMessage = "Unable to save ComPort Preference.";
            // Negative ports are rejected; zero is accepted.
            if (request == null || request.Port < 0)
            {
                return new SaveComPortPreferenceResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                var response = new SaveComPortPreferenceResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(string.Empty))
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    connection.Open();

                    // Firstly need to check whether profile exists in table
                    cmd.CommandText = "SELECT COUNT(*) FROM Profile";
                    // The UPDATE below changes nothing on an empty table, so a blank profile with
                    // ID 1 and ComPort 0 is inserted first.
                    int profileCount = Convert.ToInt32(cmd.ExecuteScalar());
                    if (profileCount == 0)
                    {
                        // populate profile with blanks
                        connection.InsertProfileRecords(new ProfileInformation
                        {
                            ID = 1,
                            Address1 = string.Empty,
                            Address2 = string.Empty,
                            CellPhone = string.Empty,
                            City = string.Empty,
                            Comments = string.Empty,
                            ComPort = 0,
                            Country = string.Empty,
                            DateCreated = DateTime.Now,
                            DateModified = DateTime.Now,
                            LicenseNumber = string.Empty,
                            Office = string.Empty,
                            Phone1 = string.Empty,
                            Phone2 = string.Empty,
                            State = string.Empty,
                            ZipCode = string.Empty,
                            Doctor1 = string.Empty,
                            Doctor2 = string.Empty,
                            Doctor3 = string.Empty,
                            Doctor4 = string.Empty,
                            Doctor5 = string.Empty,
                            Doctor6 = string.Empty,
                            Doctor7 = string.Empty,
                            Doctor8 = string.Empty,
                            Doctor9 = string.Empty,
                            Doctor10 = string.Empty
                        }, out int count);

                        // A failed insert stops here, before the update runs.
                        if (count == 0)
                        {
                            return new SaveComPortPreferenceResponse { Success = false, FailureInformation = "Unable to insert Profile." };
                        }
                    }

                    // now just update
                    string portParameter = "@Port";
                    // The value is bound as a parameter; the SQL text only names the placeholder.
                    cmd.CommandText = "UPDATE Profile SET ComPort = " + portParameter + " WHERE ID = 1";
                    cmd.Parameters.Add(new SQLiteParameter(portParameter, DbType.Int32) { Value = request.Port });

                    // A zero count means there is no row with ID 1, even if other profile rows
                    // exist, and the method falls through to failure.
                    int updatedCount = cmd.ExecuteNonQuery();
                    if (updatedCount > 0)
                    {
                        // get the updated value
                        var updatedProfile = GetComPortPreference(new GetComPortPreferenceRequest());
                        if (updatedProfile != null)
                        {
                            response.Port = updatedProfile.Port;
                            response.Success = true;
                            return response;
                        }
                    }

                    connection.Close();
                }

                response.FailureInformation = failureMessage;
                response.Success = false;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
                return new SaveComPortPreferenceResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save the provided Database Details to the database.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SaveDatabaseDetailsResponse SaveDatabaseDetails(SaveDatabaseDetailsRequest request)
        {
            // Writes a new schema version into DatabaseDetails row 1 and returns the details read
            // back from the same database.
            string failureMessage = "Unable to save Database Details.";
            // Negative versions are rejected; zero is accepted.
            if (request == null || request.Version < 0)
            {
                return new SaveDatabaseDetailsResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                var response = new SaveDatabaseDetailsResponse();
                // Multi-user mode targets the shared database through
                // DatabaseUtilities.ConnectionString, otherwise the local database; the same
                // string is passed to the re-read below so both hit one file.
                string connectionString = DatabaseUtilities.MultiUser ? DatabaseUtilities.ConnectionString : string.Empty;
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(connectionString))
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    connection.Open();

                    // See query declaration to determine usage of the placeholders
                    string versionParameter = "@Version";
                    command.CommandText = "UPDATE DatabaseDetails SET Version = " + versionParameter + " WHERE ID = 1";
                    command.Parameters.Add(new SQLiteParameter(versionParameter, DbType.Int32) { Value = request.Version });

                    // A zero count means row 1 is missing and the method falls through to failure.
                    int count = command.ExecuteNonQuery();
                    if (count > 0)
                    {
                        // GetDatabaseDetails runs on its own connection, and success requires only
                        // that it returned details, not its Success flag.
                        var details = GetDatabaseDetails(new GetDatabaseDetailsRequest { ConnectionString = connectionString });
                        if (details != null && details.DatabaseDetails != null)
                        {
                            response.DatabaseDetails = details.DatabaseDetails;
                            response.Success = true;
                            return response;
                        }
                    }

                    connection.Close();
                }

                response.FailureInformation = failureMessage;
                response.Success = false;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
                return new SaveDatabaseDetailsResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to retrieve the Multi-User preference, which is used to determine which database is to be used.
        /// Due to the database being injectable into any installation, users do not have to install/update the program.
        /// This status is using the database, due to this, different installations can use the database how they explicitly want to.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetMultiUserPreferenceResponse GetMultiUserPreference(GetMultiUserPreferenceRequest request)
        {
            // Reads the multi-user setting and network location from the local DatabaseDetails
            // row, checks the network database still exists, resets to single-user when it does
            // not, and applies the result to DatabaseUtilities.
            string failureMessage = "Unable to retrieve Multi-User Preference.";
            if (request == null) return new GetMultiUserPreferenceResponse { Success = false, FailureInformation = failureMessage };

            try
            {
                var response = new GetMultiUserPreferenceResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(string.Empty))
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT MultiUser, NetworkDataBaseLocation FROM DatabaseDetails WHERE ID = 1";

                    connection.Open();
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // MultiUser is stored as an integer, and any non-zero value means
                            // multi-user.
                            response.IsMultiUser = reader.GetInt32(0) != 0;
                            response.NetworkDataBaseLocation = reader.GetString(1);
                        }
                    }

                    connection.Close();

                    // A multi-user setting with a blank location, or with no database at Location,
                    // DistributorName, "CalriRen", DataBaseName, is reset to single-user and the
                    // reset is saved and reported through NetworkLocationReset.
                    if (response.IsMultiUser && (string.IsNullOrWhiteSpace(response.NetworkDataBaseLocation) || !DatabaseUtilities.DatabaseExists(Path.Combine(response.NetworkDataBaseLocation, DatabaseUtilities.DistributorName, "CalriRen", DatabaseUtilities.DataBaseName))))
                    {
                        response.IsMultiUser = false;
                        response.NetworkDataBaseLocation = string.Empty;
                        SaveMultiUserPreference(new SaveMultiUserPreferenceRequest { IsMultiUser = false, NetworkDataBaseLocation = string.Empty });
                        DatabaseUtilities.LoadMultiUserDatabase(false, string.Empty);
                        response.NetworkLocationReset = true;
                    }

                    // The setting is applied on every call, so reading the preference also
                    // switches which database later calls use.
                    DatabaseUtilities.LoadMultiUserDatabase(response.IsMultiUser, response.NetworkDataBaseLocation);

                    if (response.IsMultiUser)
                    {
                        // A second existence check runs after switching, using the name alone, so
                        // the lookup relies on the location set by the call just above; a missing
                        // database resets to single-user the same way.
                        if (!DatabaseUtilities.DatabaseExists($"{DatabaseUtilities.DataBaseName}"))
                        {
                            response.IsMultiUser = false;
                            response.NetworkDataBaseLocation = string.Empty;
                            SaveMultiUserPreference(new SaveMultiUserPreferenceRequest { IsMultiUser = false, NetworkDataBaseLocation = string.Empty });
                            DatabaseUtilities.LoadMultiUserDatabase(false, string.Empty);
                            response.NetworkLocationReset = true;
                        }
                    }
                }

                // Success means the setting was read and applied; a reset is reported through
                // NetworkLocationReset, not as a failure.
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
                return new GetMultiUserPreferenceResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save the provided Multi-User setting to the database.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SaveMultiUserPreferenceResponse SaveMultiUserPreference(SaveMultiUserPreferenceRequest request)
        {
            // Stores the multi-user setting in the local DatabaseDetails row. Before that it can
            // create a new network database and always brings an existing network database up to
            // the latest scripts version.
            string failureMessage = "Unable to save Multi-User Preference.";
            if (request == null)
            {
                return new SaveMultiUserPreferenceResponse { Success = false, FailureInformation = failureMessage };
            }

            // A network database location is required when Multi-User is active
            if (request.IsMultiUser && string.IsNullOrWhiteSpace(request.NetworkDataBaseLocation))
            {
                return new SaveMultiUserPreferenceResponse { Success = false, FailureInformation = "A network database location must be provided when setting Multi-User as active." };
            }

            // Unless a new database is being created, the folder and the file Location,
            // DistributorName, "CalriRen", DataBaseName plus ".db" must already exist.
            if (!request.NewDatabase && request.IsMultiUser && (!Directory.Exists(request.NetworkDataBaseLocation) || !File.Exists(Path.Combine(request.NetworkDataBaseLocation, DatabaseUtilities.DistributorName, "CalriRen", DatabaseUtilities.DataBaseName) + ".db")))
            {
                return new SaveMultiUserPreferenceResponse { Success = false, FailureInformation = $"Provided network database location did not exist." };
            }

            try
            {
                var response = new SaveMultiUserPreferenceResponse();
                // A new network database is created through InitialiseNetworkDatabase, which
                // refuses a location that already holds one and leaves multi-user mode active on
                // success.
                if (request.IsMultiUser && request.NewDatabase)
                {
                    var initResponse = InitialiseNetworkDatabase(new InitialiseNetworkDatabaseRequest { FilePath = request.NetworkDataBaseLocation });
                    if (initResponse is null)
                    {
                        initResponse = new InitialiseNetworkDatabaseResponse
                        {
                            Success = false,
                            FailureInformation = "Unable to communicate with the service."
                        };
                    }

                    // The initialisation's own message is passed back, such as its "already
                    // exists" text.
                    if (!initResponse.Success)
                    {
                        return new SaveMultiUserPreferenceResponse { Success = false, FailureInformation = initResponse.FailureInformation };
                    }
                }

                // Runtime scripts run against the network file before the preference is stored, so
                // a database that cannot be upgraded is never selected.
                if (request.IsMultiUser && File.Exists(Path.Combine(request.NetworkDataBaseLocation, DatabaseUtilities.DistributorName, "CalriRen", DatabaseUtilities.DataBaseName) + ".db"))
                {
                    var runtimeScriptResponse = RuntimeScripts(new RuntimeScriptsRequest { IsMultiUser = true, NetworkDatabasePath = request.NetworkDataBaseLocation });

                    if (runtimeScriptResponse is null)
                    {
                        runtimeScriptResponse = new RuntimeScriptsResponse
                        {
                            Success = false,
                            FailureInformation = "Unable to update database to latest version."
                        };
                    }

                    if (!runtimeScriptResponse.Success)
                    {
                        LoggingMediator.Log($"\r\nUnable to update database to latest version.\nError Message: {runtimeScriptResponse.FailureInformation}", LogEventType.Critical);
                        return new SaveMultiUserPreferenceResponse { Success = false, FailureInformation = runtimeScriptResponse.FailureInformation };
                    }
                }

                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(string.Empty))
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    connection.Open();

                    // The preference is always written to the local database's row 1, and the
                    // location is stored blank when multi-user is off.
                    cmd.CommandText = $"UPDATE DatabaseDetails SET MultiUser = @MultiUser, NetworkDataBaseLocation = @Location WHERE ID = 1";

                    cmd.Parameters.Add(new SQLiteParameter($"@MultiUser", DbType.Int32) { Value = (request.IsMultiUser ? 1 : 0) });
                    cmd.Parameters.Add(new SQLiteParameter($"@Location", DbType.String) { Value = (!request.IsMultiUser ? string.Empty : request.NetworkDataBaseLocation) });

                    int count = cmd.ExecuteNonQuery();
                    if (count > 0)
                    {
                        // DatabaseUtilities is switched only after the row was updated; a zero
                        // count leaves the previous mode in place.
                        DatabaseUtilities.LoadMultiUserDatabase(request.IsMultiUser, request.NetworkDataBaseLocation);
                        response.Success = true;
                        return response;
                    }

                    connection.Close();
                }

                response.FailureInformation = failureMessage;
                response.Success = false;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
                return new SaveMultiUserPreferenceResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Reads the HasMigratedToAppData flag from the local DatabaseDetails row 1.
        /// </summary>
        public GetHasMigratedToAppDataResponse GetHasMigratedToAppData(GetHasMigratedToAppDataRequest request)
        {
            string failureMessage = "Unable to get whether the Database has migrated to AppData.";
            if (request == null)
            {
                return new GetHasMigratedToAppDataResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                var response = new GetHasMigratedToAppDataResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(string.Empty))
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT HasMigratedToAppData FROM DatabaseDetails WHERE ID = 1";

                    connection.Open();
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Any non-zero integer counts as migrated; with no row, HasMigrated
                            // keeps its default and Success is still true.
                            response.HasMigrated = reader.GetInt32(0) != 0;
                        }
                    }

                    connection.Close();
                }

                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
                return new GetHasMigratedToAppDataResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Sets the HasMigratedToAppData flag to 1 in the local row 1; this method never sets it
        /// back to 0, and the request content is not read.
        /// </summary>
        public SaveHasMigratedToAppDataResponse SaveHasMigratedToAppData(SaveHasMigratedToAppDataRequest request)
        {
            string failureMessage = "Unable to save that the database has migrated to AppData.";
            if (request == null)
            {
                return new SaveHasMigratedToAppDataResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                var response = new SaveHasMigratedToAppDataResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(string.Empty))
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    connection.Open();

                    command.CommandText = "UPDATE DatabaseDetails SET HasMigratedToAppData = 1 WHERE ID = 1";

                    // A zero count means row 1 is missing, which is reported as failure.
                    int count = command.ExecuteNonQuery();
                    if (count > 0)
                    {
                        response.Success = true;
                        return response;
                    }

                    connection.Close();
                }

                response.FailureInformation = failureMessage;
                response.Success = false;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
                return new SaveHasMigratedToAppDataResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to retrieve the current Standard Protocol Version.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetStandardProtocolVersionResponse GetStandardProtocolVersion(GetStandardProtocolVersionRequest request)
        {
            // Reads StandardProtocolVersion from the local DatabaseDetails row 1.
            if (request == null)
            {
                return new GetStandardProtocolVersionResponse { Success = false, FailureInformation = "Unable to get Standard Protocol Version." };
            }

            try
            {
                var response = new GetStandardProtocolVersionResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(string.Empty))
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT StandardProtocolVersion FROM DatabaseDetails WHERE ID = 1";

                    connection.Open();
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            response.Version = reader.GetInt32(0);
                        }
                    }

                    connection.Close();
                }

                // Success is true only when the version read is zero or more; with no row, Version
                // keeps the response type's default and that value decides Success.
                response.Success = response.Version > -1;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
                return new GetStandardProtocolVersionResponse { Success = false, FailureInformation = "Unable to get Standard Protocol Version." };
            }
        }

        /// <summary>
        /// Attempts to set the Standard Protocol Version to the provided value
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SaveStandardProtocolVersionResponse SaveStandardProtocolVersion(SaveStandardProtocolVersionRequest request)
        {
            // Writes a new standard protocol version into the local DatabaseDetails row 1;
            // StandardProtocolUpdate reaches it through the service client.
            string failureMessage = $"Unable to save the Standard Protocol Version.";
            if (request == null)
            {
                return new SaveStandardProtocolVersionResponse { Success = false, FailureInformation = failureMessage };
            }

            // Negative versions are logged and rejected; zero is accepted.
            if (request.NewVersion < 0)
            {
                LoggingMediator.Log($"Provided new version number for standard protocol version within DatabaseDetails was less than zero.");
                return new SaveStandardProtocolVersionResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                var response = new SaveStandardProtocolVersionResponse();
                // Kept in the local database, where GetStandardProtocolVersion reads it.
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(string.Empty))
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    connection.Open();

                    string versionParameter = "@Version";
                    command.CommandText = "UPDATE DatabaseDetails SET StandardProtocolVersion = " + versionParameter + " WHERE ID = 1";
                    command.Parameters.Add(new SQLiteParameter(versionParameter, DbType.Int32) { Value = request.NewVersion });

                    // A zero count means row 1 does not exist, and the method falls through to
                    // failure.
                    int count = command.ExecuteNonQuery();
                    if (count > 0)
                    {
                        response.Success = true;
                        return response;
                    }

                    connection.Close();
                }

                response.FailureInformation = failureMessage;
                response.Success = false;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
                return new SaveStandardProtocolVersionResponse { Success = false, FailureInformation = failureMessage };
            }
        }
        #endregion Miscellaneous Service

        #region FrequencyPair Service

        /// <summary>
        /// Retrieve a single FrequencyPair record from the database using the provided request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetFrequencyPairResponse GetFrequencyPair(GetFrequencyPairRequest request)
        {
            // Fetches one frequency pair by ID; any ID value reaches the helper.
            string failureMessage = "Error while retrieving Frequency Pair.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }

            GetFrequencyPairResponse response = new GetFrequencyPairResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // The helper's response is returned unchanged.
                    response = connection.GetFrequencyPairRecord(request.ID);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Retrieve a single FrequencyPair record from the database using the provided request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetFrequencyPairByProtocolIDResponse GetFrequencyPairByProtocolID(GetFrequencyPairByProtocolIDRequest request)
        {
            // Returns a single pair for a protocol ID, unlike GetFrequencyPairsByProtocolID which
            // returns the whole list; which pair is chosen is up to the helper.
            string failureMessage = "Error while retrieving Frequency Pair.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetFrequencyPairByProtocolIDResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                GetFrequencyPairByProtocolIDResponse response = new GetFrequencyPairByProtocolIDResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    response = connection.GetFrequencyPairRecordByProtocolID(request.ProtocolID);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetFrequencyPairByProtocolIDResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Retrieve the FrequencyPair records from the database
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetFrequencyPairsResponse GetFrequencyPairs(GetFrequencyPairsRequest request)
        {
            // Returns every frequency pair; only a null request is rejected.
            string failureMessage = "Error while retrieving Frequency Pairs.";
            GetFrequencyPairsResponse response = new GetFrequencyPairsResponse();

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetFrequencyPairsResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    response = connection.GetFrequencyPairRecords();
                    connection.Close();
                }
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetFrequencyPairsResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Retrieve the FrequencyPair records from the database based on the provided Protocol's ID
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetFrequencyPairsByProtocolIDResponse GetFrequencyPairsByProtocolID(GetFrequencyPairsByProtocolIDRequest request)
        {
            // Returns all frequency pairs of one protocol; GetProtocol, GetProtocolsList and
            // DeleteProtocol call the same helper on their own connections.
            string failureMessage = "Error while retrieving Frequency Pairs.";
            GetFrequencyPairsByProtocolIDResponse response = new GetFrequencyPairsByProtocolIDResponse();

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetFrequencyPairsByProtocolIDResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    response = connection.GetFrequencyPairsByProtocolID(request.ProtocolID);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetFrequencyPairsByProtocolIDResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save a single FrequencyPair record to the database
        /// Note: Determines whether the provided FrequencyPair needs to be inserted or updated
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SaveFrequencyPairResponse SaveFrequencyPair(SaveFrequencyPairRequest request)
        {
            // Saves one frequency pair through the bulk insert or update helper, choosing by ID,
            // and converts the plural response into the singular one.
            string failureMessage = "Error while saving Frequency Pair.";
            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new SaveFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }

            if (request.FrequencyPair == null)
            {
                LoggingMediator.Log("\r\nProvided Frequency Pair was NULL.", LogEventType.Error);
                return new SaveFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                SaveFrequencyPairsResponse response = new SaveFrequencyPairsResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // Both helpers receive false as their last argument here, and both inserted
                    // and updated counts are discarded.
                    if (request.FrequencyPair.ID == -1)
                        response = connection.InsertFrequencyPairRecords(new List<FrequencyPairInformation> { request.FrequencyPair }, out int count, false);
                    else if (request.FrequencyPair.ID > 0)
                        response = connection.UpdateFrequencyPairRecords(new List<FrequencyPairInformation> { request.FrequencyPair }, out int count, false);
                    else
                        return new SaveFrequencyPairResponse { Success = false, FailureInformation = "Request ID was neither -1 nor greater than 0. Unexpected value provided." };
                    connection.Close();
                }

                // Only Success and FailureInformation are carried over from the plural response.
                return new SaveFrequencyPairResponse { Success = response.Success, FailureInformation = response.FailureInformation };
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SaveFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save FrequencyPair information to the database
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SaveFrequencyPairsResponse SaveFrequencyPairs(SaveFrequencyPairsRequest request)
        {
            // Saves a list of frequency pairs with the same split as the other bulk saves: -1
            // inserts, positive IDs update, other IDs are skipped.
            string failureMessage = "Error while saving Frequency Pairs.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new SaveFrequencyPairsResponse { Success = false, FailureInformation = failureMessage };
            }

            if (request.FrequencyPairs == null)
            {
                LoggingMediator.Log("\r\nProvided Frequency Pairs List was NULL.", LogEventType.Error);
                return new SaveFrequencyPairsResponse { Success = false, FailureInformation = failureMessage };
            }

            // An empty list is rejected, so SaveProtocolFrequencyPairs gets a failure back
            // whenever every pair was filtered out.
            if (request.FrequencyPairs.Count < 1)
            {
                LoggingMediator.Log("\r\nProvided Frequency Pairs List was empty.", LogEventType.Error);
                return new SaveFrequencyPairsResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                List<FrequencyPairInformation> updateCollection = null;
                List<FrequencyPairInformation> insertCollection = null;

                // For IDs [-1, -1, 4] the two new pairs go in one insert call and pair 4 goes in
                // one update call.
                foreach (FrequencyPairInformation frequencyPair in request.FrequencyPairs)
                {
                    if (frequencyPair.ID == -1)
                    {
                        if (insertCollection == null)
                            insertCollection = new List<FrequencyPairInformation>();

                        insertCollection.Add(frequencyPair);
                    }
                    else if (frequencyPair.ID > 0)
                    {
                        if (updateCollection == null)
                            updateCollection = new List<FrequencyPairInformation>();

                        updateCollection.Add(frequencyPair);
                    }
                }

                SaveFrequencyPairsResponse saveResponse = new SaveFrequencyPairsResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();

                    if (insertCollection != null)
                        saveResponse = connection.InsertFrequencyPairRecords(insertCollection, out int count, false);

                    // Updates are skipped when inserts failed; when both run, the returned
                    // response is the update's.
                    if (updateCollection != null && (insertCollection == null || saveResponse.Success))
                        saveResponse = connection.UpdateFrequencyPairRecords(updateCollection, out int count, false);

                    connection.Close();
                }


                return saveResponse;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SaveFrequencyPairsResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to delete a FrequencyPair Information from the database
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DeleteFrequencyPairResponse DeleteFrequencyPair(DeleteFrequencyPairRequest request)
        {
            // Deletes one frequency pair by ID; SaveProtocolFrequencyPairs calls it for pairs
            // flagged Deleted.
            string failureMessage = "Error while deleting Frequency Pair.";
            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new DeleteFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                DeleteFrequencyPairResponse response = new DeleteFrequencyPairResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // IDs of zero or below throw, and the catch returns the generic message.
                    if (request.ID > 0)
                        response = connection.DeleteFrequencyPairRecord(request.ID, out int count);
                    else
                        throw new Exception("Request ID was not greater than 0. Unexpected value provided.");
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new DeleteFrequencyPairResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to delete a FrequencyPair Information from the database
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DeleteFrequencyPairsByProtocolIDResponse DeleteFrequencyPairsByProtocolID(DeleteFrequencyPairsByProtocolIDRequest request)
        {
            // Deletes every frequency pair of one protocol; request.ID is the protocol's ID, not a
            // pair ID.
            string failureMessage = "Error while deleting Frequency Pairs.";
            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new DeleteFrequencyPairsByProtocolIDResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                DeleteFrequencyPairsByProtocolIDResponse response = new DeleteFrequencyPairsByProtocolIDResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // Zero or negative protocol IDs are stopped here so the bulk delete is not run
                    // for them.
                    if (request.ID > 0)
                        response = connection.DeleteFrequencyPairsByProtocolID(request.ID, out int count);
                    else
                        throw new Exception("Request ID was not greater than 0. Unexpected value provided.");
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new DeleteFrequencyPairsByProtocolIDResponse { Success = false, FailureInformation = failureMessage };
            }
        }
        #endregion FrequencyPair Service

        #region Profile Service

        /// <summary>
        /// Reads the profile with ID 1 from the local database, or returns a blank profile when the
        /// table is empty.
        /// </summary>
        public GetProfileResponse GetProfile(GetProfileRequest request)
        {
            string failureMessage = "Error while retrieving Profile.";
            try
            {
                // The null check sits inside the try here, unlike most operations, but behaves the
                // same way.
                if (request == null)
                {
                    LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                    return new GetProfileResponse { Success = false, FailureInformation = failureMessage };
                }

                GetProfileResponse response = new GetProfileResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(string.Empty))
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    // open connection to database
                    connection.Open();
                    // An empty Profile table is not an error: a profile with ComPort 0 is returned
                    // with Success true, so a successful response always carries a Profile object.
                    // Otherwise row 1 is read, whatever profile ID the caller had in mind.
                    if (DatabaseUtilities.GetTableCount(command, "Profile") > 0)
                        response = connection.GetProfileRecord(1);
                    else
                    {
                        response.Profile = new ProfileInformation { ComPort = 0 };
                        response.Success = true;
                    }
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetProfileResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Inserts or updates the profile in the local database.
        /// </summary>
        public SaveProfileResponse SaveProfile(SaveProfileRequest request)
        {
            string failureMessage = "Error while saving Profile.";

            try
            {
                if (request == null)
                {
                    LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                    return new SaveProfileResponse { Success = false, FailureInformation = failureMessage };
                }

                if (request.Profile == null)
                {
                    LoggingMediator.Log("\r\nProvided Profile was NULL.", LogEventType.Error);
                    return new SaveProfileResponse { Success = false, FailureInformation = failureMessage };
                }

                SaveProfileResponse response = new SaveProfileResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(string.Empty))
                {
                    connection.Open();
                    // Only ID -1 inserts; every other ID, including 0, goes to the update helper,
                    // unlike the other saves which reject such IDs.
                    if (request.Profile.ID == -1)
                        response = connection.InsertProfileRecords(request.Profile, out int count);
                    else
                        response = connection.UpdateProfileRecords(request.Profile, out int count);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SaveProfileResponse { Success = false, FailureInformation = failureMessage };
            }
        }
        #endregion Profile Service

        #region Protocol Service

        /// <summary>
        /// Retrieve a single Protocol record from the database using the provided request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetProtocolResponse GetProtocol(GetProtocolRequest request)
        {
            // Fetches one protocol by ID and fills its FrequencyPairs from a second query on the
            // same connection.
            string failureMessage = "Error while retrieving Protocol.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetProtocolResponse { Success = false, FailureInformation = failureMessage };
            }

            // IDs below one are rejected before any connection is opened.
            if (request.ID < 1)
            {
                LoggingMediator.Log("\r\nProvided Protocol ID was less than one.", LogEventType.Error);
                return new GetProtocolResponse { Success = false, FailureInformation = failureMessage };
            }

            GetProtocolResponse response = new GetProtocolResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    response = connection.GetProtocolRecord(request.ID);
                    // The pair lookup uses the ID of the protocol that was loaded, and its
                    // FrequencyPairs list replaces the protocol's list without checking the
                    // lookup's Success.
                    var frequenciesRetrieve = connection.GetFrequencyPairsByProtocolID(response.Protocol.ID);
                    response.Protocol.FrequencyPairs = frequenciesRetrieve.FrequencyPairs;
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetProtocolResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Retrieve a single Protocol record from the database using the provided request data
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetProtocolByDetailsResponse GetProtocolByDetails(GetProtocolByDetailsRequest request)
        {
            // Looks a protocol up by the details carried in the request; the whole request is
            // passed to the helper.
            string failureMessage = "Error while retrieving Client.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetProtocolByDetailsResponse { Success = false, FailureInformation = failureMessage };
            }

            GetProtocolByDetailsResponse response = new GetProtocolByDetailsResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    response = connection.GetProtocolByDetails(request);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetProtocolByDetailsResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to retrieve a list of all protocols, along with their frequencies
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetProtocolsListResponse GetProtocolsList(GetProtocolsListRequest request)
        {
            // Returns all protocols, each with its frequency pairs loaded by a separate query per
            // protocol on one connection.
            string failureMessage = "Error while retrieving Protocols.";
            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetProtocolsListResponse { Success = false, FailureInformation = failureMessage };
            }

            GetProtocolsListResponse response = new GetProtocolsListResponse();
            try
            {
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    response = connection.GetProtocolRecords();

                    // Pairs are attached only when the protocol list was read successfully; ten
                    // protocols mean eleven queries.
                    if (response != null && response.Success)
                        foreach (var protocol in response.Protocols)
                        {
                            var frequenciesRetrieve = connection.GetFrequencyPairsByProtocolID(protocol.ID);
                            // A null pair lookup leaves that protocol's FrequencyPairs as the
                            // protocol helper set it.
                            if (frequenciesRetrieve != null)
                                protocol.FrequencyPairs = frequenciesRetrieve.FrequencyPairs;
                        }

                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetProtocolsListResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to retrieve a list of all protocols, without its children (Frequency Pairs)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetProtocolsListWithFrequenciesResponse GetProtocolsListWithFrequencies(GetProtocolsListWithFrequenciesRequest request)
        {
            // Returns the protocol list from the combined helper in a single call.
            string failureMessage = $"Unable to retrieve Protocols List.";
            if (request == null) return new GetProtocolsListWithFrequenciesResponse { Success = false, FailureInformation = failureMessage };

            try
            {
                GetProtocolsListWithFrequenciesResponse response;
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    // open connection to database
                    connection.Open();
                    response = connection.GetProtocolsListWithFrequencies();
                    connection.Close();
                }

                // Success is set to true after the helper returns, replacing the helper's own
                // value, so here it only means no exception was thrown. GetNonStandardProtocols
                // reads the helper's Success directly instead.
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetProtocolsListWithFrequenciesResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Retrieve the standard protocols from the database, without its children (Frequency Pairs)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetStandardProtocolsResponse GetStandardProtocols(GetStandardProtocolsRequest request)
        {
            // Reads standard protocols through the local database helper rather than
            // ConnectToDataBase, passing the request on to the connection helper.
            string failureMessage = $"Unable to retrieve Standard Protocols.";
            if (request == null) return new GetStandardProtocolsResponse { Success = false, FailureInformation = failureMessage };

            try
            {
                GetStandardProtocolsResponse response;
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToLocalDatabase(string.Empty))
                {
                    // open connection to database
                    connection.Open();
                    response = connection.GetStandardProtocols(request);
                    connection.Close();
                }

                // As in GetProtocolsListWithFrequencies, Success is forced true once the helper
                // returned without throwing.
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetStandardProtocolsResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save Protocol information to the database
        /// Note: Determines whether the provided Protocol needs to be inserted or updated
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SaveProtocolResponse SaveProtocol(SaveProtocolRequest request)
        {
            // Saves one protocol and then its frequency pairs on one connection, returning the
            // protocol's ID in response.Id.
            string failureMessage = "Error while saving Protocol.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new SaveProtocolResponse { Success = false, FailureInformation = failureMessage };
            }

            if (request.Protocol == null)
            {
                LoggingMediator.Log("\r\nProvided Protocol was NULL.", LogEventType.Error);
                return new SaveProtocolResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                SaveProtocolResponse response = new SaveProtocolResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // ID -1 inserts; afterwards DateCreated on the request is set to now, and that
                    // value is used to find the new row in SaveProtocolFrequencyPairs.
                    if (request.Protocol.ID == -1)
                    {
                        response = InsertProtocolRecords(connection, request);
                        request.Protocol.DateCreated = DateTime.Now;
                    }
                    else if (request.Protocol.ID > 0)
                    {
                        // Positive IDs update the existing row.
                        response = UpdateProtocolRecords(connection, request);
                    }
                    else
                        return new SaveProtocolResponse { Success = false, FailureInformation = "Request ID was neither -1 nor greater than 0. Unexpected value provided." };

                    // Pair changes are saved only after a successful protocol write, and the ID
                    // found while doing so becomes response.Id; the pair save's own result is not
                    // reported.
                    if (response.Success)
                        response.Id = SaveProtocolFrequencyPairs(connection, request);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SaveProtocolResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Insert a new protocol(s) into the database
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        private SaveProtocolResponse InsertProtocolRecords(SQLiteConnection connection, SaveProtocolRequest request)
        {
            // Wraps the single protocol in a list for the bulk helper; the inserted count is
            // discarded.
            return connection.InsertProtocolRecords(new List<ProtocolInformation> { request.Protocol }, out int count, false);
        }

        /// <summary>
        /// Update the current protocol(s) within the database
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        private SaveProtocolResponse UpdateProtocolRecords(SQLiteConnection connection, SaveProtocolRequest request)
        {
            // Same wrapping for the update helper; the updated count is discarded.
            return connection.UpdateProtocolRecords(new List<ProtocolInformation> { request.Protocol }, out int count);
        }

        /// <summary>
        /// Inserts/Updates/Deletes the specified frequency pair records
        /// Returns the protocol ID
        /// </summary>
        /// <param name="connection">SQLite Connection</param>
        /// <param name="request"></param>
        /// <returns>The protocol ID</returns>
        private int SaveProtocolFrequencyPairs(SQLiteConnection connection, SaveProtocolRequest request)
        {
            // Resolved below either by looking up a just-inserted protocol or by re-reading an
            // existing one, and returned to the caller.
            int protocolID;
            bool success;
            // A new protocol has no ID yet, so it is found by code, name and the short-date form
            // of DateCreated, which SaveProtocol set to now just before calling this.
            if (request.Protocol.ID < 1)
            {
                var protocolRetrieveResponse = connection.GetProtocolByDetails(new GetProtocolByDetailsRequest
                {
                    ProtocolCode = request.Protocol.ProtocolCode,
                    ProtocolName = request.Protocol.ProtocolName,
                    DateCreated = request.Protocol.DateCreated.ToShortDateString()
                });
                success = protocolRetrieveResponse.Success;
                protocolID = protocolRetrieveResponse.Protocol.ID;
            }
            else
            {
                // An existing protocol is re-read by ID, confirming it is stored before its pairs
                // are touched.
                var protocolRetrieveResponse = connection.GetProtocolRecord(request.Protocol.ID);
                success = protocolRetrieveResponse.Success;
                protocolID = protocolRetrieveResponse.Protocol.ID;
            }

            if (success)
            {
                // been inserted/updated, insert frequency pairs
                int frequencyPairsCount = request.Protocol.FrequencyPairs.Count;

                // Same backward walk as SaveClientProtocolFrequencyPairs: removing at the current
                // index never moves a pair not yet visited.
                while (frequencyPairsCount-- > 0)
                {
                    FrequencyPairInformation frequencyPair = request.Protocol.FrequencyPairs[frequencyPairsCount];

                    if (frequencyPair.Deleted)
                    {
                        // Stored pairs flagged Deleted are removed through DeleteFrequencyPair on
                        // a separate connection, and every deleted pair leaves the list.
                        if (frequencyPair.ID > 0)
                            DeleteFrequencyPair(new DeleteFrequencyPairRequest { ID = frequencyPair.ID });
                        request.Protocol.FrequencyPairs.Remove(frequencyPair);
                    }
                    else
                    {
                        // Unedited pairs leave the list so only changed pairs are saved.
                        if (!frequencyPair.Edited)
                        {
                            request.Protocol.FrequencyPairs.Remove(frequencyPair);
                            continue;
                        }

                        // Only pairs without a protocol take the resolved ID; others keep theirs.
                        if (frequencyPair.ProtocolID < 1)
                            frequencyPair.ProtocolID = protocolID;
                    }
                }

                // The request's list now holds only edited pairs. This call runs even when it is
                // empty, in which case SaveFrequencyPairs returns a failure; its result is not
                // used.
                SaveFrequencyPairs(new SaveFrequencyPairsRequest { FrequencyPairs = request.Protocol.FrequencyPairs });
            }
            else
                LoggingMediator.Log("\r\nUnable to retrieve protocol. It may not exist in the database.", LogEventType.Error);

            // The ID is returned whether or not the lookup succeeded, so response.Id comes from
            // whatever protocol the lookup response carried.
            return protocolID;
        }

        /// <summary>
        /// Attempts to delete a Protocol Information section from the database
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DeleteProtocolResponse DeleteProtocol(DeleteProtocolRequest request)
        {
            // Deletes one protocol and, when a row was removed, each of its frequency pairs one by
            // one on the same connection.
            string failureMessage = "Error while deleting Protocol.";
            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new DeleteProtocolResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                DeleteProtocolResponse response = new DeleteProtocolResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    if (request.ID > 0)
                    {
                        // count is the number of protocol rows removed and decides whether pair
                        // cleanup runs.
                        response = connection.DeleteProtocolRecord(request.ID, out int count);

                        // Pair results are discarded, so the response reflects only the protocol
                        // delete.
                        if (response != null && response.Success && count > 0)
                        {
                            var frequencyPairs = connection.GetFrequencyPairsByProtocolID(request.ID);
                            if (frequencyPairs != null && frequencyPairs.Success && frequencyPairs.FrequencyPairs.Count > 0)
                                foreach (FrequencyPairInformation frequencyPair in frequencyPairs.FrequencyPairs)
                                    if (frequencyPair != null && frequencyPair.ID > 0)
                                        connection.DeleteFrequencyPairRecord(frequencyPair.ID, out int _);
                        }
                    }
                    else
                        throw new Exception("Request ID was not greater than 0. Unexpected value provided.");
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new DeleteProtocolResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to delete a Protocol Information objects from the database
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DeleteProtocolsResponse DeleteProtocols(DeleteProtocolsRequest request)
        {
            // Deletes several protocols with one helper call, then removes the frequency pairs of
            // the non-standard ones.
            string failureMessage = "Error while deleting Protocol.";
            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new DeleteProtocolsResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                DeleteProtocolsResponse response = new DeleteProtocolsResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();

                    // Returning a count is of no use due the number of tables that need to be checked,this is beyond the point of quantity
                    // (i.e: 0 can't really imply an error, nor can returning a success when count is over 0)
                    // Instead, we will redirect deletion re: frequency pairs once protocol has successfully
                    // been deleted and count is > 0

                    // quick hack incase invalid id's are provided
                    if (!request.Protocols.Any(x => x.ID < 1))
                    {
                        // All IDs are passed together, so the helper decides how partial matches
                        // count; count only gates the pair cleanup.
                        response = connection.DeleteProtocolsRecord(request.Protocols.Select(x => x.ID).ToList(), out int count);
                        if (response != null && response.Success && count > 0)
                            foreach (ProtocolInformation protocol in request.Protocols.Where(x => !x.IsStandard))
                                connection.DeleteFrequencyPairsByProtocolID(protocol.ID, out int _);
                    }
                    else
                        throw new Exception("Provided Protocols had invalid Ids.");

                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new DeleteProtocolsResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to delete given Protocol and Frequency Pairs related to Client
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ClearProtocolsResponse ClearProtocols(ClearProtocolsRequest request)
        {
            // Removes every protocol and every frequency pair, protocols first, stopping at the
            // first failed step.
            string failureMessage = "Error while clearing Protocols.";
            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new ClearProtocolsResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                ClearProtocolsResponse response = new ClearProtocolsResponse();

                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();

                    // A failed protocol clear returns before pairs are touched; the early returns
                    // inside using still dispose the connection.
                    if (!connection.ClearProtocolRecords())
                    {
                        LoggingMediator.Log("Failed to clear Protocols from the database.", LogEventType.Information);
                        return new ClearProtocolsResponse { Success = false, FailureInformation = failureMessage };
                    }

                    // If this fails the protocols are already gone, which the log entry records.
                    if (!connection.ClearFrequencyPairs())
                    {
                        LoggingMediator.Log("Protocols were cleared successfully, but frequency pairs failed to clear.", LogEventType.Information);
                        return new ClearProtocolsResponse { Success = false, FailureInformation = failureMessage };
                    }

                    connection.Close();
                }

                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new ClearProtocolsResponse { Success = false, FailureInformation = failureMessage };
            }
        }
        #endregion Protocol Service

        #region Client Note Service

        /// <summary>
        /// Retrieve a single ClientNote record from the database using the provided request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetNoteResponse GetNote(GetNoteRequest request)
        {
            // Fetches one note by its ID; any ID value reaches the helper.
            string failureMessage = "Error while retrieving Note.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetNoteResponse { Success = false, FailureInformation = failureMessage };
            }

            GetNoteResponse response = new GetNoteResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    response = connection.GetNoteRecord(request.ID);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetNoteResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Retrieve the ClientNote records from the database
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetNotesResponse GetNotes(GetNotesRequest request)
        {
            // Returns every note record.
            string failureMessage = "Error while retrieving Notes.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetNotesResponse { Success = false, FailureInformation = failureMessage };
            }

            GetNotesResponse response = new GetNotesResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    response = connection.GetNoteRecords();
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetNotesResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Retrieve the set of ClientNote records from the database based on the client ID
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetClientNotesResponse GetClientNotes(GetClientNotesRequest request)
        {
            // Returns the notes of one client; GetClient calls the same helper directly on its own
            // connection.
            string failureMessage = "Error while retrieving Client Notes.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetClientNotesResponse { Success = false, FailureInformation = failureMessage };
            }

            GetClientNotesResponse response = new GetClientNotesResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    response = connection.GetClientNoteRecords(request.ClientID);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetClientNotesResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save client note data into the database
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SaveClientNoteResponse SaveClientNotes(SaveClientNoteRequest request)
        {
            // Inserts every note in the list as a new row; no note is updated, whatever its ID.
            string failureMessage = "Error while saving Notes.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new SaveClientNoteResponse { Success = false, FailureInformation = failureMessage };
            }

            // A null list is rejected, but an empty list is passed to the helper, which decides
            // the result.
            if (request.Notes == null)
            {
                LoggingMediator.Log("\r\nProvided Notes List was NULL.", LogEventType.Error);
                return new SaveClientNoteResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                SaveClientNoteResponse response = new SaveClientNoteResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // SaveClientAssociated sends only edited notes here, each with the client ID
                    // set, so each edited note is inserted again as a new row.
                    response = connection.InsertClientNoteRecords(request.Notes, out int count, false);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SaveClientNoteResponse { Success = false, FailureInformation = failureMessage };
            }
        }
        #endregion Patient Note Service

        #region Client Service

        /// <summary>
        /// Retrieve a single Client record from the database using the provided request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetClientResponse GetClient(GetClientRequest request)
        {
            // Fetches one client and attaches its notes and devices, each read by a separate query
            // on the same connection.
            string failureMessage = $"Error while retrieving Client.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetClientResponse { Success = false, FailureInformation = failureMessage };
            }

            // IDs below one are rejected before opening the database.
            if (request.ID < 1)
            {
                LoggingMediator.Log("\r\nProvided Client ID was less than one.", LogEventType.Error);
                return new GetClientResponse { Success = false, FailureInformation = failureMessage };
            }

            GetClientResponse response = new GetClientResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    response = connection.GetClientRecord(request.ID);
                    // Notes and devices are attached only when the client was found; their
                    // lookups' Success values are not checked, so whatever lists they return are
                    // attached.
                    if (response.Success)
                    {
                        var devices = connection.GetClientDeviceRecordsByClientID(request.ID);
                        var notes = connection.GetClientNoteRecords(request.ID);
                        response.Client.Notes = notes.Notes;
                        response.Client.Devices = devices.Devices;
                    }
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetClientResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Retrieve a single Client record from the database using the provided request data
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetClientByDetailsResponse GetClientByDetails(GetClientByDetailsRequest request)
        {
            // Looks a client up by the details in the request; SaveClientAssociated and
            // UpdatePatientClient use this kind of lookup to find a newly inserted client's ID.
            string failureMessage = $"Error while retrieving Client.";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetClientByDetailsResponse { Success = false, FailureInformation = failureMessage };
            }

            GetClientByDetailsResponse response = new GetClientByDetailsResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    response = connection.GetClientByDetails(request);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetClientByDetailsResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to retrieve all Client records
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetClientsResponse GetClients(GetClientsRequest request)
        {
            // Returns every client record; only a null request is rejected.
            string failureMessage = $"Error while retrieving Clients!";

            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new GetClientsResponse { Success = false, FailureInformation = failureMessage };
            }

            GetClientsResponse response = new GetClientsResponse();
            try
            {
                // open connection to database
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    response = connection.GetClientRecords();
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new GetClientsResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save Client information to the database
        /// Note: Determines whether the provided Client needs to be inserted or updated
        /// </summary>
        /// <param name="request"></param>
        /// <returns>KeyValuePair containing the success value and message produced by the service upon fault</returns>
        public SaveClientResponse SaveClient(SaveClientRequest request)
        {
            // Inserts or updates one client, then saves its notes and devices through
            // SaveClientAssociated on the same connection.
            string failureMessage = "Error while saving Client!";

            try
            {
                if (request == null)
                {
                    LoggingMediator.Log("\r\nProvided request was NULL.", LogEventType.Error);
                    return new SaveClientResponse { Success = false, FailureInformation = failureMessage };
                }

                if (request.Client == null)
                {
                    LoggingMediator.Log("\r\nProvided Client was NULL.", LogEventType.Error);
                    return new SaveClientResponse { Success = false, FailureInformation = failureMessage };
                }

                SaveClientResponse response = new SaveClientResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // A new client is inserted and the request's DateCreated set to now, which
                    // SaveClientAssociated and UpdatePatientClient then use, with last name and
                    // patient number, to find the new row.
                    if (request.Client.ID == -1)
                    {
                        response = InsertClientRecord(connection, request);
                        request.Client.DateCreated = DateTime.Now;
                    }
                    else if (request.Client.ID > 0)
                    {
                        response = UpdateClientRecord(connection, request);
                    }
                    else
                        throw new Exception("Request client ID was neither -1 nor greater than 0. Unexpected value provided.");

                    // Notes and devices are saved only after a successful client write, and their
                    // results do not change the returned response.
                    if (response.Success)
                        SaveClientAssociated(connection, request);

                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SaveClientResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Insert a new Client record into the database
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        private SaveClientResponse InsertClientRecord(SQLiteConnection connection, SaveClientRequest request)
        {
            // Wraps the single client in a list for the bulk insert helper; false is passed
            // through and the count is discarded.
            return connection.InsertClientRecords(new List<ClientInformation> { request.Client }, out int count, false);
        }

        /// <summary>
        /// Update the current Client record within the database
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        private SaveClientResponse UpdateClientRecord(SQLiteConnection connection, SaveClientRequest request)
        {
            // Same wrapping for the bulk update helper; the count is discarded.
            return connection.UpdateClientRecords(new List<ClientInformation> { request.Client }, out int count);
        }

        /// <summary>
        /// Resolves the client's stored ID, trims the request's Notes and Devices lists in place to
        /// what must be written, and saves them through SaveClientNotes and SaveClientDevices.
        /// </summary>
        private void SaveClientAssociated(SQLiteConnection connection, SaveClientRequest request)
        {
            int clientID = -1;
            bool success = false;
            // A new client has no ID yet, so it is found by the short date of DateCreated, last
            // name and patient number.
            if (request.Client.ID < 1)
            {
                var clientRetrieveResponse = connection.GetClientByDetails(new GetClientByDetailsRequest { DateCreated = request.Client.DateCreated.ToShortDateString(), LastName = request.Client.LastName, PatientNumber = request.Client.PatientNumber });
                success = clientRetrieveResponse.Success;
                clientID = clientRetrieveResponse.Client.ID;
            }
            else
            {
                var clientRetrieveResponse = connection.GetClientRecord(request.Client.ID);
                success = clientRetrieveResponse.Success;
                clientID = clientRetrieveResponse.Client.ID;
            }

            if (success)
            {
                // Notes are walked from the end so removals do not shift notes not yet visited.
                int notesCount = request.Client.Notes.Count;

                // Remove unedited notes
                while (notesCount-- > 0)
                {
                    // Unedited notes are dropped; every edited note gets the resolved client ID,
                    // even one already linked to a client.
                    if (!request.Client.Notes[notesCount].Edited)
                    {
                        request.Client.Notes.Remove(request.Client.Notes[notesCount]);
                        continue;
                    }

                    request.Client.Notes[notesCount].ClientID = clientID;
                }

                // Devices use the same backward walk, but also handle deletion and only link
                // devices that are new.
                int devicesCount = request.Client.Devices.Count;

                // Remove unedited devices
                while (devicesCount-- > 0)
                {
                    // A device flagged Deleted is deleted by its ID and removed from the list;
                    // DeleteClientDevice rejects IDs of zero or below, and its result is not
                    // checked.
                    if (request.Client.Devices[devicesCount].Deleted)
                    {
                        DeleteClientDevice(new DeleteClientDeviceRequest { ID = request.Client.Devices[devicesCount].ID });
                        request.Client.Devices.Remove(request.Client.Devices[devicesCount]);
                    }
                    else
                    {
                        // Unedited devices are dropped so only changes are written.
                        if (!request.Client.Devices[devicesCount].Edited)
                        {
                            request.Client.Devices.Remove(request.Client.Devices[devicesCount]);
                            continue;
                        }

                        // Only new devices take the client ID; stored devices keep their existing
                        // ClientID.
                        if (request.Client.Devices[devicesCount].ID < 1)
                            request.Client.Devices[devicesCount].ClientID = clientID;
                    }
                }

                // Notes are always inserted as new rows, while devices go through the
                // insert-or-update split; both calls open their own connections and their results
                // are not used.
                SaveClientNotes(new SaveClientNoteRequest { Notes = request.Client.Notes });
                SaveClientDevices(new SaveClientDevicesRequest { Devices = request.Client.Devices });
            }
            else
                LoggingMediator.Log("\r\nUnable to retrieve Client. It may not exist in the database.", LogEventType.Error);
        }

        /// <summary>
        /// Attempts to save Client expiration information to the database
        /// Note: Determines whether the provided Client needs to be inserted or updated, in terms of expiry
        /// </summary>
        /// <param name="request"></param>
        /// <returns>KeyValuePair containing the success value and message produced by the service upon fault</returns>
        public SaveClientExpirationResponse SaveClientExpiration(SaveClientExpirationRequest request)
        {
            // Stores a client's expiration date through a connection helper; the caller must
            // supply a client ID of one or more.
            string failureMessage = "Error while saving Client!";

            try
            {
                if (request == null)
                {
                    LoggingMediator.Log("\r\nProvided Client was NULL.", LogEventType.Error);
                    return new SaveClientExpirationResponse { Success = false, FailureInformation = failureMessage };
                }

                if (request.ClientID < 1)
                {
                    LoggingMediator.Log("\r\nClient ID was less than 1.", LogEventType.Error);
                    return new SaveClientExpirationResponse { Success = false, FailureInformation = failureMessage };
                }

                SaveClientExpirationResponse response = new SaveClientExpirationResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    // The helper receives only the ID and date; its response is returned as it is.
                    response = connection.SaveClientExpiration(request.ClientID, request.ExpirationDate);
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SaveClientExpirationResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to delete a Client Information section from the database
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DeleteClientResponse DeleteClient(DeleteClientRequest request)
        {
            // Deletes a client row and then, when a row was removed, its protocols, notes and
            // devices, logging any that could not be removed.
            string failureMessage = "Error while deleting Client Protocol.";
            if (request == null)
            {
                LoggingMediator.Log("\r\nProvided Request was NULL.", LogEventType.Error);
                return new DeleteClientResponse { Success = false, FailureInformation = failureMessage };
            }

            try
            {
                DeleteClientResponse response = new DeleteClientResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                {
                    connection.Open();
                    if (request.ID > 0)
                    {
                        // The client row goes first; associated records are only looked up and
                        // removed when count shows a row was deleted.
                        response = connection.DeleteClient(request.ID, out int count);

                        if (response != null && response.Success && count > 0)
                        {
                            // Phase 1: Check whether client protocol exists, delete if so
                            var protocols = GetClientProtocolsByID(new GetClientProtocolsByIDRequest { ID = request.ID });
                            var notes = GetClientNotes(new GetClientNotesRequest { ClientID = request.ID });
                            var devices = GetClientDevicesByClientID(new GetClientDevicesByClientIDRequest { ClientID = request.ID });

                            // Firstly, remove protocol if exists, these will delete frequencies with them
                            if (protocols != null && protocols.Protocols != null)
                            {
                                // The counter starts at the number of protocols and drops per
                                // successful delete, so anything left over is logged. With three
                                // protocols and one failed delete, it ends at 1 and an error is
                                // logged.
                                int protocolsCount = protocols.Protocols.Count;
                                foreach (ClientProtocolInformation protocol in protocols?.Protocols)
                                {
                                    // DeleteClientProtocol also removes each protocol's frequency
                                    // pairs.
                                    var del = DeleteClientProtocol(new DeleteClientProtocolRequest { ID = protocol.ID });
                                    if (del.Success)
                                        protocolsCount--;
                                }

                                if (protocolsCount != 0)
                                    LoggingMediator.Log("\r\nFailed to delete all Client Protocols, alongside Client.", LogEventType.Error);
                            }

                            if (notes != null && notes.Notes != null)
                            {
                                int noteCount = notes.Notes.Count;
                                foreach (ClientNoteInformation note in notes.Notes)
                                {
                                    // Notes are deleted directly on this connection, and the
                                    // status out value counts as success when above zero.
                                    connection.DeleteClientNote(note.ID, out int status);
                                    if (status > 0)
                                        noteCount--;
                                }

                                if (noteCount != 0)
                                    LoggingMediator.Log("\r\nFailed to delete all Client Notes, alongside Client.", LogEventType.Error);
                            }

                            if (devices != null && devices.Devices != null)
                            {
                                int devicesCount = devices.Devices.Count;
                                foreach (ClientDeviceInformation device in devices.Devices)
                                {
                                    // Devices go through DeleteClientDevice, which opens its own
                                    // connection per device.
                                    var del = DeleteClientDevice(new DeleteClientDeviceRequest { ID = device.ID });
                                    if (del.Success)
                                        devicesCount--;
                                }

                                // Leftover failures are only logged; the response still reflects
                                // just the client delete.
                                if (devicesCount != 0)
                                    LoggingMediator.Log("\r\nFailed to delete all Client Devices, alongside Client.", LogEventType.Error);
                            }
                        }

                    }
                    else
                        throw new Exception("Request ID was not greater than 0. Unexpected value provided.");
                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new DeleteClientResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to get information regarding the client's expiration
        /// </summary>
        /// <param name="request"></param>
        /// <returns>GetExpirationResponse</returns>
        public GetExpirationResponse GetExpiration(GetExpirationRequest request)
        {
            // Reads ScriptExpires for one client and parses it as a date.
            string failureMessage = $"Unable to retrieve Expiration";
            // Null requests and IDs below one fail without logging.
            if (request == null || request.ID < 1) return new GetExpirationResponse { Success = false, FailureInformation = failureMessage };

            try
            {
                GetExpirationResponse response = new GetExpirationResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    // The client ID is bound as a parameter.
                    command.CommandText = "SELECT ScriptExpires FROM Client WHERE ID = @ClientID";
                    command.Parameters.Add(new SQLiteParameter("@ClientID", DbType.Int32) { Value = request.ID });

                    connection.Open();
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Determine if value is not db null
                            if (!reader.IsDBNull(0) && DateTime.TryParse(reader.GetString(0), out var dateResult))
                            {
                                response.ExpirationDate = dateResult;
                            }
                        }
                    }

                    connection.Close();
                }

                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
                return new GetExpirationResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save client's expiration date
        /// (Along with today's date)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SaveExpirationResponse SaveExpiration(SaveExpirationRequest request)
        {
            // Sets a client's expiration date and stamps ScriptDate with the current time in one
            // UPDATE.
            string failureMessage = "Unable to save Expiration.";
            try
            {
                // Error checks
                if (request == null || request.ID < 1)
                {
                    LoggingMediator.Log("\r\nProvided request had missing values.", LogEventType.Error);
                    return new SaveExpirationResponse { Success = false, FailureInformation = failureMessage };
                }

                SaveExpirationResponse response = new SaveExpirationResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    // Perform update to user-specific expiration date and update the 'Today' parameter
                    // to represent the point in time the user has updated the client's expiration (and thus when last warning was given)
                    command.CommandText = "Update Client SET ScriptExpires = @Expiration, ScriptDate = @Today WHERE ID = @ClientID";

                    // Both dates are bound as DateTime parameters, so the provider chooses how
                    // they are stored.
                    command.Parameters.Add(new SQLiteParameter("@Expiration", DbType.DateTime) { Value = request.ExpirationDate });
                    command.Parameters.Add(new SQLiteParameter("@Today", DbType.DateTime) { Value = DateTime.Now });
                    command.Parameters.Add(new SQLiteParameter("@ClientID", DbType.Int32) { Value = request.ID });

                    connection.Open();
                    int count = command.ExecuteNonQuery();

                    // A zero count means no client has that ID, and the response fails with "No
                    // changes made."
                    response.Success = count > 0;
                    response.FailureInformation = count > 0 ? string.Empty : "No changes made.";

                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SaveExpirationResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Attempts to save just the prescription date for the client
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SavePrescriptionDateResponse SavePrescriptionDate(SavePrescriptionDateRequest request)
        {
            // Updates only ScriptDate for one client; SaveClientProtocols calls it with the
            // current time after saving a protocol set.
            string failureMessage = "Unable to save Prescription Date.";
            try
            {
                // Error checks
                if (request == null || request.ID < 1 || request.Date == default)
                {
                    LoggingMediator.Log("\r\nProvided request had missing values.", LogEventType.Error);
                    return new SavePrescriptionDateResponse { Success = false, FailureInformation = failureMessage };
                }

                SavePrescriptionDateResponse response = new SavePrescriptionDateResponse();
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    // Perform update to date
                    command.CommandText = "Update Client SET ScriptDate = @ScriptDate WHERE ID = @ClientID";

                    command.Parameters.Add(new SQLiteParameter("@ScriptDate", DbType.DateTime) { Value = request.Date });
                    command.Parameters.Add(new SQLiteParameter("@ClientID", DbType.Int32) { Value = request.ID });

                    connection.Open();
                    int count = command.ExecuteNonQuery();

                    // A zero count means no client matched, which is reported as failure.
                    response.Success = count > 0;
                    response.FailureInformation = count > 0 ? string.Empty : "No changes made.";

                    connection.Close();
                }

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\n" + failureMessage + Environment.NewLine, ex);
                return new SavePrescriptionDateResponse { Success = false, FailureInformation = failureMessage };
            }
        }

        /// <summary>
        /// Replaces all client data with the single client and protocols from a prescription: the
        /// tables are emptied, the client is saved as new, and its protocols are imported under the
        /// new client ID.
        /// </summary>
        public UpdatePatientClientResponse UpdatePatientClient(UpdatePatientClientRequest request)
        {
            string failureMessage = "Unable to update patient client data.";
            // The prescription must carry a client and at least one protocol, otherwise nothing is
            // deleted.
            if (request == null ||
                request.Prescription == null || 
                request.Prescription.Client == null || 
                request.Prescription.Protocols == null || 
                request.Prescription.Protocols.Count < 1)
            {
                return new UpdatePatientClientResponse
                {
                    Success = false,
                    FailureInformation = failureMessage
                };
            }

            try
            {
                using (SQLiteConnection connection = DatabaseUtilities.ConnectToDataBase())
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    connection.Open();

                    // Every client row is removed, not just the one in the prescription.
                    command.CommandText = "DELETE FROM Client";
                    command.ExecuteNonQuery();
                    // foreign keys are off, so the client's protocols and frequencies are deleted here, not by cascade
                    command.CommandText = "DELETE FROM ClientProtocol; DELETE FROM ClientFrequencyPair";
                    command.ExecuteNonQuery();
                    // Removing the Client entry from SQLite's sqlite_sequence table resets its
                    // AUTOINCREMENT counter, so the next inserted client can receive ID 1 again.
                    command.CommandText = "DELETE FROM sqlite_sequence WHERE name = 'Client'";
                    command.ExecuteNonQuery();

                    connection.Close();
                }

                SaveClientRequest saveClientReq = new SaveClientRequest();
                // The prescription's client fields are copied onto the request's Client object.
                Mapper.Map(request.Prescription.Client, saveClientReq.Client);
                // Forcing -1 sends the client down the insert path of SaveClient, which also sets
                // DateCreated to now.
                saveClientReq.Client.ID = -1;
                SaveClientResponse saveClientResponse = SaveClient(saveClientReq);

                if (saveClientResponse is not null &&
                    saveClientResponse.Success)
                {
                    var protocolImportResponse = ImportProtocols(new SaveClientProtocolsRequest
                    {
                        ClientID = GetClientByDetails(new GetClientByDetailsRequest { PatientNumber = saveClientReq.Client.PatientNumber, LastName = saveClientReq.Client.LastName, DateCreated = saveClientReq.Client.DateCreated.ToShortDateString() }).Client.ID,
                        Protocols = request.Prescription.Protocols
                    });

                    // The import result decides the outcome; the client save has already succeeded
                    // at this point.
                    return new UpdatePatientClientResponse
                    {
                        Success = protocolImportResponse.Success,
                        FailureInformation = protocolImportResponse.FailureInformation
                    };
                }
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex);
                return new UpdatePatientClientResponse
                {
                    Success = false,
                    FailureInformation = failureMessage
                };
            }

            // Reached when SaveClient returned null or failed, after the client tables were
            // already emptied.
            return new UpdatePatientClientResponse
            {
                Success = false,
                FailureInformation = failureMessage
            };
        }
        #endregion Client Service
    }
}
