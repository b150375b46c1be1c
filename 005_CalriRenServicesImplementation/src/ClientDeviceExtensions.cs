/*
 * Extension methods on a SQLiteConnection read, insert, update and delete rows of the ClientDevice
 * table and wrap the results in service contract responses. Each method passes the connection to
 * ConnectionIsValid and checks its arguments first, throwing before any database work. It then
 * runs parameterized SQL inside a try whose catch logs through LoggingMediator and returns a new
 * response with Success false and a failure message. The read methods map each row into a
 * ClientDeviceInformation with Edited false and parse the stored date text when it is present. The
 * batch insert and update reuse one command for every list entry inside a single transaction, and
 * commit only when the summed affected-row counts equal the list length.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;

using CODE.Framework.Core.Utilities;

using CalriRen.Services.Contracts;

namespace CalriRen.Services.Implementation
{
    /// <summary>
    /// Holds no state: every method receives the connection from its caller, and none of them opens
    /// or closes it.
    /// </summary>
    public static class ClientDeviceExtensions
    {
        /// <summary>
        /// Returns the single device whose primary key equals id. An id below 1 throws before the
        /// try, so the caller gets the exception rather than a failure response.
        /// </summary>
        public static GetClientDeviceResponse GetClientDeviceRecord(this SQLiteConnection connection, int id)
        {
            // ConnectionIsValid is called outside the try, so anything it raises reaches the
            // caller directly instead of being logged.
            connection.ConnectionIsValid();
            if (id < 1)
            {
                throw new Exception("Provided ID not valid.");
            }

            GetClientDeviceResponse response = new GetClientDeviceResponse();

            try
            {
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    command.CommandText = @"SELECT
    ID,
    DeviceID,
    ClientID,
    DeviceName,
    DateCreated,
    DateModified
FROM ClientDevice
WHERE ID=@ID";

                    command.Parameters.Add(new SQLiteParameter("@ID", DbType.Int32) { Value = id });
                    using (var reader = command.ExecuteReader())
                    {
                        // The result of Read is not checked. When no row matches, the column reads
                        // that follow throw, and the catch turns that into the failure response.
                        reader.Read();
                        response.Device = new ClientDeviceInformation()
                        {
                            ID = reader.GetInt32(0),
                            DeviceID = reader.GetString(1),
                            ClientID = reader.GetInt32(2),
                            DeviceName = reader.GetString(3),
                            Edited = false,
                        };

                        // Dates are stored as text and parsed with the current culture, the same
                        // culture DateTime.Now.ToString() writes with in the insert and update
                        // methods. A NULL or unparseable value leaves the property at its default.
                        DateTime parsed;
                        if (!reader.IsDBNull(4) && DateTime.TryParse(reader.GetString(4), out parsed))
                        {
                            response.Device.DateCreated = parsed;
                        }

                        if (!reader.IsDBNull(5) && DateTime.TryParse(reader.GetString(5), out parsed))
                        {
                            response.Device.DateModified = parsed;
                        }

                    }
                }

                // Success is set only after the reader and command are disposed, so an exception
                // during reading never reaches this line.
                response.Success = true;
                return response;
            }
            catch (Exception e)
            {
                LoggingMediator.Log(e, LogEventType.Exception);
            }

            // Reached only from the catch. A fresh response is built, so a partly filled Device
            // from the failed read is not returned.
            return new GetClientDeviceResponse() { Success = false, FailureInformation = "Unable to retrieve client device." };
        }


        /// <summary>
        /// Same lookup as GetClientDeviceRecord but keyed on the DeviceID text column. deviceID is
        /// tested with IsNullOrWhiteSpace, and the method throws before the try when that test
        /// holds.
        /// </summary>
        public static GetClientDeviceByDeviceIDResponse GetClientDeviceRecordByDeviceID(this SQLiteConnection connection, string deviceID)
        {
            connection.ConnectionIsValid();
            if (deviceID.IsNullOrWhiteSpace())
            {
                throw new Exception("Provided Device ID not valid.");
            }

            GetClientDeviceByDeviceIDResponse response = new GetClientDeviceByDeviceIDResponse();

            try
            {
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    command.CommandText = @"SELECT
    ID,
    DeviceID,
    ClientID,
    DeviceName,
    DateCreated,
    DateModified
FROM ClientDevice
WHERE DeviceID=@DeviceID";

                    command.Parameters.Add(new SQLiteParameter("@DeviceID", DbType.String) { Value = deviceID });
                    using (var reader = command.ExecuteReader())
                    {
                        // If several rows share the DeviceID, only the first row the reader
                        // returns is mapped. With none, the column reads throw into the catch.
                        reader.Read();
                        response.Device = new ClientDeviceInformation()
                        {
                            ID = reader.GetInt32(0),
                            DeviceID = reader.GetString(1),
                            ClientID = reader.GetInt32(2),
                            DeviceName = reader.GetString(3),
                            Edited = false
                        };

                        DateTime parsed;
                        if (!reader.IsDBNull(4) && DateTime.TryParse(reader.GetString(4), out parsed))
                        {
                            response.Device.DateCreated = parsed;
                        }

                        if (!reader.IsDBNull(5) && DateTime.TryParse(reader.GetString(5), out parsed))
                        {
                            response.Device.DateModified = parsed;
                        }

                    }
                }

                response.Success = true;
                return response;
            }
            catch (Exception e)
            {
                LoggingMediator.Log(e, LogEventType.Exception);
            }

            return new GetClientDeviceByDeviceIDResponse() { Success = false, FailureInformation = "Unable to retrieve client device." };
        }


        /// <summary>
        /// Returns every row of ClientDevice with no filter or ordering. An empty table still gives
        /// Success true, with nothing added to Devices.
        /// </summary>
        public static GetClientDevicesResponse GetClientDeviceRecords(this SQLiteConnection connection)
        {
            connection.ConnectionIsValid();

            GetClientDevicesResponse response = new GetClientDevicesResponse();

            try
            {
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    command.CommandText = @"SELECT
    ID,
    DeviceID,
    ClientID,
    DeviceName,
    DateCreated,
    DateModified
FROM ClientDevice";

                    using (var reader = command.ExecuteReader())
                    {
                        ClientDeviceInformation device;

                        // Each row becomes its own ClientDeviceInformation. An exception on any
                        // row discards the rows already collected, because the catch returns a new
                        // response.
                        while (reader.Read())
                        {
                            device = new ClientDeviceInformation()
                            {
                                ID = reader.GetInt32(0),
                                DeviceID = reader.GetString(1),
                                ClientID = reader.GetInt32(2),
                                DeviceName = reader.GetString(3),
                                Edited = false
                            };

                            // Same date rule as the single-record reads: a NULL or unparseable
                            // text leaves the property untouched.
                            DateTime dt;
                            if (!reader.IsDBNull(4) && DateTime.TryParse(reader.GetString(4), out dt))
                            {
                                device.DateCreated = dt;
                            }

                            if (!reader.IsDBNull(5) && DateTime.TryParse(reader.GetString(5), out dt))
                            {
                                device.DateModified = dt;
                            }

                            response.Devices.Add(device);
                        }
                    }
                }

                response.Success = true;
                return response;
            }
            catch (Exception e)
            {
                LoggingMediator.Log(e, LogEventType.Exception);
            }

            return new GetClientDevicesResponse() { Success = false, FailureInformation = "Unable to retrieve client devices." };
        }


        /// <summary>
        /// Filters on the ClientID column and throws before the try for a clientID below 1. No
        /// matching rows is still a success, with nothing added to Devices.
        /// </summary>
        public static GetClientDevicesByClientIDResponse GetClientDeviceRecordsByClientID(this SQLiteConnection connection, int clientID)
        {
            connection.ConnectionIsValid();
            if (clientID < 1)
            {
                throw new Exception("Provided Client ID is invalid!");
            }

            GetClientDevicesByClientIDResponse response = new GetClientDevicesByClientIDResponse();

            try
            {
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    command.CommandText = @"SELECT
    ID,
    DeviceID,
    ClientID,
    DeviceName,
    DateCreated,
    DateModified
FROM ClientDevice
WHERE ClientID=@ClientID";

                    command.Parameters.Add(new SQLiteParameter("@ClientID", DbType.Int32) { Value = clientID });
                    using (var reader = command.ExecuteReader())
                    {
                        ClientDeviceInformation device;

                        while (reader.Read())
                        {
                            device = new ClientDeviceInformation()
                            {
                                ID = reader.GetInt32(0),
                                DeviceID = reader.GetString(1),
                                ClientID = reader.GetInt32(2),
                                DeviceName = reader.GetString(3),
                                Edited = false
                            };

                            DateTime dt;
                            if (!reader.IsDBNull(4) && DateTime.TryParse(reader.GetString(4), out dt))
                            {
                                device.DateCreated = dt;
                            }

                            if (!reader.IsDBNull(5) && DateTime.TryParse(reader.GetString(5), out dt))
                            {
                                device.DateModified = dt;
                            }

                            response.Devices.Add(device);
                        }
                    }
                }

                response.Success = true;
                return response;
            }
            catch (Exception e)
            {
                LoggingMediator.Log(e, LogEventType.Exception);
            }

            return new GetClientDevicesByClientIDResponse() { Success = false, FailureInformation = "Unable to retrieve client devices." };
        }



        /// <summary>
        /// Inserts every device in one transaction, all or nothing. A null list throws, and an
        /// empty list returns a failure response without touching the database. inserted counts
        /// rows executed, so it can be nonzero even after a rollback.
        /// </summary>
        public static SaveClientDevicesResponse InsertClientDeviceRecords(this SQLiteConnection connection, List<ClientDeviceInformation> devices, out int inserted)
        {
            // Assigned first so the out value is defined on every return path, including the early
            // empty-list return.
            inserted = 0;
            connection.ConnectionIsValid();
            if (devices == null)
            {
                throw new Exception("Provided Client Device List was NULL.");
            }

            if (devices.Count < 1)
            {
                return new SaveClientDevicesResponse()
                {
                    Success = false,
                    FailureInformation = "Provided Client Device List was empty."
                };
            }


            SaveClientDevicesResponse response = new SaveClientDevicesResponse();
            // The command is created once and reused for every entry; only the parameter values
            // change between executions.
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        command.CommandText = @"INSERT INTO ClientDevice
    (DeviceID,
    ClientID,
    DeviceName,
    DateCreated,
    DateModified)
VALUES
    (@DeviceID,
    @ClientID,
    @DeviceName,    
    @DateCreated,
    @DateModified)";

                        command.Parameters.Clear();

                        var deviceid = new SQLiteParameter("@DeviceID", DbType.String);
                        var clientid = new SQLiteParameter("@ClientID", DbType.Int32);
                        var deviceName = new SQLiteParameter("@DeviceName", DbType.String);
                        // Both timestamps are computed once before the loop, so every row in the
                        // batch gets the same DateCreated and DateModified text, formatted in the
                        // current culture.
                        var created = new SQLiteParameter("@DateCreated", DbType.String) { Value = DateTime.Now.ToString() };
                        var modified = new SQLiteParameter("@DateModified", DbType.String) { Value = DateTime.Now.ToString() };

                        command.Parameters.AddParamRange(new SQLiteParameter[]
                        {
                            deviceid, clientid, deviceName, created, modified
                        });

                        CultureInfo cultureProvider = new CultureInfo("en-US");
                        foreach (ClientDeviceInformation clientDevice in devices)
                        {
                            bool recordInserted = false;

                            // A null entry is skipped without logging, yet it still counts in
                            // devices.Count, so that entry alone forces the rollback below.
                            if (clientDevice != null)
                            {
                                // DeviceID and DeviceName pass through ToNonEmptyTrimmedString
                                // before storage. ClientID is written as given, with no check here
                                // that the client exists.
                                deviceid.Value = string.Format(cultureProvider, "{0}", clientDevice.DeviceID.ToNonEmptyTrimmedString());
                                clientid.Value = clientDevice.ClientID;
                                deviceName.Value = string.Format(cultureProvider, "{0}", clientDevice.DeviceName.ToNonEmptyTrimmedString());

                                int affected;
                                // affected is added only when ExecuteNonQuery returns true. A
                                // false result adds nothing, and the entry is logged as not
                                // inserted.
                                if (command.ExecuteNonQuery(out affected))
                                {
                                    inserted += affected;
                                    recordInserted = true;
                                }

                                if (!recordInserted)
                                {
                                    // The log shows the values the caller supplied, before
                                    // ToNonEmptyTrimmedString is applied.
                                    LoggingMediator.Log(
                                        string.Format("Unable to insert record. Details:\r\nDevice ID: {0}\r\nClient ID: {1}\r\nDevice Name: {2}",
                                            clientDevice.DeviceID,
                                            clientDevice.ClientID,
                                            clientDevice.DeviceName),
                                        LogEventType.Error);
                                }
                            }

                        }

                        // Commit requires the summed affected counts to equal the list length.
                        // Example: three entries where one is null give at most 2 against 3, so
                        // the whole batch is rolled back and nothing is saved.
                        if (inserted == devices.Count)
                        {
                            transaction.Commit();
                            response.Success = true;
                            return response;
                        }

                        transaction.Rollback();
                        return new SaveClientDevicesResponse() { Success = false, FailureInformation = "Failed to insert all provided client devices. Changes were not made." };
                    }
                    catch (Exception ex)
                    {
                        // Any exception, such as a constraint error on one row, rolls back every
                        // row executed so far. Control then falls through to the generic failure
                        // response after the using blocks.
                        LoggingMediator.Log(ex, LogEventType.Exception);
                        transaction.Rollback();
                    }
                }
            }

            return new SaveClientDevicesResponse() { Success = false, FailureInformation = "Unable to insert new client devices." };
        }


        /// <summary>
        /// Updates rows by primary key in one transaction, under the same all-or-nothing rule as
        /// the insert. DateCreated is never changed, and DateModified gets one shared current-time
        /// value for every row.
        /// </summary>
        public static SaveClientDevicesResponse UpdateClientDeviceRecords(this SQLiteConnection connection, List<ClientDeviceInformation> clientDevices, out int clientDevicesUpdated)
        {
            // Set before validation so the out value is defined even on the empty-list return.
            clientDevicesUpdated = 0;
            connection.ConnectionIsValid();
            if (clientDevices == null)
            {
                throw new Exception("Provided Client Device List was NULL.");
            }

            if (clientDevices.Count < 1)
            {
                return new SaveClientDevicesResponse()
                {
                    Success = false,
                    FailureInformation = "Provided Client Device List was empty."
                };
            }


            SaveClientDevicesResponse response = new SaveClientDevicesResponse();
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        command.CommandText = @"UPDATE ClientDevice SET
    DeviceID=@DeviceID,
    ClientID=@ClientID,
    DeviceName=@DeviceName,
    DateModified=@DateModified
WHERE ID=@ID";

                        command.Parameters.Clear();

                        var id = new SQLiteParameter("@ID", DbType.Int32);
                        var deviceid = new SQLiteParameter("@DeviceID", DbType.String);
                        var clientid = new SQLiteParameter("@ClientID", DbType.Int32);
                        var deviceName = new SQLiteParameter("@DeviceName", DbType.String);
                        var modified = new SQLiteParameter("@DateModified", DbType.String) { Value = DateTime.Now.ToString() };

                        command.Parameters.AddParamRange(new SQLiteParameter[]
                        {
                            id, deviceid, clientid, deviceName, modified
                        });

                        CultureInfo cultureProvider = new CultureInfo("en-US");
                        foreach (ClientDeviceInformation clientDevice in clientDevices)
                        {
                            bool recordUpdated = false;

                            if (clientDevice != null)
                            {
                                // Entries with an ID of 0 or less are never sent to the database.
                                // They are logged instead, which leaves the total short and rolls
                                // back the batch.
                                if (clientDevice.ID > 0)
                                {
                                    id.Value = clientDevice.ID;
                                    deviceid.Value = string.Format(cultureProvider, "{0}", clientDevice.DeviceID.ToNonEmptyTrimmedString());
                                    clientid.Value = clientDevice.ClientID;
                                    deviceName.Value = string.Format(cultureProvider, "{0}", clientDevice.DeviceName.ToNonEmptyTrimmedString());

                                    int updated;
                                    // Only the count returned in updated is added, so an ID that
                                    // changes no row contributes nothing toward the total checked
                                    // below.
                                    if (command.ExecuteNonQuery(out updated))
                                    {
                                        clientDevicesUpdated += updated;
                                        recordUpdated = true;
                                    }
                                }

                                if (!recordUpdated)
                                {
                                    // The logged ID lets a caller tell which entry was skipped or
                                    // unchanged, including entries rejected for a non-positive ID.
                                    LoggingMediator.Log(
                                        string.Format("Unable to update record. Details:\r\nID: {0}\r\nDevice ID: {1}\r\nClient ID: {2}\r\nDevice Name: {3}",
                                            clientDevice.ID,
                                            clientDevice.DeviceID,
                                            clientDevice.ClientID,
                                            clientDevice.DeviceName),
                                        LogEventType.Error);
                                }
                            }

                        }

                        // Example: entries with IDs 4, 0 and 9, where rows 4 and 9 exist, give a
                        // total of 2 against 3, so nothing is committed and the failure message
                        // says changes were not made.
                        if (clientDevicesUpdated == clientDevices.Count)
                        {
                            transaction.Commit();
                            response.Success = true;
                            return response;
                        }

                        transaction.Rollback();
                        return new SaveClientDevicesResponse() { Success = false, FailureInformation = "Failed to update all provided client devices. Changes were not made." };
                    }
                    catch (Exception ex)
                    {
                        LoggingMediator.Log(ex, LogEventType.Exception);
                        // After the rollback, clientDevicesUpdated may still hold the rows changed
                        // before the exception, even though none of them were kept.
                        transaction.Rollback();
                    }
                }
            }

            return new SaveClientDevicesResponse() { Success = false, FailureInformation = "Unable to update client devices." };
        }


        /// <summary>
        /// Deletes one row by primary key, outside any transaction. An id below 1 throws before the
        /// try.
        /// </summary>
        public static DeleteClientDeviceResponse DeleteClientDeviceRecord(this SQLiteConnection connection, int id, out int clientDevicesDeleted)
        {
            clientDevicesDeleted = 0;
            connection.ConnectionIsValid();
            if (id < 1)
            {
                throw new Exception("Provided Client Device ID was invalid.");
            }

            DeleteClientDeviceResponse response = new DeleteClientDeviceResponse();

            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                try
                {
                    command.CommandText = @"DELETE FROM ClientDevice
WHERE ID=@ID";

                    command.Parameters.Clear();

                    var delete = new SQLiteParameter("@ID", DbType.Int32) { Value = id };

                    command.Parameters.AddParamRange(new SQLiteParameter[] { delete });

                    int deleted;
                    // Success follows only the boolean result of ExecuteNonQuery.
                    // clientDevicesDeleted carries the count it reports through the out parameter,
                    // for the caller to inspect.
                    if (command.ExecuteNonQuery(out deleted))
                    {
                        clientDevicesDeleted += deleted;
                        response.Success = true;
                        return response;
                    }
                }
                catch (Exception ex)
                {
                    LoggingMediator.Log(ex, LogEventType.Exception);
                }
            }

            // Reached when the statement throws or when ExecuteNonQuery returns false; in both
            // cases clientDevicesDeleted stays 0.
            return new DeleteClientDeviceResponse()
            {
                Success = false,
                FailureInformation = "Unable to delete client device."
            };
        }

    }
}
