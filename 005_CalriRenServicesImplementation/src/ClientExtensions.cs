/*
 * Reads and writes rows of the SQLite Client table through extension methods on an open
 * SQLiteConnection. Each method checks its input, builds its own parameterized command, and turns
 * most exceptions into a logged failure response instead of letting them escape. Bulk insert and
 * update run inside one transaction and call ClientPatientNumberExists for every client before
 * writing, so a single rejected client rolls back the whole batch. Dates are stored as text
 * produced by DateTime.ToString() and are parsed back with DateTime.TryParse when read.
 * GetClientRecordLastInserted depends on being called on the same connection right after an
 * insert.
 */
using CODE.Framework.Core.Utilities;
using CalriRen.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Text;

namespace CalriRen.Services.Implementation
{
    /// <summary>
    /// Every method creates and disposes its own SQLiteCommand but never opens, closes or disposes
    /// the connection, so the caller owns the connection's lifetime.
    /// </summary>
    public static class ClientExtensions
    {
        /// <summary>
        /// Returns the full record for one client ID, reading columns by position from the fixed
        /// SELECT list.
        /// </summary>
        public static GetClientResponse GetClientRecord(this SQLiteConnection connection, int clientID)
        {
            DatabaseUtilities.ConnectionIsValid(connection);
            // This check runs outside the try block, so an ID of 0 or less throws to the caller
            // instead of returning a failure response.
            if (clientID < 1)
                throw new Exception("Provided Client ID not valid.");
            var response = new GetClientResponse();
            try
            {
                using (var cmd = new SQLiteCommand(connection))
                {
                    // The reader below uses ordinals 0 to 19 in exactly this column order, so
                    // adding, removing or reordering a column here means renumbering every Get
                    // call.
                    cmd.CommandText = @"SELECT
    ID,
    PatientNumber,
    FirstName,
    LastName,
    Address,
    City,
    State,
    ZipCode,
    Country,
    HomePhone,
    WorkPhone,
    CellPhone,
    DoctorName,
    Hours,
    Minutes,
    DateCreated,
    DateModified,
    ScriptDate,
    ScriptExpires,
    Email
FROM Client
WHERE ID=@ID";
                    cmd.Parameters.Add(new SQLiteParameter("@ID", DbType.Int32) { Value = clientID });

                    using (var reader = cmd.ExecuteReader())
                    {
                        // When no row has this ID, Client is never assigned, yet Success is still
                        // set to true below, so callers must check Client as well as Success.
                        if (reader.Read())
                        {
                            // Text columns are read without IsDBNull checks, so a NULL in any of
                            // them raises an exception that the catch turns into the generic
                            // failure response; Email is the only text value that is not trimmed.
                            response.Client = new ClientInformation()
                            {
                                ID = reader.GetInt32(0),
                                PatientNumber = reader.GetString(1).Trim(),
                                FirstName = reader.GetString(2).Trim(),
                                LastName = reader.GetString(3).Trim(),
                                Address = reader.GetString(4).Trim(),
                                City = reader.GetString(5).Trim(),
                                State = reader.GetString(6).Trim(),
                                ZipCode = reader.GetString(7).Trim(),
                                Country = reader.GetString(8).Trim(),
                                HomePhone = reader.GetString(9).Trim(),
                                WorkPhone = reader.GetString(10).Trim(),
                                CellPhone = reader.GetString(11).Trim(),
                                DoctorName = reader.GetString(12).Trim(),
                                Hours = reader.GetInt32(13),
                                Minutes = reader.GetInt32(14),
                                Email = reader.GetString(19)
                            };
                            // Each date is stored as text and is only assigned when it is non-NULL
                            // and parses under the current culture, so an unparsable value leaves
                            // the property at its default.
                            if (!reader.IsDBNull(15)
                                && DateTime.TryParse(reader.GetString(15), out DateTime created))
                            {
                                response.Client.DateCreated = created;
                            }
                            if (!reader.IsDBNull(16)
                                && DateTime.TryParse(reader.GetString(16), out DateTime modified))
                            {
                                response.Client.DateModified = modified;
                            }
                            if (!reader.IsDBNull(17)
                                && DateTime.TryParse(reader.GetString(17), out DateTime scriptDate))
                            {
                                response.Client.ScriptDate = scriptDate;
                            }
                            if (!reader.IsDBNull(18)
                                && DateTime.TryParse(reader.GetString(18), out DateTime scriptExpires))
                            {
                                response.Client.ScriptExpires = scriptExpires;
                            }
                        }
                    }
                }
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                // Only exceptions raised inside the try reach this point; after logging, a fresh
                // response is returned, and any partly filled response is discarded.
                LoggingMediator.Log(ex, LogEventType.Error);
            }

            return new GetClientResponse()
            {
                Success = false,
                FailureInformation = "Unable to retrieve Client."
            };
        }

        /// <summary>
        /// Reads the row that the most recent INSERT on this connection created, by turning
        /// SQLite's last_insert_rowid into an ID and passing it to GetClientRecord.
        /// </summary>
        public static GetClientResponse GetClientRecordLastInserted(this SQLiteConnection connection)
        {
            DatabaseUtilities.ConnectionIsValid(connection);
            var response = new GetClientResponse();
            try
            {
                using (var cmd = new SQLiteCommand(connection))
                {
                    // last_insert_rowid is tracked per connection, so this must run on the same
                    // connection that performed the insert; if nothing has been inserted it
                    // returns 0.
                    cmd.CommandText = @"SELECT last_insert_rowid()";
                    var lastInsertedRow = (long)cmd.ExecuteScalar();
                    var convertedRow = (int)lastInsertedRow;

                    // With a row ID of 0, GetClientRecord throws from its ID check, and that
                    // exception is caught by this method's own catch, which returns the failure
                    // response.
                    response = GetClientRecord(connection, convertedRow);
                }
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
            }

            return new GetClientResponse()
            {
                Success = false,
                FailureInformation = "Unable to retrieve Client."
            };
        }

        /// <summary>
        /// Gets a specified Client, based upon provided details.
        /// </summary>
        /// <param name="connection">The database connection.</param>
        /// <param name="request">The request contract, containing needed query data.</param>
        /// <returns><see cref="GetClientByDetailsResponse"/></returns>
        public static GetClientByDetailsResponse GetClientByDetails(this SQLiteConnection connection, GetClientByDetailsRequest request)
        {
            // The three required fields are checked outside the try, so a blank field throws to
            // the caller; a null request also fails here before any query runs.
            DatabaseUtilities.ConnectionIsValid(connection);
            if (request.PatientNumber.IsNullOrWhiteSpace()
                || request.LastName.IsNullOrWhiteSpace()
                || request.DateCreated.IsNullOrWhiteSpace())
                throw new Exception("Provided Client details were not valid.");
            var response = new GetClientByDetailsResponse();
            try
            {
                using (var cmd = new SQLiteCommand(connection))
                {
                    // All three conditions use LIKE, and the parameters wrap each value in %, so
                    // every field is matched as a substring and not as an exact value.
                    cmd.CommandText = @"SELECT
    ID,
    PatientNumber,
    FirstName,
    LastName,
    Address,
    City,
    State,
    ZipCode,
    Country,
    HomePhone,
    WorkPhone,
    CellPhone,
    DoctorName,
    Hours,
    Minutes,
    DateCreated,
    DateModified,
    ScriptDate,
    ScriptExpires,
    Email
FROM Client
WHERE PatientNumber LIKE @PatientNumber
AND LastName LIKE @LastName
AND DateCreated LIKE @DateCreated";
                    // For example, PatientNumber "12" matches stored values "0012" and "1234"; a %
                    // or _ inside the request text also acts as a wildcard.
                    cmd.Parameters.Add(new SQLiteParameter("@PatientNumber", DbType.String) { Value = $"%{request.PatientNumber}%" });
                    cmd.Parameters.Add(new SQLiteParameter("@LastName", DbType.String) { Value = $"%{request.LastName}%" });
                    // DateCreated is matched as text against the string saved by
                    // DateTime.Now.ToString(), so the request must use the same date format to
                    // match.
                    cmd.Parameters.Add(new SQLiteParameter("@DateCreated", DbType.String) { Value = $"%{request.DateCreated}%" });

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Only the first matching row is returned, even when the substring
                        // patterns match several clients.
                        if (reader.Read())
                        {
                            // Unlike GetClientRecord, none of these values are trimmed, and a NULL
                            // text column again throws into the catch.
                            response.Client = new ClientInformation()
                            {
                                ID = reader.GetInt32(0),
                                PatientNumber = reader.GetString(1),
                                FirstName = reader.GetString(2),
                                LastName = reader.GetString(3),
                                Address = reader.GetString(4),
                                City = reader.GetString(5),
                                State = reader.GetString(6),
                                ZipCode = reader.GetString(7),
                                Country = reader.GetString(8),
                                HomePhone = reader.GetString(9),
                                WorkPhone = reader.GetString(10),
                                CellPhone = reader.GetString(11),
                                DoctorName = reader.GetString(12),
                                Hours = reader.GetInt32(13),
                                Minutes = reader.GetInt32(14),
                                Email = reader.GetString(19)
                            };
                            if (!reader.IsDBNull(15)
                                && DateTime.TryParse(reader.GetString(15), out DateTime created))
                            {
                                response.Client.DateCreated = created;
                            }
                            if (!reader.IsDBNull(16)
                                && DateTime.TryParse(reader.GetString(16), out DateTime modified))
                            {
                                response.Client.DateModified = modified;
                            }
                            if (!reader.IsDBNull(17)
                                && DateTime.TryParse(reader.GetString(17), out DateTime scriptDate))
                            {
                                response.Client.ScriptDate = scriptDate;
                            }
                            if (!reader.IsDBNull(18)
                                && DateTime.TryParse(reader.GetString(18), out DateTime scriptExpires))
                            {
                                response.Client.ScriptExpires = scriptExpires;
                            }
                        } 
                    }
                }
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
            }

            return new GetClientByDetailsResponse()
            {
                Success = false,
                FailureInformation = "Unable to retrieve Client."
            };
        }

        /// <summary>
        /// Gets the complete list of Client records.
        /// </summary>
        /// <param name="connection">The database connection.</param>
        /// <returns><see cref="GetClientsResponse"/></returns>
        public static GetClientsResponse GetClientRecords(this SQLiteConnection connection)
        {
            // Lists every client with only the summary columns, in whatever order SQLite returns
            // the rows, since the query has no ORDER BY.
            DatabaseUtilities.ConnectionIsValid(connection);
            var response = new GetClientsResponse();
            try
            {
                using (var cmd = new SQLiteCommand(connection))
                {
                    // Eight columns are read, so the ordinals in the loop run from 0 to 7 and
                    // DateModified sits at 7.
                    cmd.CommandText = @"SELECT
    ID,
    PatientNumber,
    FirstName,
    LastName,
    State,
    Country,
    DoctorName,
    DateModified
FROM Client";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var client = new ClientQuickInformation()
                            {
                                ID = reader.GetInt32(0),
                                PatientNumber = reader.GetString(1),
                                FirstName = reader.GetString(2),
                                LastName = reader.GetString(3),
                                State = reader.GetString(4),
                                Country = reader.GetString(5),
                                DoctorName = reader.GetString(6),
                            };
                            // An unparsable or NULL DateModified leaves the item's date at its
                            // default, and the row is still added.
                            if (!reader.IsDBNull(7)
                                && DateTime.TryParse(reader.GetString(7), out DateTime dateModified))
                            {
                                client.DateModified = dateModified;
                            }
                            response.Clients.Add(client);
                        }
                    }
                }
                // An empty table still gives Success true with nothing added to Clients.
                response.Success = true;
                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
            }

            return new GetClientsResponse()
            {
                Success = false,
                FailureInformation = "Unable to retrieve Clients."
            };
        }

        /// <summary>
        /// Inserts the specified Client records.
        /// </summary>
        /// <param name="connection">The database connection.</param>
        /// <param name="clients">The Clients to insert.</param>
        /// <returns><see cref="SaveClientResponse"/></returns>
        public static SaveClientResponse InsertClientRecords(
            this SQLiteConnection connection,
            List<ClientInformation> clients,
            out int inserted,
            bool databaseInsert = false)
        {
            // The out count is set first so it has a value on every return path; on rollback it
            // still shows how many rows ran before the rollback.
            inserted = 0;
            DatabaseUtilities.ConnectionIsValid(connection);
            // A null list throws, but an empty list returns a failure response, so callers see two
            // different behaviours for "nothing to insert".
            if (clients == null)
                throw new Exception("Provided Clients List was NULL.");
            if (clients.Count <= 0)
                return new SaveClientResponse()
                {
                    Success = false,
                    FailureInformation = "Provided Clients list was empty."
                };

            var response = new SaveClientResponse();
            using (var cmd = new SQLiteCommand(connection))
            {
                // All inserts share this transaction; any early return below rolls it back, so
                // either the whole batch is committed or none of it is.
                using (var trans = connection.BeginTransaction())
                {
                    try
                    {
                        cmd.CommandText = @"INSERT INTO Client
    (PatientNumber,
    FirstName,
    LastName,
    Address,
    City,
    State,
    ZipCode,
    Country,
    ScriptDate,
    ScriptExpires,
    HomePhone,
    WorkPhone,
    CellPhone,
    DoctorName,
    Hours,
    Minutes,
    DateCreated,
    DateModified,
	Email)
VALUES
    (@PatientNumber,
    @FirstName,
    @LastName,
    @Address,
    @City,
    @State,
    @ZipCode,
    @Country,
    @ScriptDate,
    @ScriptExpires,
    @HomePhone,
    @WorkPhone,
    @CellPhone,
    @DoctorName,
    @Hours,
    @Minutes,
    @DateCreated,
    @DateModified,
	@Email)";
                        // The parameter objects are added to the command once and only their Value
                        // is reassigned on each loop pass, so the same statement runs again for
                        // each client.
                        cmd.Parameters.Clear();
                        var patNum = new SQLiteParameter("@PatientNumber", DbType.String);
                        var firstName = new SQLiteParameter("@FirstName", DbType.String);
                        var lastName = new SQLiteParameter("@LastName", DbType.String);
                        var address = new SQLiteParameter("@Address", DbType.String);
                        var city = new SQLiteParameter("@City", DbType.String);
                        var state = new SQLiteParameter("@State", DbType.String);
                        var zip = new SQLiteParameter("@ZipCode", DbType.String);
                        var country = new SQLiteParameter("@Country", DbType.String);
                        var scrDate = new SQLiteParameter("@ScriptDate", DbType.String);
                        var scrExp = new SQLiteParameter("@ScriptExpires", DbType.String);
                        var homePhone = new SQLiteParameter("@HomePhone", DbType.String);
                        var workPhone = new SQLiteParameter("@WorkPhone", DbType.String);
                        var cellPhone = new SQLiteParameter("@CellPhone", DbType.String);
                        var hours = new SQLiteParameter("@Hours", DbType.Int32);
                        var minutes = new SQLiteParameter("@Minutes", DbType.Int32);
                        var doctor = new SQLiteParameter("@DoctorName", DbType.String);
                        // Both timestamps are set once, before the loop, so every row in one batch
                        // gets the same creation and modified text, formatted with the current
                        // culture.
                        var dateCreated = new SQLiteParameter("@DateCreated", DbType.String) { Value = DateTime.Now.ToString() };
                        var dateModified = new SQLiteParameter("@DateModified", DbType.String) { Value = DateTime.Now.ToString() };
                        var email = new SQLiteParameter("@Email", DbType.String);

                        cmd.Parameters.AddParamRange(
                            patNum,
                            firstName,
                            lastName,
                            address,
                            city,
                            state,
                            zip,
                            country,
                            scrDate,
                            scrExp,
                            homePhone,
                            workPhone,
                            cellPhone,
                            hours,
                            minutes,
                            doctor,
                            dateCreated,
                            dateModified,
                            email);

                        // Because each formatted argument is already a string, the en-US culture
                        // does not change the text; the date strings carry whatever format
                        // ToString() produced.
                        var culture = new CultureInfo("en-US");

                        foreach (var client in clients)
                        {
                            // A null entry is skipped but still counts in clients.Count, so
                            // without databaseInsert a list containing a null can never reach the
                            // count needed to commit.
                            if (client == null) continue;
                            // The check runs on the same connection inside the open transaction,
                            // so rows inserted earlier in this batch are counted too; two entries
                            // with the same patient number in one list collide.
                            var exists = ClientPatientNumberExists(connection, client);
                            if (exists.Value)
                            {
                                // In database-insert mode, a duplicate or blank patient number is
                                // skipped silently and the rest of the batch continues; otherwise
                                // the whole batch is rolled back and the checker's message is
                                // returned.
                                if (databaseInsert) continue;
                                trans.Rollback();
                                return new SaveClientResponse()
                                {
                                    Success = false,
                                    FailureInformation = exists.Key
                                };
                            }
                            
                            // The last name is checked only after the patient number check, so a
                            // client that fails both reports the patient number message.
                            if (client.LastName.IsNullOrWhiteSpace())
                            {
                                trans.Rollback();
                                return new SaveClientResponse()
                                {
                                    Success = false,
                                    FailureInformation = $"Unable to Save Client, Patient Number: #{client.PatientNumber}. Please provide a Last Name."
                                };
                            }

                            // Add to DB
                            patNum.Value = string.Format(culture, "{0}", client.PatientNumber.ToNonEmptyTrimmedString());
                            // Text fields go through ToNonEmptyTrimmedString before being stored,
                            // and the patient number stored this way is what
                            // ClientPatientNumberExists compares against.
                            firstName.Value = string.Format(culture, "{0}", client.FirstName.ToNonEmptyTrimmedString());
                            lastName.Value = string.Format(culture, "{0}", client.LastName.ToNonEmptyTrimmedString());
                            address.Value = string.Format(culture, "{0}", client.Address.ToNonEmptyTrimmedString());
                            city.Value = string.Format(culture, "{0}", client.City.ToNonEmptyTrimmedString());
                            state.Value = string.Format(culture, "{0}", client.State.ToNonEmptyTrimmedString());
                            zip.Value = string.Format(culture, "{0}", client.ZipCode.ToNonEmptyTrimmedString());
                            country.Value = string.Format(culture, "{0}", client.Country.ToNonEmptyTrimmedString());
                            // The script dates are written as their ToString() text, which is the
                            // form that GetClientRecord later parses with DateTime.TryParse.
                            scrDate.Value = string.Format(culture, "{0}", client.ScriptDate.ToString());
                            scrExp.Value = string.Format(culture, "{0}", client.ScriptExpires.ToString());
                            homePhone.Value = string.Format(culture, "{0}", client.HomePhone.ToNonEmptyTrimmedString());
                            workPhone.Value = string.Format(culture, "{0}", client.WorkPhone.ToNonEmptyTrimmedString());
                            cellPhone.Value = string.Format(culture, "{0}", client.CellPhone.ToNonEmptyTrimmedString());
                            hours.Value = client.Hours;
                            minutes.Value = client.Minutes;
                            doctor.Value = string.Format(culture, "{0}", client.DoctorName.ToNonEmptyTrimmedString());
                            email.Value = string.Format(culture, "{0}", client.Email.ToNonEmptyTrimmedString());

                            // This ExecuteNonQuery overload returns a bool and gives the affected
                            // count through out; a false result only logs a warning, and the count
                            // check after the loop decides the outcome.
                            if (cmd.ExecuteNonQuery(out int affected))
                            {
                                inserted += affected;
                            }
                            else
                            {
                                LoggingMediator.Log($@"Unable to insert record. Details:
First Name: {client.FirstName}
Last Name: {client.LastName}
Doctor's Name: {client.DoctorName}", LogEventType.Warning);
                            }
                        }
                        
                        // The commit rule is all-or-nothing unless databaseInsert is set. For
                        // example, with 3 clients and 3 rows inserted, the batch commits; with 2
                        // of 3 inserted, it rolls back; in database-insert mode, 2 of 3 still
                        // commits.
                        if (databaseInsert || inserted == clients.Count)
                        {
                            trans.Commit();
                            response.Success = true;
                            return response;
                        }
                        trans.Rollback();
                        return new SaveClientResponse()
                        {
                            Success = false,
                            FailureInformation = "Unable to insert all provided Clients. No changes were made."
                        };
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the loop, including one from the duplicate check, rolls
                        // back every insert in the batch and falls through to the generic "Unable
                        // to save Clients." response.
                        LoggingMediator.Log(ex, LogEventType.Error);
                        trans.Rollback();
                    }
                }
            }

            return new SaveClientResponse()
            {
                Success = false,
                FailureInformation = "Unable to save Clients."
            };
        }

        /// <summary>
        /// Updates the specified Client records.
        /// </summary>
        /// <param name="connection">The database connection.</param>
        /// <param name="clients">The Clients to update.</param>
        /// <param name="clientsUpdated">[OUT] The number of clients updated.</param>
        /// <returns><see cref="SaveClientResponse"/></returns>
        public static SaveClientResponse UpdateClientRecords(
            this SQLiteConnection connection,
            List<ClientInformation> clients,
            out int clientsUpdated)
        {
            // As with insert, the counter starts at zero before validation so it is set on every
            // path, and it counts rows reported as updated even when the batch is later rolled
            // back.
            clientsUpdated = 0;
            DatabaseUtilities.ConnectionIsValid(connection);
            if (clients == null)
                throw new Exception("Provided Clients List was NULL.");
            if (clients.Count <= 0)
                return new SaveClientResponse()
                {
                    Success = false,
                    FailureInformation = "Provided Clients List was empty."
                };

            var response = new SaveClientResponse();
            using (var cmd = new SQLiteCommand(connection))
            {
                using (var trans = connection.BeginTransaction())
                {
                    try
                    {
                        // The SET list leaves out DateCreated, so an update keeps the original
                        // creation stamp and refreshes only DateModified.
                        cmd.CommandText = @"UPDATE Client SET
    PatientNumber=@PatientNumber,
    FirstName=@FirstName,
    LastName=@LastName,
    Address=@Address,    
    City=@City,
    State=@State,
    ZipCode=@ZipCode,
    Country=@Country,
    ScriptDate=@ScriptDate,
    ScriptExpires=@ScriptExpires,
    HomePhone=@HomePhone,
    WorkPhone=@WorkPhone,
    CellPhone=@CellPhone,
    Hours=@Hours,
    Minutes=@Minutes,
    DoctorName=@DoctorName,
    DateModified=@DateModified,
	Email=@Email
WHERE ID=@ID";
                        cmd.Parameters.Clear();
                        var id = new SQLiteParameter("@ID", DbType.Int32);
                        var patNum = new SQLiteParameter("@PatientNumber", DbType.String);
                        var firstName = new SQLiteParameter("@FirstName", DbType.String);
                        var lastName = new SQLiteParameter("@LastName", DbType.String);
                        var address = new SQLiteParameter("@Address", DbType.String);
                        var city = new SQLiteParameter("@City", DbType.String);
                        var state = new SQLiteParameter("@State", DbType.String);
                        var zip = new SQLiteParameter("@ZipCode", DbType.String);
                        var country = new SQLiteParameter("@Country", DbType.String);
                        var scrDate = new SQLiteParameter("@ScriptDate", DbType.String);
                        var scrExp = new SQLiteParameter("@ScriptExpires", DbType.String);
                        var homePhone = new SQLiteParameter("@HomePhone", DbType.String);
                        var workPhone = new SQLiteParameter("@WorkPhone", DbType.String);
                        var cellPhone = new SQLiteParameter("@CellPhone", DbType.String);
                        var hours = new SQLiteParameter("@Hours", DbType.Int32);
                        var minutes = new SQLiteParameter("@Minutes", DbType.Int32);
                        var doctor = new SQLiteParameter("@DoctorName", DbType.String);
                        // One DateModified value, taken before the loop, is shared by every row
                        // updated in this batch.
                        var dateModified = new SQLiteParameter("@DateModified", DbType.String) { Value = DateTime.Now.ToString() };
                        var email = new SQLiteParameter("@Email", DbType.String);

                        cmd.Parameters.AddParamRange(
                            id,
                            patNum,
                            firstName,
                            lastName,
                            address,
                            city,
                            state,
                            zip,
                            country,
                            scrDate,
                            scrExp,
                            homePhone,
                            workPhone,
                            cellPhone,
                            hours,
                            minutes,
                            doctor,
                            dateModified,
                            email);

                        var culture = new CultureInfo("en-US");

                        foreach (var client in clients)
                        {
                            // The flag is reset on each pass so the warning below refers only to
                            // the current client.
                            var hasUpdated = false;
                            if (client == null) continue;
                            // ClientPatientNumberExists ignores a match whose ID equals this
                            // client's ID, so a client keeping its own patient number passes; a
                            // number owned by another row, or a blank one, rolls back the batch.
                            var exists = ClientPatientNumberExists(connection, client);
                            if (exists.Value)
                            {
                                trans.Rollback();
                                return new SaveClientResponse()
                                {
                                    Success = false,
                                    FailureInformation = exists.Key
                                };
                            }
                            // A client with an ID of 0 or less is never written; it is only logged
                            // as a warning and then makes the count check fail. For example, 2
                            // clients where one has ID 0 gives at most 1 update, so the batch
                            // rolls back.
                            if (client.ID > 0)
                            {
                                // Add to DB
                                id.Value = client.ID;
                                patNum.Value = string.Format(culture, "{0}", client.PatientNumber.ToNonEmptyTrimmedString());
                                firstName.Value = string.Format(culture, "{0}", client.FirstName.ToNonEmptyTrimmedString());
                                lastName.Value = string.Format(culture, "{0}", client.LastName.ToNonEmptyTrimmedString());
                                address.Value = string.Format(culture, "{0}", client.Address.ToNonEmptyTrimmedString());
                                city.Value = string.Format(culture, "{0}", client.City.ToNonEmptyTrimmedString());
                                state.Value = string.Format(culture, "{0}", client.State.ToNonEmptyTrimmedString());
                                zip.Value = string.Format(culture, "{0}", client.ZipCode.ToNonEmptyTrimmedString());
                                country.Value = string.Format(culture, "{0}", client.Country.ToNonEmptyTrimmedString());
                                scrDate.Value = string.Format(culture, "{0}", client.ScriptDate.ToString());
                                scrExp.Value = string.Format(culture, "{0}", client.ScriptExpires.ToString());
                                homePhone.Value = string.Format(culture, "{0}", client.HomePhone.ToNonEmptyTrimmedString());
                                workPhone.Value = string.Format(culture, "{0}", client.WorkPhone.ToNonEmptyTrimmedString());
                                cellPhone.Value = string.Format(culture, "{0}", client.CellPhone.ToNonEmptyTrimmedString());
                                hours.Value = client.Hours;
                                minutes.Value = client.Minutes;
                                doctor.Value = string.Format(culture, "{0}", client.DoctorName.ToNonEmptyTrimmedString());
                                email.Value = string.Format(culture, "{0}", client.Email.ToNonEmptyTrimmedString());

                                // The affected count is added as reported, so an ID that matches
                                // no row adds nothing to clientsUpdated and stops the batch from
                                // committing.
                                if (cmd.ExecuteNonQuery(out int updated))
                                {
                                    clientsUpdated += updated;
                                    hasUpdated = true;
                                }
                            }
                            if (!hasUpdated)
                            {
                                LoggingMediator.Log($@"Unable to update record. Details:
ID: {client.ID}
First Name: {client.FirstName}
Last Name: {client.LastName}
Doctor's Name: {client.DoctorName}", LogEventType.Warning);
                            }
                        }

                        // Commits only when the reported updates equal the list length, which
                        // includes null entries that were skipped.
                        if (clientsUpdated == clients.Count)
                        {
                            trans.Commit();
                            response.Success = true;
                            return response;
                        }
                        trans.Rollback();
                        return new SaveClientResponse()
                        {
                            Success = false,
                            FailureInformation = "Unable to update all provided records. No changes were made."
                        };
                    }
                    catch (Exception ex)
                    {
                        LoggingMediator.Log(ex, LogEventType.Error);
                        trans.Rollback();
                    }
                }
            }

            return new SaveClientResponse()
            {
                Success = false,
                FailureInformation = "Unable to update Client records."
            };
        }

        /// <summary>
        /// Saves the client script expirations.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="clientID">The client identifier.</param>
        /// <param name="scriptExpiration">The script expiration.</param>
        public static SaveClientExpirationResponse SaveClientExpiration(this SQLiteConnection connection, int clientID, DateTime scriptExpiration)
        {
            DatabaseUtilities.ConnectionIsValid(connection);
            // Unlike GetClientRecord, an invalid ID here returns a failure response and does not
            // throw.
            if (clientID < 1)
            {
                return new SaveClientExpirationResponse()
                {
                    Success = false,
                    FailureInformation = "Provided Client ID was less than one."
                };
            }
            using (var cmd = new SQLiteCommand(connection))
            {
                try
                {
                    // This is a single statement with no explicit transaction; it sets ScriptDate
                    // to the current time, stores the given expiration, and refreshes
                    // DateModified.
                    cmd.CommandText = @"UPDATE Client SET
    ScriptDate=@ScriptDate,
    ScriptExpires=@ScriptExpires,
    DateModified=@DateModified
WHERE ID=@ID";
                    var culture = new CultureInfo("en-US");
                    cmd.Parameters.Clear();
                    var clientId = new SQLiteParameter("@ID", DbType.Int32) { Value = clientID };
                    // All three dates are written as ToString() text in the current culture, the
                    // same form that the readers parse back.
                    var scrDate = new SQLiteParameter("@ScriptDate", DbType.String) { Value = string.Format(culture, "{0}", DateTime.Now.ToString()) };
                    var scrExp = new SQLiteParameter("@ScriptExpires", DbType.String) { Value = string.Format(culture, "{0}", scriptExpiration.ToString()) };
                    var dateModified = new SQLiteParameter("@DateModified", DbType.String) { Value = string.Format(culture, "{0}", DateTime.Now.ToString()) };

                    cmd.Parameters.AddParamRange(clientId, scrDate, scrExp, dateModified);

                    // When the extension reports failure, a specific failure response is returned;
                    // exceptions fall through to an identical message after being logged.
                    if (!cmd.ExecuteNonQuery(out int affected))
                    {
                        return new SaveClientExpirationResponse()
                        {
                            Success = false,
                            FailureInformation = "Unable to update Client Expiration record."
                        };
                    }
                    return new SaveClientExpirationResponse { Success = true, FailureInformation = string.Empty };
                }
                catch (Exception ex)
                {
                    LoggingMediator.Log(ex, LogEventType.Error);
                }
            }

            return new SaveClientExpirationResponse()
            {
                Success = false,
                FailureInformation = "Unable to update Client Expiration record."
            };
        }

        /// <summary>
        /// Deletes the specified Client record.
        /// </summary>
        /// <param name="connection">The database connection.</param>
        /// <param name="clientID">The Client identifier.</param>
        /// <param name="deleted">[OUT] Number of Clients deleted.</param>
        public static DeleteClientResponse DeleteClient(this SQLiteConnection connection, int clientID, out int deleted)
        {
            // The out count is zero unless the delete statement reports success.
            deleted = 0;
            DatabaseUtilities.ConnectionIsValid(connection);
            if (clientID < 1)
                return new DeleteClientResponse()
                {
                    Success = false,
                    FailureInformation = "Provided Client ID was invalid."
                };
            using (var cmd = new SQLiteCommand(connection))
            {
                try
                {
                    cmd.CommandText = @"DELETE FROM Client
WHERE ID=@ID";
                    cmd.Parameters.Clear();
                    var id = new SQLiteParameter("@ID", DbType.Int32) { Value = clientID };

                    cmd.Parameters.AddParamRange(id);

                    // Success depends only on the bool from ExecuteNonQuery, and deleted receives
                    // the affected count; any other result falls through to the failure response.
                    if (cmd.ExecuteNonQuery(out int affected))
                    {
                        deleted += affected;

                        return new DeleteClientResponse
                        {
                            Success = true
                        };
                    }
                }
                catch (Exception ex)
                {
                    LoggingMediator.Log(ex, LogEventType.Error);
                }
            }

            return new DeleteClientResponse()
            {
                Success = false,
                FailureInformation = "Unable to delete Client."
            };
        }

        /// <summary>
        /// Checks if the Client's Patient Number already exists in the database.
        /// </summary>
        /// <param name="connection">The database connection.</param>
        /// <param name="client">The Client</param>
        public static KeyValuePair<string, bool> ClientPatientNumberExists(this SQLiteConnection connection, ClientInformation client)
        {
            // Holds three states: null means the patient number was blank and no query ran, true
            // means another row holds it, and false means it is free or belongs to this same
            // client.
            bool? idExists = null;
            var rejected = false;
            var returnMessage = string.Empty;
            try
            {
                var id = -1;
                using (var cmd = new SQLiteCommand(connection))
                {
                    // With a blank patient number, both queries are skipped, idExists stays null,
                    // and the result is a rejection with the "blank" message.
                    if (client.PatientNumber.IsNullOrWhiteSpace() == false)
                    {
                        var culture = new CultureInfo("en-US");
                        cmd.Parameters.Add(new SQLiteParameter("@PatientNumber", DbType.String) { Value = string.Format(culture, "{0}", client.PatientNumber.Trim()) });
                        cmd.CommandText = @"SELECT COUNT(1)
FROM Client
WHERE PatientNumber=@PatientNumber";
                        // The trimmed input is compared with '=' against the stored value, so a
                        // match needs the same text as stored.
                        idExists = (Convert.ToInt32(cmd.ExecuteScalar()) > 0);
                        if (idExists.HasValue && idExists.Value)
                        {
                            // The second query reuses the @PatientNumber parameter already
                            // attached to this command.
                            cmd.CommandText = @"SELECT
    ID
FROM Client
WHERE PatientNumber=@PatientNumber";

                            using (var reader = cmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    id = reader.GetInt32(0);

                                    reader.Close();
                                    // Only the first matching row's ID is compared, so an update
                                    // that keeps its own patient number is not reported as a
                                    // duplicate.
                                    if (client.ID == id)
                                    {
                                        idExists = false;
                                    }
                                }
                            }
                        }
                    }
                }
                // Rejection is assumed first and cleared only in the final branch, so both the
                // duplicate case and the blank case return true with an explanatory message.
                rejected = true;
                returnMessage = "The provided input had issues:";
                if (idExists.HasValue && idExists.Value)
                    returnMessage += Environment.NewLine + "  - The provided Patient Number already exists. Please provide a unique Patient Number.";
                else if (!idExists.HasValue)
                    returnMessage += Environment.NewLine + "  - The provided Patient Number was blank. Please provide a unique Patient Number.";
                else
                {
                    rejected = false;
                    returnMessage = string.Empty;
                }

                // Key carries the message and Value the rejection flag; the insert and update
                // methods read exactly these two parts.
                return new KeyValuePair<string, bool>(returnMessage, rejected);
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
            }

            // Any exception, including a null client, gives a rejection with a fixed message, so
            // callers stop and never insert when the check itself fails.
            return new KeyValuePair<string, bool>("Unable to retrieve existing Protocols.", true);
        }

        /// <summary>
        /// Gets the next available patient code.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public static KeyValuePair<bool, string> GetNextPatientCode(this SQLiteConnection connection)
        {
            // Returns Key true with the next number as four or more zero-padded digits, or Key
            // false with an empty string if the query threw.
            DatabaseUtilities.ConnectionIsValid(connection);
            var exists = false;
            var nextPatientCode = string.Empty;
            try
            {
                using (var cmd = new SQLiteCommand(connection))
                {
                    // SQLite's CAST to INTEGER uses the leading digits of the text, and text with
                    // no leading digits becomes 0, so non-numeric patient numbers never raise the
                    // maximum.
                    cmd.CommandText = @"SELECT
MAX(CAST(PatientNumber AS INTEGER))
FROM Client";
                    var highestMrn = 0;
                    using (var reader = cmd.ExecuteReader())
                    {
                        // MAX over an empty table gives NULL, which leaves highestMrn at 0, so the
                        // first code is "0001".
                        if (reader.Read() && !reader.IsDBNull(0))
                        {
                            highestMrn = reader.GetInt32(0);
                        }
                    }
                    // The format pads to at least four digits. For example, a maximum of 41 gives
                    // "0042", and a maximum of 12345 gives "12346" with no truncation.
                    nextPatientCode = (highestMrn + 1).ToString("0000");
                    // Formatting always produces a non-blank string, so exists is true whenever
                    // the query succeeded.
                    exists = !nextPatientCode.IsNullOrWhiteSpace();
                }
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
            }

            return new KeyValuePair<bool, string>(exists, nextPatientCode);
        }

        /// <summary>
        /// Checks if the Client's Name already exists in the database.
        /// </summary>
        /// <param name="connection">The database connection.</param>
        /// <param name="client">The Client</param>
        public static string ClientNameExists(this SQLiteConnection connection, ClientInformation client)
        {
            // A null client or a blank first or last name returns a message without touching the
            // database, so callers treat any non-empty result as a reason to stop.
            if (client == null
                || client.FirstName.IsNullOrWhiteSpace() 
                ||  client.LastName.IsNullOrWhiteSpace())
                return "Name was empty";
            // The starting value is always overwritten by the query result or bypassed by the
            // catch.
            var nameExists = true;
            try
            {
                using (var cmd = new SQLiteCommand(connection))
                {
                    var culture = new CultureInfo("en-US");
                    cmd.Parameters.Add(new SQLiteParameter("@FirstName", DbType.String) { Value = string.Format(culture, "{0}", client.FirstName.Trim()) });
                    cmd.Parameters.Add(new SQLiteParameter("@LastName", DbType.String) { Value = string.Format(culture, "{0}", client.LastName.Trim()) });

                    // Both names must match exactly after trimming, so a client with the same last
                    // name but a different first name is not flagged.
                    cmd.CommandText = @"SELECT COUNT(1)
FROM Client
WHERE FirstName=@FirstName
AND LastName=@LastName";
                    nameExists = Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                }
                // An empty string means the name is free; every other return value is a message
                // explaining why it is not.
                return nameExists ? "Client already exists" : string.Empty;
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings with the names included, and the method still
                // returns a non-empty message, so an unchecked name is treated the same as an
                // existing one.
                LoggingMediator.Log("Unable to check whether client name exists. Details: " + client.FirstName + " " + client.LastName,
                    ex,
                    LogEventType.Warning);
            }

            return "Unable to check whether client name exists";
        }
    }
}
