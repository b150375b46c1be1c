using CODE.Framework.Core.Utilities;
using CalriRen.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;


namespace CalriRen.Services.Implementation
{
    /// <summary>
    /// Data access for ClientProtocol rows as extension methods on an open SQLiteConnection. Most
    /// methods report failure through the response's Success and FailureInformation instead of
    /// throwing, and any exception inside their try block is logged and turned into a generic
    /// failure response.
    /// </summary>
    public static class ClientProtocolExtensions
    {
        #region GET Methods

        // Method to retrieve a Client Protocol record from the Database using the primary key
        public static GetClientProtocolResponse GetClientProtocolRecord(this SQLiteConnection connection, int protocolId)
        {
            // Ensure connection is not null
            DatabaseUtilities.ConnectionIsValid(connection);

            // If the specified ID is invalid, return a proper response
            if (protocolId < 1)
            {
                return new GetClientProtocolResponse
                {
                    Success = false,
                    FailureInformation = "Provided Protocol ID not valid."
                };
            }

            // Try to retrieve the record from the Database
            try
            {
                // Define the response object and create a connection to the Database
                var response = new GetClientProtocolResponse();
                using (var command = new SQLiteCommand(connection))
                {
                    // The reader below reads columns by position 0 to 9, so the column order in
                    // this SELECT must stay in step with those GetXxx calls.
                    command.CommandText = "SELECT\r\n    ID,\r\n    ClientID,\r\n    ProtocolID,\r\n    Instr2,\r\n    Note,\r\n    Name,\r\n    FullName,\r\n    Sequence,\r\n    DateCreated,\r\n    DateModified    \r\nFROM ClientProtocol\r\nWHERE ID=@ID";
                    command.Parameters.Add(new SQLiteParameter("@ID", DbType.Int32) { Value = protocolId });
                    using (var reader = command.ExecuteReader())
                    {
                        // Check that there is a record to read, and read it
                        reader.Read();
                        // GetString throws on a NULL column, so a row with a NULL text or date
                        // column also ends in the failure response. Sequence is read as a decimal
                        // and cast to int, which drops any fraction, so 3.0 becomes 3.
                        response.Protocol = new ClientProtocolInformation
                        {
                            // Get the data from the database record
                            ID = reader.GetInt32(0),
                            ClientID = reader.GetInt32(1),
                            ProtocolID = reader.GetInt32(2),
                            Instr2 = reader.GetString(3),
                            Note = reader.GetString(4),
                            ProtocolName = reader.GetString(5),
                            ProtocolFullName = reader.GetString(6),
                            Sequence = (int)reader.GetDecimal(7),
                            DateCreated = Utilities.CalriRenDateParse(reader.GetString(8)),
                            DateModified = Utilities.CalriRenDateParse(reader.GetString(9))
                        };
                    }
                }

                // Return successfully
                response.Success = true;
                return response;
            }
            catch (Exception exception) { LoggingMediator.Log(exception, LogEventType.Error); }

            // Default failure response
            return new GetClientProtocolResponse
            {
                Success = false,
                FailureInformation = "Unable to retrieve Client Protocol."
            };
        }

        // Method to retrieve the last inserted Client Protocol record from the Database
        public static GetClientProtocolResponse GetClientProtocolRecordLastInserted(this SQLiteConnection connection)
        {
            // Ensure connection is not null
            DatabaseUtilities.ConnectionIsValid(connection);

            // Assume something will go wrong
            var response = new GetClientProtocolResponse();

            // Try to retrieve the record from the Database
            try
            {
                // Define the response object and create a connection to the Database
                using (var command = new SQLiteCommand(connection))
                {
                    // last_insert_rowid is tracked per connection, so this must run on the same
                    // connection that did the INSERT, with no other insert in between. If nothing
                    // was inserted on this connection, it returns 0, and the lookup below then
                    // fails with "Provided Protocol ID not valid."
                    command.CommandText = "SELECT last_insert_rowid()";
                    // SQLite returns integer scalars as Int64, which is why this unboxes to long
                    // before narrowing to int.
                    long lastId = (long)command.ExecuteScalar();

                    // Get the cast of the found ID
                    int protocolId = (int)lastId;
                    // The whole response comes from the ID lookup, including its Success flag and
                    // FailureInformation, so a failed lookup is passed through as is.
                    response = GetClientProtocolRecord(connection, protocolId);
                }

                // Return
                return response;
            }
            catch (Exception exception) { LoggingMediator.Log(exception, LogEventType.Error); }

            // Default failure response
            return new GetClientProtocolResponse
            {
                Success = false,
                FailureInformation = "Unable to retrieve Client."
            };
        }

        // Overload for retrieving Client Protocol record by client ID and Sequence number
        public static GetClientProtocolResponse GetClientProtocolRecordByDetails(this SQLiteConnection connection, int clientId, int sequenceNo)
        {
            // Ensure connection is not null
            DatabaseUtilities.ConnectionIsValid(connection);

            // Client IDs and sequence numbers below 1 are rejected before touching the database,
            // so 0 and negative values never reach the query.
            if (clientId < 1)
            {
                return new GetClientProtocolResponse
                {
                    Success = false,
                    FailureInformation = "Provided Client ID was invalid."
                };
            }

            if (sequenceNo < 1)
            {
                return new GetClientProtocolResponse
                {
                    Success = false,
                    FailureInformation = "Provided Sequence number was invalid."
                };
            }

            // Try to retrieve the record from the Database
            try
            {
                // Define the response object and create a connection to the Database
                var response = new GetClientProtocolResponse();
                using (var command = new SQLiteCommand(connection))
                {
                    // If more than one row shares this ClientID and Sequence, only the first row
                    // the reader returns is used and the rest are ignored.
                    command.CommandText = "SELECT\r\n    ID,\r\n    ClientID,\r\n    ProtocolID,\r\n    Instr2,\r\n    Note,\r\n    Name,\r\n    FullName,\r\n    Sequence,\r\n    DateCreated,\r\n    DateModified    \r\nFROM ClientProtocol\r\nWHERE ClientID=@ClientID\r\nAND Sequence=@Sequence";
                    command.Parameters.Add(new SQLiteParameter("@ClientID", DbType.Int32) { Value = clientId });
                    command.Parameters.Add(new SQLiteParameter("@Sequence", DbType.Int32) { Value = sequenceNo });
                    // As in the ID lookup, finding no match makes the first GetInt32 throw, and
                    // the caller gets the generic failure response.
                    using (var reader = command.ExecuteReader())
                    {
                        // Check that there is a record to read, and read it
                        reader.Read();
                        response.Protocol = new ClientProtocolInformation
                        {
                            // Get the data from the database record
                            ID = reader.GetInt32(0),
                            ClientID = reader.GetInt32(1),
                            ProtocolID = reader.GetInt32(2),
                            Instr2 = reader.GetString(3),
                            Note = reader.GetString(4),
                            ProtocolName = reader.GetString(5),
                            ProtocolFullName = reader.GetString(6),
                            Sequence = (int)reader.GetDecimal(7)
                        };

                        // Get the dates
                        string created = reader.GetString(8);
                        // The date columns are stored as text and parsed with CalriRenDateParse,
                        // so whatever format the insert and update paths write must be one this
                        // parser accepts.
                        string modified = reader.GetString(9);
                        response.Protocol.DateCreated = Utilities.CalriRenDateParse(created);
                        response.Protocol.DateModified = Utilities.CalriRenDateParse(modified);
                    }
                }

                // Return successfully
                response.Success = true;
                return response;
            }
            catch (Exception exception) { LoggingMediator.Log(exception, LogEventType.Error); }

            // Default failure response
            return new GetClientProtocolResponse
            {
                Success = false,
                FailureInformation = "Unable to retrieve Client Protocol."
            };
        }

        // Overload to get all Client Protocol records for a Client using the Client ID
        public static GetClientProtocolsByIDResponse GetClientProtocolsRecordsByID(this SQLiteConnection connection, int clientId)
        {
            // Ensure connection is not null
            DatabaseUtilities.ConnectionIsValid(connection);

            // Check that clientId is valid:
            if (clientId < 1)
            {
                // A client with no protocols is not an error. The query simply returns no rows and
                // the response succeeds with an empty Protocols list.
                return new GetClientProtocolsByIDResponse
                {
                    Success = false,
                    FailureInformation = "Provided Client ID was invalid."
                };
            }

            // Try Catch block to query the Database
            try
            {
                // Create a response object to return
                var response = new GetClientProtocolsByIDResponse();

                // Using statement to manage SQLite Objects
                using (var command = new SQLiteCommand(connection))
                {
                    // Setup the SQL Command
                    command.CommandText = "SELECT\r\n    ID,\r\n    ClientID,\r\n    ProtocolID,\r\n    Instr2,\r\n    Note,\r\n    Name,\r\n    FullName,\r\n    Sequence,\r\n    DateCreated,\r\n    DateModified    \r\nFROM ClientProtocol\r\nWHERE ClientID=@ClientID";
                    // Every row for the client is read, in whatever order SQLite hands them
                    // back, and sorted by sequence below.
                    command.Parameters.Add(new SQLiteParameter("@ClientID", DbType.Int32) { Value = clientId });

                    // Using statement to retrieve from the SQLite command
                    using (var reader = command.ExecuteReader())
                    {
                        // Run a loop through all records in the response
                        while (reader.Read())
                        {
                            // Create a local instance of the Client to store instance of the object all within the loop iteration
                            var local = new ClientProtocolInformation
                            {
                                // Populate the Client Protocol instance using the record from the database
                                ID = reader.GetInt32(0),
                                ClientID = reader.GetInt32(1),
                                ProtocolID = reader.GetInt32(2),
                                Instr2 = reader.GetString(3),
                                Note = reader.GetString(4),
                                ProtocolName = reader.GetString(5),
                                ProtocolFullName = reader.GetString(6),
                                Sequence = (int)reader.GetDecimal(7)
                            };

                            // Specify date types
                            string created = reader.GetString(8);
                            // A NULL or unparseable date in any single row throws and fails the
                            // whole call, so the caller gets none of the client's protocols.
                            string modified = reader.GetString(9);
                            local.DateCreated = Utilities.CalriRenDateParse(created);
                            local.DateModified = Utilities.CalriRenDateParse(modified);

                            // Add the new instance to the response
                            response.Protocols.Add(local);
                        }
                    }
                }

                response.Protocols = response.Protocols.OrderBy(x => x.Sequence).ToList();

                // If execution reaches this point, success was achieved
                response.Success = true;
                return response;
            }
            catch (Exception exception) { LoggingMediator.Log(exception, LogEventType.Error); }

            return new GetClientProtocolsByIDResponse
            {
                Success = false,
                FailureInformation = "Unable to retrieve Client Protocols."
            };
        }

        // Method to retrieve all client protocol records from the Database
        public static GetClientProtocolsResponse GetClientProtocolsRecords(this SQLiteConnection connection)
        {
            // Ensure connection is not null
            DatabaseUtilities.ConnectionIsValid(connection);

            // Create the response object
            var response = new GetClientProtocolsResponse();

            // Try Catch block to query the Database
            try
            {
                // Using statement to manage SQLite Objects
                using (var command = new SQLiteCommand(connection))
                {
                    // Setup the SQL Command
                    command.CommandText = "SELECT\r\n    ID,\r\n    ClientID,\r\n    ProtocolID,\r\n    Instr2,\r\n    Note,\r\n    Name,\r\n    FullName,\r\n    Sequence,\r\n    DateCreated,\r\n    DateModified    \r\nFROM ClientProtocol";

                    // Using statement to retrieve from the SQLite command
                    using (var reader = command.ExecuteReader())
                    {
                        // Run a loop through all records in the response
                        while (reader.Read())
                        {
                            // Create a local instance of the Client to store instance of the object all within the loop iteration
                            var local = new ClientProtocolInformation
                            {
                                // Populate the Client instance using the record from the database
                                ID = reader.GetInt32(0),
                                ClientID = reader.GetInt32(1),
                                ProtocolID = reader.GetInt32(2),
                                Instr2 = reader.GetString(3),
                                Note = reader.GetString(4),
                                ProtocolName = reader.GetString(5),
                                ProtocolFullName = reader.GetString(6),
                                Sequence = (int)reader.GetDecimal(7)
                            };

                            // Specify the dates
                            string created = reader.GetString(8);
                            // One bad row here fails the entire listing, not just that record.
                            string modified = reader.GetString(9);
                            local.DateCreated = Utilities.CalriRenDateParse(created);
                            local.DateModified = Utilities.CalriRenDateParse(modified);

                            // Add the new instance to the response
                            response.Protocols.Add(local);
                        }
                    }
                }

                response.Protocols = response.Protocols.OrderBy(x => x.Sequence).ToList();

                // If execution reaches this point, success was achieved
                response.Success = true;
                return response;
            }
            catch (Exception exception) { LoggingMediator.Log(exception, LogEventType.Error); }

            return new GetClientProtocolsResponse
            {
                Success = false,
                FailureInformation = "Unable to retrieve Client Protocols."
            };
        }

        #endregion

        #region INSERT Methods

        // Method to create new client protocol records in the Database
        public static SaveClientProtocolResponse InsertClientProtocolRecords(this SQLiteConnection connection, List<ClientProtocolInformation> clientProtocols, out int inserted)
        {
            // Initialize out value
            inserted = 0;

            // Ensure connection is not null
            DatabaseUtilities.ConnectionIsValid(connection);

            // Check that the provided list is not invalid:
            if (clientProtocols == null)
                return new SaveClientProtocolResponse
                {
                    Success = false,
                    FailureInformation = "Provided Client Protocols List was NULL."
                };

            // An empty list is refused up front, so it is never reported as a successful save of
            // zero rows.
            if (!(clientProtocols.Count > 0))
                return new SaveClientProtocolResponse
                {
                    Success = false,
                    FailureInformation = "Provided Client Protocols List was empty."
                };

            // Define response object
            var response = new SaveClientProtocolResponse();

            // Try Catch block to write to the Database
            // Use statement for command object
            using (var command = new SQLiteCommand(connection))

            // Use statement for transaction. This ensures that if any records fail to insert, no records are saved
            // and all save progress is reverted
            using (var transaction = connection.BeginTransaction())
            {
                // The try block sits inside the transaction's using block, so Rollback in the
                // catch runs before the transaction is disposed. Disposing a transaction that was
                // never committed also discards its changes.
                try
                {
                    // Setup the SQL Command
                    command.CommandText = "INSERT INTO ClientProtocol\r\n    (ClientID,\r\n    ProtocolID,\r\n    Name,\r\n    FullName,\r\n    Sequence,\r\n    Instr2,\r\n    Note,\r\n    DateCreated,\r\n    DateModified)\r\nVALUES\r\n    (@ClientID,\r\n    @ProtocolID,\r\n    @Name,\r\n    @FullName,\r\n    @Sequence,\r\n    @Instr2,\r\n    @Note,\r\n    @DateCreated,\r\n    @DateModified)";

                    // Clear any existing SQL command parameters
                    command.Parameters.Clear();

                    // Create SQLite Parameter instances
                    var cliIdParam = new SQLiteParameter("@ClientID", DbType.Int32);
                    var protIdParam = new SQLiteParameter("@ProtocolID", DbType.Int32);
                    var nameParam = new SQLiteParameter("@Name", DbType.String);
                    var fullNameParam = new SQLiteParameter("@FullName", DbType.String);
                    var sequenceParam = new SQLiteParameter("@Sequence", DbType.Int32);
                    var instr2Param = new SQLiteParameter("@Instr2", DbType.String);
                    var noteParam = new SQLiteParameter("@Note", DbType.String);
                    var createParam = new SQLiteParameter("@DateCreated", DbType.String);
                    // This start value is overwritten for each record further down, so
                    // DateModified on inserted rows comes from each record's own DateModified.
                    var modifiedParam = new SQLiteParameter("@DateModified", DbType.String) { Value = DateTime.Now.ToString() };

                    // Add to the command's parameter list
                    command.Parameters.AddParamRange(cliIdParam, nameParam, fullNameParam, protIdParam, sequenceParam, instr2Param, noteParam, createParam, modifiedParam);

                    // Culture used to format the string values
                    CultureInfo culture = new CultureInfo("en-US");

                    // Enter a loop to insert the new records 1 by 1
                    foreach (var clientProtocol in clientProtocols)
                    {
                        // Check if Client and Client Protocol are not null
                        if (clientProtocol == null) { continue; }

                        // Set the parameter values based on the specified new record
                        cliIdParam.Value = clientProtocol.ClientID;
                        protIdParam.Value = clientProtocol.ProtocolID;
                        string name = string.Format(culture, "{0}", clientProtocol.ProtocolName.RemoveInvalidProtocolNameCharacters().ToNonEmptyTrimmedString());
                        // A cleaned name longer than 15 characters is cut to its first 16
                        // characters. A 20-character name is stored as 16 characters, while a
                        // 15-character name is left as it is.
                        if (name.Length > DatabaseUtilities.MaxProtocolNameCharacters)
                        {
                            name = name.Substring(0, 16);
                        }
                        nameParam.Value = name;
                        fullNameParam.Value = clientProtocol.ProtocolFullName;
                        sequenceParam.Value = clientProtocol.Sequence;
                        string instr2 = string.Format(culture, "{0}", clientProtocol.Instr2.RemoveInvalidProtocolNameCharacters().ToNonEmptyTrimmedString());
                        // Instr2 goes through the same cleaning and the same cut to 16 characters
                        // as the name.
                        if (instr2.Length > DatabaseUtilities.MaxProtocolLine2Characters)
                        {
                            instr2 = instr2.Substring(0, 16);
                        }
                        instr2Param.Value = instr2;
                        noteParam.Value = string.Format(culture, "{0}", clientProtocol.Note.ToNonEmptyTrimmedString());
                        // The creation date comes from the caller's object, not the clock, so
                        // imported records keep their original dates.
                        createParam.Value = string.Format(culture, "{0}", clientProtocol.DateCreated.ToValidDateTimeString());
                        modifiedParam.Value = string.Format(culture, "{0}", clientProtocol.DateModified.ToValidDateTimeString());

                        // Execute the command, and if successful, commit the changes to the Database
                        if (command.ExecuteNonQuery(out int records))
                        {
                            // The row counts reported by each execution are added up, so the total
                            // only matches the list size if every execution affected exactly one
                            // row.
                            inserted += records;
                        }
                        else
                        {
                            LoggingMediator.Log($"Unable to insert record. Details:\r\nClient Code: {clientProtocol.ClientID}\r\nName: {clientProtocol.ProtocolName}", LogEventType.Debug);
                        }

                    }

                    // Check that all provided records were inserted successfully.
                    if (inserted == clientProtocols.Count)
                    {
                        // Commit the transaction and update the response object
                        transaction.Commit();
                        response.Success = true;
                        return response;
                    }
                    else
                    {
                        // Revert the transaction and update the response object
                        transaction.Rollback();
                        return new SaveClientProtocolResponse
                        {
                            Success = false,
                            FailureInformation = "Unable to insert all provided Client Protocols. No changes were made."
                        };
                    }
                }
                catch (Exception exception)
                {
                    // After an exception, nothing from this batch remains in the database, but
                    // inserted still holds the count reached before the failure.
                    LoggingMediator.Log(exception, LogEventType.Error);
                    transaction.Rollback();
                }
            }

            return new SaveClientProtocolResponse
            {
                Success = false,
                FailureInformation = "Unable to Save Client Protocols."
            };
        }

        #endregion

        #region UPDATE Methods

        // Method to save records that have already been created in the Database
        public static SaveClientProtocolResponse UpdateClientProtocolRecords(this SQLiteConnection connection, List<ClientProtocolInformation> clientProtocols, out int updated)
        {
            // Initialize out value
            updated = 0;

            // Ensure connection is not null
            DatabaseUtilities.ConnectionIsValid(connection);

            // Check that the provided list is not invalid:
            if (clientProtocols == null)
                return new SaveClientProtocolResponse
                {
                    Success = false,
                    FailureInformation = "Provided Client Protocols List was NULL."
                };

            if (!(clientProtocols.Count > 0))
                return new SaveClientProtocolResponse
                {
                    Success = false,
                    FailureInformation = "Provided Client Protocols List was empty."
                };

            // Define response object
            var response = new SaveClientProtocolResponse();

            // Try Catch block to write to the Database
            // Use statement for command object
            using (var command = new SQLiteCommand(connection))

            // Use statement for transaction. This ensures that if any records fail to update, no records are saved
            // and all save progress is reverted
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    // Setup the SQL Command
                    command.CommandText = "UPDATE ClientProtocol SET\r\n    ClientID=@ClientID,\r\n    ProtocolID=@ProtocolID,\r\n    Name=@Name,\r\n    FullName=@FullName,\r\n    Sequence=@Sequence,\r\n    Instr2=@Instr2,\r\n    Note=@Note,\r\n    DateModified=@DateModified\r\nWHERE ID=@ID";

                    // Clear any existing SQL command parameters
                    command.Parameters.Clear();

                    // Create SQLite Parameter instances
                    var idParam = new SQLiteParameter("@ID", DbType.Int32);
                    // DateCreated has no parameter here, so an update never changes a row's
                    // creation date.
                    var cliIdParam = new SQLiteParameter("@ClientID", DbType.Int32);
                    var protIdParam = new SQLiteParameter("@ProtocolID", DbType.Int32);
                    var nameParam = new SQLiteParameter("@Name", DbType.String);
                    var fullNameParam = new SQLiteParameter("@FullName", DbType.String);
                    var sequenceParam = new SQLiteParameter("@Sequence", DbType.Int32);
                    var instr2Param = new SQLiteParameter("@Instr2", DbType.String);
                    var noteParam = new SQLiteParameter("@Note", DbType.String);
                    // This value is never reassigned in the loop, so every row updated in one call
                    // gets the same DateModified. It is the time at the start of the call,
                    // formatted with the machine's current culture rather than en-US.
                    var modifiedParam = new SQLiteParameter("@DateModified", DbType.String) { Value = DateTime.Now.ToString() };

                    // Add to the command's parameter list
                    command.Parameters.AddParamRange(idParam, cliIdParam, protIdParam, nameParam, fullNameParam, sequenceParam, instr2Param, noteParam, modifiedParam);

                    // Culture used to format the string values
                    CultureInfo culture = new CultureInfo("en-US");

                    // Enter a loop to update the records 1 by 1
                    foreach (var clientProtocol in clientProtocols)
                    {
                        // Check if Client and Client Protocol are not null
                        if (clientProtocol == null) { continue; }

                        // Set the parameter values based on the specified new record
                        if (clientProtocol.ID > 0)
                        {
                            // Records with an ID of 0 or below are skipped without adding to the
                            // updated count, so any such record in the list makes the batch roll
                            // back.
                            idParam.Value = clientProtocol.ID;
                            cliIdParam.Value = clientProtocol.ClientID;
                            protIdParam.Value = clientProtocol.ProtocolID;
                            string name = string.Format(culture, "{0}", clientProtocol.ProtocolName.RemoveInvalidProtocolNameCharacters().ToNonEmptyTrimmedString());
                            if (name.Length > DatabaseUtilities.MaxProtocolNameCharacters)
                            {
                                name = name.Substring(0, 16);
                            }
                            nameParam.Value = name;
                            fullNameParam.Value = clientProtocol.ProtocolFullName;
                            sequenceParam.Value = clientProtocol.Sequence;
                            string instr2 = string.Format(culture, "{0}", clientProtocol.Instr2.RemoveInvalidProtocolNameCharacters().ToNonEmptyTrimmedString());
                            if (instr2.Length > DatabaseUtilities.MaxProtocolLine2Characters)
                            {
                                instr2 = instr2.Substring(0, 16);
                            }
                            instr2Param.Value = instr2;
                            noteParam.Value = string.Format(culture, "{0}", clientProtocol.Note.ToNonEmptyTrimmedString());

                            // Execute the command, and if successful, commit the changes to the Database
                            if (command.ExecuteNonQuery(out int records))
                            {
                                // An ID that matches no row adds 0 here, which also leaves the
                                // total short and rolls back the whole batch.
                                updated += records;
                            }
                            else
                            {
                                LoggingMediator.Log($"Unable to update record. Details:\r\nID: {clientProtocol.ID}\r\nClient ID: {clientProtocol.ClientID}\r\nProtocol Name: {clientProtocol.ProtocolName}", LogEventType.Debug);
                            }
                        }
                    }

                    // Check that all provided records were updated successfully.
                    if (updated == clientProtocols.Count)
                    {
                        // Commit the transaction and update the response object
                        transaction.Commit();
                        // The commit happens only if every record in the list updated exactly one
                        // row. Otherwise every change made in this call is undone.
                        response.Success = true;
                        return response;
                    }
                    else
                    {
                        // Revert the transaction and update the response object
                        transaction.Rollback();
                        return new SaveClientProtocolResponse
                        {
                            Success = false,
                            FailureInformation = "Unable to update all provided Client Protocols. No changes were made."
                        };
                    }
                }
                catch (Exception exception)
                {
                    LoggingMediator.Log(exception, LogEventType.Error);
                    // As with inserts, updated can be above zero here even though the rollback
                    // discarded those changes.
                    transaction.Rollback();
                }
            }

            return new SaveClientProtocolResponse
            {
                Success = false,
                FailureInformation = "Unable to update Client Protocols."
            };
        }

        #endregion

        #region DELETE Methods

        // Method to delete records that were removed from a single Client edit session
        public static DeleteClientProtocolResponse DeleteClientProtocolRecord(this SQLiteConnection connection, int protocolId, out int protocolsDeleted)
        {
            // Initialize out value
            protocolsDeleted = 0;

            // Ensure connection is not null
            DatabaseUtilities.ConnectionIsValid(connection);

            // Ensure protocol ID is valid
            if (protocolId < 1)
            {
                return new DeleteClientProtocolResponse
                {
                    Success = false,
                    FailureInformation = "Provided Client Protocol ID was invalid."
                };
            }

            // Try Catch block to write to the Database
            // Use statement for command object
            var response = new DeleteClientProtocolResponse();
            // A delete is a single statement, so no explicit transaction is needed to make it
            // all-or-nothing.
            using (var command = new SQLiteCommand(connection))
            {
                try
                {
                    // Setup the SQL Command
                    command.CommandText = "DELETE FROM ClientProtocol\r\nWHERE ID=@ID";

                    // Clear any existing parameters
                    command.Parameters.Clear();

                    // Add to the command's parameter list
                    command.Parameters.AddParamRange(new SQLiteParameter("@ID", DbType.Int32) { Value = protocolId });

                    // Execute the non-query to make the changes in the database
                    if (command.ExecuteNonQuery(out int rows))
                    {
                        // protocolsDeleted is 1 when the row existed and 0 otherwise. Whether a
                        // delete that matched no row counts as success depends on the
                        // ExecuteNonQuery overload.
                        protocolsDeleted += rows;

                        // If successful, return the response
                        response.Success = true;
                        return response;
                    }
                }
                catch (Exception exception)
                {
                    LoggingMediator.Log(exception, LogEventType.Error);
                }
            }

            return new DeleteClientProtocolResponse
            {
                Success = false,
                FailureInformation = "Unable to delete Client Protocol."
            };
        }

        #endregion

        #region Import Methods

        // Method to clear records that were imported from a Client edit session
        public static bool ClearClientProtocolRecords(this SQLiteConnection connection, int clientID, out int cleared)
        {
            // Initialize out value
            cleared = 0;
            bool success = false;

            // Ensure connection is not null
            DatabaseUtilities.ConnectionIsValid(connection);

            // Ensure Client ID is valid
            if (clientID < 1)
            {
                // An invalid client ID returns false without logging, so callers cannot tell it
                // apart from a database failure.
                return success;
            }

            // Try Catch block to write to the Database
            // Use statement for command object
            using (var command = new SQLiteCommand(connection))
            {
                try
                {
                    // Setup the SQL Command
                    command.CommandText = "DELETE FROM ClientProtocol WHERE ClientID=@ID";

                    // Clear any existing SQL command parameters
                    command.Parameters.Clear();

                    // Add to the command's parameter list
                    command.Parameters.AddParamRange(new SQLiteParameter("@ID", DbType.Int32) { Value = clientID });

                    // Execute the non-query to make the changes in the database
                    if (command.ExecuteNonQuery(out cleared))
                    {
                        // cleared is filled by the call itself, so it keeps whatever count was
                        // reported even if the call returns false.
                        success = true;
                    }

                    return success;
                }
                catch (Exception exception)
                {
                    LoggingMediator.Log(exception, LogEventType.Error);
                }
            }

            return success;
        }

        #endregion
    }
}
