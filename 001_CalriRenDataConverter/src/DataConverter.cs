/*
 * Imports a Visual FoxPro database, read through the VFPOLEDB OLE DB provider, into the SQLite
 * store through the CalriRen service utilities: the office profile, the stored protocols with
 * their frequency pairs, and the clients with their notes, client protocols and client frequency
 * pairs. ConvertData opens one OLE DB connection and passes it down. Each insert method opens its
 * own SQLite connection, and helpers that take one check that it is open. Problems are gathered
 * into lists or ClientIssue trees and written to the shared ImportLog as indented sub-logs. Any
 * failure sets the shared _showLog flag, and the log path and that flag are returned to the
 * caller.
 */
using CODE.Framework.Core.Utilities;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CalriRen.Services.Implementation.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Linq;

namespace CalriRen.DataConverter
{
    /// <summary>
    /// Keeps state between calls, so ConvertData must run first. It creates _importLog and sets
    /// _isNetworkImport, and the public insert methods read both.
    /// </summary>
    public class DataConverter
    {
        /// <summary>
        /// Created by ConvertData and written to by every method, so calling an insert method
        /// before ConvertData has run fails on a null log.
        /// </summary>
        ImportLog _importLog;
        /// <summary>
        /// Set to true by ConvertData, by InsertClientProtocols and by the catch block. No method
        /// sets it back to false, so once true it stays true for the life of the instance.
        /// </summary>
        bool _showLog = false;
        /// <summary>
        /// Copied from parameters.isMultiUser before any insert runs. It chooses between the shared
        /// and the local SQLite database in InsertProtocols and InsertClients.
        /// </summary>
        bool _isNetworkImport = false;



        /// <summary>
        /// Runs the enabled parts in a fixed order: profile, then protocols, then clients. It
        /// returns the log location as Key and, as Value, whether the log should be shown. Value is
        /// true when any part fails or an exception escapes.
        /// </summary>
        public KeyValuePair<string, bool> ConvertData(DataConverterParameters parameters)
        {
            try
            {
                // Setup the log
                _importLog = new ImportLog(true);
                _importLog.AppendLog("Importing from: " + parameters.foxProDatbaseLocation);
                // Only the destination path is logged here; UpdateProfile connects to the local
                // database whatever this flag says.
                _importLog.AppendLog("Importing to: " + (parameters.isMultiUser ? DatabaseUtilities.GetDatabasePath(DatabaseUtilities.DataBaseName) : DatabaseUtilities.GetLocalDatabasePath(DatabaseUtilities.DataBaseName)));

                // `using var` disposes the connection when the try block ends, also on an
                // exception; the explicit Close further down only runs on the normal path.
                using var oleConnection = new OleDbConnection("Provider=VFPOLEDB.1;Data Source=" + parameters.foxProDatbaseLocation);
                oleConnection.Open();

                // If the connection is not open, no part runs, no result is checked and only the
                // finalised log comes back.
                if (oleConnection.State == ConnectionState.Open)
                {
                    // A skipped part starts as true, so it can never be the reason the log is
                    // shown. For example, with importProfile false, profileInsertResult is true
                    // before any work is done.
                    var profileInsertResult = !parameters.importProfile;
                    var clientInsertResult = !parameters.importClients;
                    var protocolInsertResult = !parameters.importProtocols;

                    // This must be set before InsertProtocols and InsertClients run, because both
                    // read it when choosing their SQLite connection.
                    _isNetworkImport = parameters.isMultiUser;

                    if (parameters.importProfile)
                    {
                        _importLog.AppendLog("Updating Profile");
                        // Reads every row of the FoxPro config table. UpdateProfile keeps the
                        // values of the last row it reads.
                        profileInsertResult = UpdateProfile(oleConnection, "select * from config");
                    }
                    else
                    {
                        _importLog.AppendLog("Skipping Profile import");
                    }

                    if (parameters.importProtocols)
                    {
                        _importLog.AppendLog("Beginning Protocols import");
                        protocolInsertResult = InsertProtocols(oleConnection, "select * from bank_mode");
                    }
                    else
                    {
                        _importLog.AppendLog("Skipping Protocols import");
                    }

                    // Clients are imported after protocols: client protocols are linked to stored
                    // protocols by name, so the protocols of this import must be stored first.
                    if (parameters.importClients)
                    {
                        _importLog.AppendLog("Beginning Clients import");
                        clientInsertResult = InsertClients(oleConnection, "select * from client");
                    }
                    else
                    {
                        _importLog.AppendLog("Skipping Clients import");
                    }

                    // A false result from any enabled part makes the caller show the log, even
                    // when every problem was only recorded as an issue.
                    if (!profileInsertResult || protocolInsertResult == false || !clientInsertResult)
                    {
                        _showLog = true;
                    }

                    oleConnection.Close();
                }

                _importLog.FinaliseLog("Log Finalised");
            }
            catch (Exception ex)
            {
                // Any exception thrown from connecting, opening or the part methods lands here.
                // Exceptions that the per-row catch blocks inside those methods already handled
                // never reach it.
                LoggingMediator.Log(ex, LogEventType.Error);
                _showLog = true;
                // If the ImportLog constructor threw, _importLog is still null and this line throws too.
                _importLog.FinaliseLog(ex.Message);
            }

            // The log location comes from _importLog, so this line needs the log object that
            // ConvertData created at its start.
            return new KeyValuePair<string, bool>(_importLog.LogLocation, _showLog);
        }

        #region Profile Methods
        /// <summary>
        /// Maps the FoxPro config table to one ProfileInformation and saves it as the only profile.
        /// It updates the first stored profile if one exists, or inserts one with ID 1. It returns
        /// true only when exactly one row was affected.
        /// </summary>
        public bool UpdateProfile(OleDbConnection oleConnection, string sql)
        {
            var insertResult = false;
            var table = new DataTable();

            var command = new OleDbCommand(sql, oleConnection);
            var adapter = new OleDbDataAdapter(command);
            // Fill loads the whole result set into memory before the mapping starts.
            adapter.Fill(table);

            var profileInformation = new ProfileInformation();

            // Each row overwrites every field, so with several config rows only the last one is
            // saved. With no rows, the object keeps its defaults and is still written.
            foreach (DataRow row in table.Rows)
            {
                profileInformation.LicenseNumber = row["licenseno"].ToStringSafe();
                profileInformation.Office = row["office"].ToStringSafe();
                profileInformation.Address1 = row["addr1"].ToStringSafe();
                profileInformation.Address2 = row["addr2"].ToStringSafe();
                profileInformation.City = row["city"].ToStringSafe();
                profileInformation.State = row["state"].ToStringSafe();
                profileInformation.ZipCode = row["zip"].ToStringSafe();
                profileInformation.Comments = row["comments"].ToStringSafe();
                profileInformation.Phone1 = row["phone1"].ToStringSafe();
                profileInformation.Phone2 = row["phone2"].ToStringSafe();
                profileInformation.CellPhone = row["cell"].ToStringSafe();
                profileInformation.Doctor1 = row["doctor1"].ToStringSafe();
                profileInformation.Doctor2 = row["doctor2"].ToStringSafe();
                profileInformation.Doctor3 = row["doctor3"].ToStringSafe();
                profileInformation.Doctor4 = row["doctor4"].ToStringSafe();
                profileInformation.Doctor5 = row["doctor5"].ToStringSafe();
                profileInformation.Doctor6 = row["doctor6"].ToStringSafe();
                profileInformation.Doctor7 = row["doctor7"].ToStringSafe();
                profileInformation.Doctor8 = row["doctor8"].ToStringSafe();
                profileInformation.Doctor9 = row["doctor9"].ToStringSafe();
                profileInformation.Doctor10 = row["doctor10"].ToStringSafe();
                profileInformation.DateCreated = row["tadded"].GetValidDate();
                profileInformation.DateModified = DateTime.Now;

                // The com_port column is read as text and parsed. A value that is not an integer,
                // or that is empty, leaves ComPort unchanged instead of failing.
                var comPort = row["com_port"].ToStringSafe();
                int comPortValue;

                if (int.TryParse(comPort, out comPortValue))
                {
                    profileInformation.ComPort = comPortValue;
                }
            }

            // Always uses the local database, even when isMultiUser is set.
            using (var sqliteConnection = DatabaseUtilities.ConnectToLocalDatabase(""))
            {
                sqliteConnection.Open();

                // A null response or an empty Profiles list both lead to the insert branch.
                var profileResult = sqliteConnection.GetProfileRecords();

                if (profileResult != null && profileResult.Profiles != null && profileResult.Profiles.Any())
                {
                    // Update
                    profileInformation.ID = profileResult.Profiles.First().ID;
                    // The first stored profile's ID is copied in, so the update targets that
                    // record. An affected-row count other than 1 makes the result false.
                    sqliteConnection.UpdateProfileRecords(profileInformation, out var rows);
                    insertResult = rows == 1;
                }
                else
                {
                    // Insert
                    profileInformation.ID = 1;
                    sqliteConnection.InsertProfileRecords(profileInformation, out var rows);
                    insertResult = rows == 1;
                }

                sqliteConnection.Close();
            }

            return insertResult;
        }
        #endregion

        #region Client Methods
        /// <summary>
        /// Imports every row of the FoxPro client table. Each client is inserted first, then its
        /// notes, then its client protocols with their frequency pairs. A client whose notes or
        /// protocols fail is removed again. Problems are gathered per client in a ClientIssue tree
        /// and written to the log after all rows. The method returns false if any client had a
        /// problem.
        /// </summary>
        public bool InsertClients(OleDbConnection oleConnection, string sql)
        {
            // A single problem with any client makes the whole client import false.
            var overallResult = true;

            var table = new DataTable();

            var command = new OleDbCommand(sql, oleConnection);
            var adapter = new OleDbDataAdapter(command);
            adapter.Fill(table);

            var clientIssues = new List<ClientIssue>();

            // All clients, notes and client protocols share this one connection, which the helper
            // methods require to be open.
            using (var sqliteConnection = _isNetworkImport ? DatabaseUtilities.ConnectToDataBase() : DatabaseUtilities.ConnectToLocalDatabase("")) // Merge or Overwrite
            {
                sqliteConnection.Open();

                // Each row is handled on its own inside a try, so one bad row does not stop the
                // rows after it.
                foreach (DataRow row in table.Rows)
                {
                    ClientIssue clientIssue = null;

                    try
                    {
                        var client = new ClientInformation
                        {
                            ID = -1,
                            FirstName = row["fname"].ToStringSafe().Trim(),
                            LastName = row["lname"].ToStringSafe().Trim(),
                            PatientNumber = row["patient_id"].ToStringSafe()
                        };

                        // Convert.ToInt32 throws on a DBNull or non-numeric client_id. The catch
                        // below then records the failure and moves on to the next row.
                        var oldClientId = Convert.ToInt32(row["client_id"]);

                        // Client/Protocol Issues
                        var name = client.FirstName.Trim() + " " + client.LastName.Trim();
                        // Source rows with the same trimmed name and patient number share one
                        // issue entry. For example, two rows for "Ann Lee" with patient number 12
                        // report under a single heading.
                        clientIssue = clientIssues.FirstOrDefault(x => x.Name.Equals(name) && x.PatientNumber.Equals(client.PatientNumber));

                        if (clientIssue == null)
                        {
                            clientIssue = new ClientIssue
                            {
                                Name = name,
                                PatientNumber = client.PatientNumber
                            };

                            clientIssues.Add(clientIssue);
                        }

                        // A non-empty response means the name check failed, and the client is
                        // skipped before any insert. The response text becomes the reported issue.
                        var checkResponse = sqliteConnection.ClientNameExists(client);

                        if (checkResponse != null && !checkResponse.IsNullOrWhiteSpace())
                        {
                            clientIssue.Issues.Add(new Issue { Text = "Issue importing Client: " + checkResponse + "." });
                            overallResult = false;

                            continue;
                        }

                        // These fields are filled only after the name check passes, so a skipped
                        // client never reads them.
                        client.Address = row["address"].ToStringSafe();
                        client.City = row["city"].ToStringSafe();
                        client.State = row["state"].ToStringSafe();
                        client.ZipCode = row["zipcode"].ToStringSafe();
                        client.ScriptDate = row["scriptdate"].GetValidDate();
                        client.ScriptExpires = row["scriptexp"].GetValidDate();
                        client.HomePhone = row["HomePhone"].ToStringSafe();
                        client.WorkPhone = row["WorkPhone"].ToStringSafe();
                        client.CellPhone = row["Cellphone"].ToStringSafe();
                        client.Hours = Convert.ToInt32(row["nhours"]);
                        client.Minutes = Convert.ToInt32(row["nminutes"]);
                        client.DoctorName = row["Dr_name"].ToStringSafe();
                        client.DateCreated = row["tadded"].GetValidDate();
                        client.DateModified = DateTime.Now;

                        // Check Patient Number
                        var patientNumberExists = sqliteConnection.ClientPatientNumberExists(client).Value;

                        // When the patient number is already taken, GetNextPatientCode supplies a
                        // new one. If that call fails (Key false), the client keeps its original
                        // number.
                        if (patientNumberExists)
                        {
                            var result = sqliteConnection.GetNextPatientCode();

                            if (result.Key)
                            {
                                client.PatientNumber = result.Value;
                            }
                        }

                        // Insert Record
                        var saveResult = sqliteConnection.InsertClientRecords(new List<ClientInformation> { client }, out var rows, true);

                        // The client is inserted as a one-element list, and success needs both a
                        // success flag and at least one affected row.
                        if (saveResult.Success && rows > 0)
                        {
                            // The new SQLite ID is read back this way because the notes and client
                            // protocols have to be linked to it.
                            var clientResult = sqliteConnection.GetClientRecordLastInserted();

                            if (clientResult != null && clientResult.Success && clientResult.Client != null)
                            {
                                // The old FoxPro client_id selects the source notes and modes, and
                                // the new ID links the copies to the inserted client.
                                var insertClientNotesResult = InsertClientNotes(oleConnection, sqliteConnection, oldClientId, clientResult.Client.ID, clientIssue);
                                var insertClientProtocolsResult = false;

                                // Client protocols are attempted only when the notes succeeded. A
                                // failed note import leaves insertClientProtocolsResult false.
                                if (insertClientNotesResult)
                                {
                                    insertClientProtocolsResult = InsertClientProtocols(oleConnection, sqliteConnection, oldClientId, clientResult.Client.ID, clientIssue);
                                }

                                // Rollback by new client ID. The client row is deleted and its
                                // notes, client protocols and client frequency pairs are cleared,
                                // whichever of the two steps failed.
                                if (!insertClientNotesResult || !insertClientProtocolsResult)
                                {
                                    overallResult = false;

                                    sqliteConnection.DeleteClient(clientResult.Client.ID, out int deleteClientResultRows);
                                    sqliteConnection.ClearClientNotes(clientResult.Client.ID, out int deleteClientNoteResultRows);
                                    sqliteConnection.ClearClientProtocolRecords(clientResult.Client.ID, out int deleteClientProtocolResultRows);
                                    sqliteConnection.ClearClientFrequencyPairs(clientResult.Client.ID, out int deleteClientFrequencyPairResultRows);
                                }
                            }
                            else
                            {
                                // No ID is available here, so nothing can be attached or rolled
                                // back. The client row stays, with only the failure recorded.
                                overallResult = false;
                                var error = "Failed to retrieve inserted Client: " + client.FirstName + " " + client.LastName + ". Cannot insert Notes or Client Protocols/Frequency Pairs.";

                                clientIssue.Issues.Add(new Issue { Text = error });
                                LoggingMediator.Log(Environment.NewLine + error + Environment.NewLine, LogEventType.Exception);
                            }
                        }
                        else
                        {
                            // The logged text joins first and last name with no space between
                            // them, unlike the issue text above.
                            overallResult = false;
                            clientIssue.Issues.Add(new Issue { Text = "Failed to insert Client: #" + client.PatientNumber + " - " + client.FirstName + " " + client.LastName });
                            LoggingMediator.Log(string.Format("{0}Failed to insert Client. Details: ID:{1}, Client Name:{2}{3}.{4}", Environment.NewLine, client.ID, client.FirstName, client.LastName, Environment.NewLine), LogEventType.Exception);
                        }
                    }
                    catch (Exception ex)
                    {
                        // clientIssue is still null only when the exception came before the issue
                        // lookup, for example from the client_id conversion. In that case only the
                        // log mediator receives the error.
                        overallResult = false;

                        if (clientIssue != null)
                        {
                            clientIssue.Issues.Add(new Issue { Text = "Import Failure. Caught in catch: " + ex.Message });
                        }

                        LoggingMediator.Log(ex, LogEventType.Warning);
                    }
                }

                sqliteConnection.Close();
            }

            // Log Issues
            foreach (var issue in clientIssues)
            {
                var hasClientIssues = issue.Issues.Count > 0;
                var hasNoteIssues = issue.NoteIssues.Count > 0;
                // Client protocol problems count when a protocol entry has issues of its own, or
                // when any of its frequency pair entries has one.
                var hasClientProtocolIssues = issue.ClientProtocolIssues.Any(x => x.Issues.Count > 0) ||
                                              issue.ClientProtocolIssues.Any(x => x.ClientFrequencyPairIssues.Any(y => y.Issues.Count > 0));

                if (hasClientIssues || hasNoteIssues || hasClientProtocolIssues)
                {
                    // The number passed to AppendSubLog is the indent level. The client heading is
                    // level 1, its issues and protocol headings level 2, protocol details level 3
                    // and frequency pair texts level 4.
                    _importLog.AppendSubLog("Issues Found - Name: " + issue.Name.Trim() + " | Patient Number: " + issue.PatientNumber.Trim(), 1, false);

                    if (hasClientIssues)
                    {
                        foreach (var clientIssue in issue.Issues)
                        {
                            _importLog.AppendSubLog(clientIssue.Text, 2, false);
                        }
                    }

                    if (hasNoteIssues)
                    {
                        foreach (var noteIssue in issue.NoteIssues)
                        {
                            _importLog.AppendSubLog(noteIssue.Text, 2, false);
                        }
                    }

                    if (hasClientProtocolIssues)
                    {
                        foreach (var protocolIssue in issue.ClientProtocolIssues)
                        {
                            var hasProtocolIssues = protocolIssue.Issues.Count > 0;
                            var hasProtocolFrequencyPairIssues = protocolIssue.ClientFrequencyPairIssues.Any(x => x.Issues.Count > 0);

                            if (hasProtocolIssues || hasProtocolFrequencyPairIssues)
                            {
                                _importLog.AppendSubLog($"Client Protocol Issues: Name: {protocolIssue.Name} | Sequence No.: {protocolIssue.SequenceNumber}", 2, false);

                                if (hasProtocolIssues)
                                {
                                    foreach (var cpIssue in protocolIssue.Issues)
                                    {
                                        _importLog.AppendSubLog(cpIssue.Text, 3, false);
                                    }
                                }

                                if (hasProtocolFrequencyPairIssues)
                                {
                                    _importLog.AppendSubLog("Frequency Pair Issues:", 3, false);

                                    foreach (var frequencyPairIssue in protocolIssue.ClientFrequencyPairIssues)
                                    {
                                        if (frequencyPairIssue.Issues.Count > 0)
                                        {
                                            foreach (var fpIssue in frequencyPairIssue.Issues)
                                            {
                                                _importLog.AppendSubLog(fpIssue.Text, 4, false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return overallResult;
        }

        /// <summary>
        /// Copies the FoxPro notes of one old client to the new client ID. All notes are checked
        /// first and then inserted in a single call. A single invalid note means none are inserted,
        /// and the method returns false, which makes InsertClients roll the client back.
        /// </summary>
        public bool InsertClientNotes(OleDbConnection oleConnection, SQLiteConnection sqliteConnection, int oldClientId, int newClientId, ClientIssue clientIssue)
        {
            var overallResult = true;

            // These checks throw instead of returning false, so the exception reaches the
            // per-client catch in InsertClients.
            if (oleConnection == null || oleConnection.State != ConnectionState.Open) throw new Exception("OLEDB Connection was invalid");
            if (sqliteConnection == null || sqliteConnection.State != ConnectionState.Open) throw new Exception("SQLite Connection was invalid");

            var noteTable = new DataTable();

            // The positional ? parameter is bound to the old FoxPro client_id, not the new SQLite
            // ID.
            var oleCommand = new OleDbCommand("SELECT * FROM notes WHERE client_id = ?", oleConnection);
            oleCommand.Parameters.AddWithValue("client_id", oldClientId);

            var oleAdapter = new OleDbDataAdapter(oleCommand);
            oleAdapter.Fill(noteTable);

            var noteErrors = 0;
            var noteInfos = new List<ClientNoteInformation>();

            // Each note is checked in its own try, so one failure is counted without stopping the
            // rest from being checked.
            foreach (DataRow noteRow in noteTable.Rows)
            {
                try
                {
                    // The creation date is read with ToDateTimeSafe, while the other tables in
                    // this class use GetValidDate.
                    var noteInfo = new ClientNoteInformation
                    {
                        ClientID = newClientId,
                        Note = noteRow["note"].ToStringSafe(),
                        DateCreated = noteRow["tadded"].ToDateTimeSafe()
                    };

                    // The check returns a pair: Key tells whether the note is valid, and Value is
                    // the message that goes into the issue list.
                    var validCheck = noteInfo.ValidClientNote();

                    if (validCheck.Key)
                    {
                        noteInfos.Add(noteInfo);
                    }
                    else
                    {
                        // Both the flag and the counter are set. The counter decides below whether
                        // any insert is tried.
                        overallResult = false;
                        noteErrors++;

                        clientIssue.NoteIssues.Add(new ClientNoteIssue { Text = validCheck.Value });
                    }
                }
                catch (Exception ex)
                {
                    overallResult = false;
                    noteErrors++;

                    clientIssue.NoteIssues.Add(new ClientNoteIssue { Text = "Caught error while importing note (" + ex.Message + ")." });
                }
            }

            // With no note rows, noteErrors is 0 and an empty list is passed to the insert, which
            // refuses it; the method returns true.
            if (noteErrors > 0)
            {
                overallResult = false;
            }
            else
            {
                // The insert runs only when every note passed its check.
                var insertNotesResult = sqliteConnection.InsertClientNoteRecords(noteInfos, out int rows, false);

                // A failed insert counts only when there was something to insert.
                if (noteInfos.Count > 0 && !insertNotesResult.Success)
                {
                    overallResult = false;
                    clientIssue.NoteIssues.Add(new ClientNoteIssue { Text = "Failed to insert Notes: " + insertNotesResult.FailureInformation });
                }
            }

            return overallResult;
        }
        #endregion

        #region Protocol Methods
        /// <summary>
        /// Imports the FoxPro bank_mode rows as stored protocols. Blank names are skipped. A name
        /// already stored is kept when it is a standard protocol or has the same total duration. A
        /// non-standard stored protocol with a different duration is imported under a unique new
        /// name. Each new protocol is inserted, read back for its ID, given its frequency pairs,
        /// and deleted again if the pairs fail. Any gathered issue makes the result false.
        /// </summary>
        public bool InsertProtocols(OleDbConnection oleConnection, string sql)
        {
            var overallResult = true;

            var table = new DataTable();

            var command = new OleDbCommand(sql, oleConnection);
            var adapter = new OleDbDataAdapter(command);
            adapter.Fill(table);

            // Protocols and their frequency pairs all go through this connection, chosen by
            // _isNetworkImport.
            using (var sqliteConnection = _isNetworkImport ? DatabaseUtilities.ConnectToDataBase() : DatabaseUtilities.ConnectToLocalDatabase("")) // Merge or Overwrite
            {
                sqliteConnection.Open();

                var protocolIssues = new List<string>();

                foreach (DataRow row in table.Rows)
                {
                    try
                    {
                        var protocol = new ProtocolInformation();

                        // bankt_id is the FoxPro key that links this protocol to its bank_program
                        // frequency pair rows.
                        var oldProtocolId = Convert.ToInt32(row["bankt_id"]);
                        var protocolName = row["modename"].ToStringSafe();
                        // The name is normalised before the blank test and before the name lookup,
                        // so both see the same value.
                        protocolName = protocolName.ToNonEmptyTrimmedString();

                        var protocolCode = row["mode_code"].ToStringSafe();
                        var isStandardProtocol = false;
                        var isExistingProtocol = false;
                        var isBlankProtocol = false;

                        // A default response with no Protocol lets blank rows skip the database
                        // lookup while the checks below can still read .Protocol.
                        var sqliteProtocolResponse = new GetProtocolByNameResponse { Success = false, Protocol = null };
                        List<FrequencyPairInformation> oleFrequencyPairs = null;

                        // Skip Blank Protocol
                        if (protocolName.IsNullOrWhiteSpace() || protocolName.Equals("** New Mode **", StringComparison.OrdinalIgnoreCase))
                        {
                            isBlankProtocol = true;
                        }
                        else
                        {
                            // A name match is the only way an existing stored protocol is
                            // recognised.
                            sqliteProtocolResponse = sqliteConnection.GetProtocolByName(new GetProtocolByNameRequest { ProtocolName = protocolName });
                        }

                        // Retrieve the SQLite Protocol
                        if (!isBlankProtocol && sqliteProtocolResponse.Protocol != null)
                        {
                            // The protocol counts as existing until a duration mismatch below
                            // clears the flag.
                            isExistingProtocol = true;

                            // A stored standard protocol is neither compared nor reinserted, and
                            // no issue is recorded for it.
                            isStandardProtocol = sqliteProtocolResponse.Protocol.IsStandard;

                            // Only need to check if not standard protocol as Standard Protocols will just be replaced and authors won't change
                            if (!isStandardProtocol)
                            {
                                // Retrieve FrequencyPairs for OLE Protocol
                                oleFrequencyPairs = GetFrequencyPairs(oleConnection, sqliteConnection, oldProtocolId, protocolName);
                                
                                // A null list means GetFrequencyPairs has already logged the
                                // reason. The protocol is then dropped and the result set to
                                // false.
                                if (oleFrequencyPairs != null)
                                {
                                    // Get SQLite Frequency Pairs
                                    var sqliteFrequencyPairs = sqliteConnection.GetFrequencyPairsByProtocolID(sqliteProtocolResponse.Protocol.ID);

                                    // If the stored pairs cannot be read, the protocol stays
                                    // "existing" and is reported as already present.
                                    if (sqliteFrequencyPairs != null)
                                    {
                                        // Equal durations mean the stored protocol is treated as
                                        // the same one. Different durations mean the source
                                        // protocol is imported as a new record.
                                        if (sqliteFrequencyPairs.FrequencyPairs.GetProtocolDuration() != oleFrequencyPairs.GetProtocolDuration())
                                        {
                                            isExistingProtocol = false;

                                            // Add the correction
                                            var uniqueProtocolName = protocolName.UniqueProtocolName();

                                            // An empty unique name means no new name could be
                                            // made, so this row is reported and skipped.
                                            if (uniqueProtocolName.IsNullOrWhiteSpace())
                                            {
                                                protocolIssues.Add("Unable to import new Protocol: " + protocolName + ". A Protocol with the same name was found, but was different. Failed to update name.");
                                                continue;
                                            }
                                            else
                                            {
                                                // The new name is used for the insert, and the pairs
                                                // already read are reused for it.
                                                protocolName = uniqueProtocolName;
                                                _importLog.AppendSubLog("Protocol had a duplicate name. Renamed Protocol to: '" + uniqueProtocolName + ".'", 1, false);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // No issue text is added here. The reason lies in the sub-log
                                    // that GetFrequencyPairs wrote.
                                    overallResult = false;
                                    continue;
                                }
                            }
                        }

                        // Only non-blank rows that are either new names or renamed duplicates
                        // reach the insert.
                        if (!isStandardProtocol && !isBlankProtocol && !isExistingProtocol)
                        {
                            // Create Protocol to Insert
                            protocol.ProtocolName = protocolName;
                            // The name is used for both ProtocolName and ProtocolFullName.
                            protocol.ProtocolCode = protocolCode;
                            protocol.ProtocolFullName = protocolName;

                            // Imported protocols are marked as not cloned and not standard.
                            protocol.ClonedFromID = 0;
                            protocol.DateCreated = row["tadded"].GetValidDate();
                            protocol.DateModified = row["trev"].GetValidDate();

                            protocol.IsStandard = false;

                            // Validate Protocol
                            var validRecord = protocol.ValidProtocol();

                            // An invalid protocol is not inserted, and the validation message is
                            // reported as an issue.
                            if (validRecord.Key)
                            {
                                // The insert does not give back the new ID, so the protocol is
                                // looked up afterwards by its creation date, code and trimmed
                                // name.
                                var insertProtocolResult = sqliteConnection.InsertProtocolRecords(new List<ProtocolInformation> { protocol }, out int rows, true);

                                if (insertProtocolResult != null && insertProtocolResult.Success)
                                {
                                    // Retrieve newly inserted Protocol
                                    var newProtocolResult = sqliteConnection.GetProtocolByDetails(new GetProtocolByDetailsRequest { DateCreated = protocol.DateCreated.ToShortDateString(), ProtocolCode = protocol.ProtocolCode, ProtocolName = protocol.ProtocolName.Trim() });

                                    // Only a positive ID is accepted, because the frequency pairs
                                    // need a real key to link to.
                                    if (newProtocolResult.Protocol != null && newProtocolResult.Protocol.ID > 0)
                                    {
                                        // Import FrequencyPairs
                                        var insertFrequencyPairResult = false;

                                        // Problem Importing FrequencyPairs. Report non issue if blank.
                                        if (oleFrequencyPairs == null)
                                        {
                                            // The null case covers new names: their pairs have not
                                            // been read yet, so they are read and inserted here
                                            // using the new protocol ID.
                                            insertFrequencyPairResult = InsertFrequencyPairs(oleConnection, sqliteConnection, oldProtocolId, newProtocolResult.Protocol.ID, newProtocolResult.Protocol.ProtocolName);
                                        }
                                        else
                                        {
                                            // The reused pairs still carry the old FoxPro protocol
                                            // ID set by GetFrequencyPairs, so each is pointed at
                                            // the new ID before the insert.
                                            foreach (var fp in oleFrequencyPairs)
                                            {
                                                fp.ProtocolID = newProtocolResult.Protocol.ID;
                                            }

                                            // The list was checked by GetFrequencyPairs as a whole
                                            // and is inserted in one call.
                                            insertFrequencyPairResult = sqliteConnection.InsertFrequencyPairRecords(oleFrequencyPairs, out int frequencyPairsInsertRows, false).Success;
                                        }

                                        if (!insertFrequencyPairResult)
                                        {
                                            // The just-inserted protocol is deleted again, so no
                                            // protocol remains stored without its frequency pairs.
                                            sqliteConnection.DeleteProtocolRecord(newProtocolResult.Protocol.ID, out int deleteRows);
                                            overallResult = false;
                                        }
                                    }
                                    else
                                    {
                                        // The inserted protocol stays in place without frequency
                                        // pairs, and the issue is reported.
                                        var protocolFindFailure = "Failed to retrieve newly inserted Protocol: '" + protocol.ProtocolName + "'. Cannot check for Frequency Pairs.";
                                        protocolIssues.Add(protocolFindFailure);

                                        LoggingMediator.Log(Environment.NewLine + protocolFindFailure + Environment.NewLine, LogEventType.Error);
                                    }
                                }
                                else
                                {
                                    // A null result or an unsuccessful one both end up here.
                                    var protocolInsertFailure = "Failed to insert data conversion Protocol: '" + protocol.ProtocolName + "'.";
                                    protocolIssues.Add(protocolInsertFailure);

                                    LoggingMediator.Log(Environment.NewLine + protocolInsertFailure + Environment.NewLine, LogEventType.Error);
                                }
                            }
                            else
                            {
                                // Value carries the validation message from ValidProtocol.
                                protocolIssues.Add(validRecord.Value);
                            }
                        }
                        else
                        {
                            // Existing non-standard protocols with the same duration are listed as
                            // not imported. Because every listed issue makes the result false, an
                            // import that only meets duplicates still returns false.
                            if (isExistingProtocol && !isStandardProtocol)
                            {
                                protocolIssues.Add("Did not import Protocol: " + protocolCode + " - '" + protocolName + "' (Already exists).");
                            }

                            // The message tells an empty name apart from the placeholder name.
                            if (isBlankProtocol)
                            {
                                if (protocolName.IsNullOrWhiteSpace())
                                {
                                    protocolIssues.Add("Did not import Protocol: " + protocolCode + " - '' (No Name).");
                                }
                                else
                                {
                                    protocolIssues.Add("Did not import Protocol: " + protocolCode + " - '** New Mode **' (Blank Protocol).");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception such as a DBNull bankt_id is listed here but does not stop
                        // the remaining rows.
                        protocolIssues.Add("Issue while importing Protocol. Caught in catch. (" + ex.Message + ")");
                    }
                }

                sqliteConnection.Close();

                // Every gathered issue, including the "already exists" messages, sets the result
                // to false and so makes ConvertData show the log.
                if (protocolIssues.Count > 0)
                {
                    _importLog.AppendSubLog("The following Protocols had issues:" + Environment.NewLine + protocolIssues.ToDotPointList(), 1, false);
                    overallResult = false;
                }
            }

            return overallResult;
        }

        /// <summary>
        /// Inserts FrequencyPairs for a Protocol using OLE and SQLite Protocol IDs
        /// </summary>
        public bool InsertFrequencyPairs(OleDbConnection oleConnection, SQLiteConnection sqliteConnection, int oldProtocolId, int newProtocolId, string protocolName)
        {
            // These guards throw instead of returning false, and the exception reaches the per-row
            // catch in InsertProtocols.
            if (oleConnection == null || oleConnection.State != ConnectionState.Open) throw new Exception("OLEDB Connection was invalid");
            if (sqliteConnection == null || sqliteConnection.State != ConnectionState.Open) throw new Exception("SQLite Connection was invalid");

            var frequencyPairTable = new DataTable();

            // Frequency pairs are the bank_program rows that carry the old protocol's bankt_id.
            var oleCommand = new OleDbCommand("SELECT * FROM bank_program WHERE bankt_id = ?", oleConnection);
            oleCommand.Parameters.AddWithValue("bankt_id", oldProtocolId);

            var oleAdapter = new OleDbDataAdapter(oleCommand);
            oleAdapter.Fill(frequencyPairTable);

            var frequencyPairIssues = new List<string>();
            var frequencyPairInfos = new List<FrequencyPairInformation>();

            // Insert Frequency Pairs
            foreach (DataRow frequencyPairRow in frequencyPairTable.Rows)
            {
                // Each row is read in its own try, and any failure becomes an issue string that
                // fails the whole protocol below.
                try
                {
                    var frequencyPair = new FrequencyPairInformation();

                    frequencyPair.Ctop = frequencyPairRow["ctop"].ToStringSafe();
                    // Convert.ToInt32 throws on DBNull, so a row with an empty current or duration
                    // value lands in the catch.
                    frequencyPair.Current = Convert.ToInt32(frequencyPairRow["current"]);
                    frequencyPair.DateCreated = frequencyPairRow["tadded"].GetValidDate();
                    frequencyPair.DateModified = frequencyPairRow["trev"].GetValidDate();
                    frequencyPair.Duration = Convert.ToInt32(frequencyPairRow["duration"]);
                    frequencyPair.Frequency1 = frequencyPairRow["freq1"].ToDecimalSafe();
                    frequencyPair.Frequency2 = frequencyPairRow["freq2"].ToDecimalSafe();
                    // The pair is linked to the new SQLite protocol ID. GetFrequencyPairs uses the
                    // old ID here instead.
                    frequencyPair.ProtocolID = newProtocolId;
                    // seq is read as a number and then converted. Convert.ToInt32 rounds a
                    // fraction to the nearest integer, with ties going to the even number, so 2.5
                    // becomes 2.
                    frequencyPair.Sequence = Convert.ToInt32(frequencyPairRow["seq"].ToDecimalSafe());
                    var polarity = frequencyPairRow["polarity"].ToStringSafe();

                    // An empty polarity or waveshape skips the row with an issue, and that makes
                    // the whole protocol fail.
                    if (polarity != null && !polarity.IsNullOrWhiteSpace())
                    {
                        frequencyPair.Polarity = Utilities.StringToPolarity(polarity);
                    }
                    else
                    {
                        frequencyPairIssues.Add($"SEQ: {frequencyPair.Sequence} (Polarity was empty).");
                        continue;
                    }

                    var waveShape = frequencyPairRow["waveshape"].ToStringSafe();

                    if (waveShape != null && !waveShape.IsNullOrWhiteSpace())
                    {
                        frequencyPair.Waveshape = Utilities.StringToWaveShape(waveShape);
                    }
                    else
                    {
                        frequencyPairIssues.Add($"SEQ: {frequencyPair.Sequence} (Waveshape was empty).");
                        continue;
                    }


                    // Validate Frequency Pair
                    var validFrequencyPair = frequencyPair.ValidFrequencyPair();

                    if (validFrequencyPair.Key)
                    {
                        frequencyPairInfos.Add(frequencyPair);
                    }
                    else
                    {
                        frequencyPairIssues.Add(validFrequencyPair.Value);
                    }
                }
                catch (Exception ex)
                {
                    frequencyPairIssues.Add("Issue importing Frequency Pair. Caught in Catch. (" + ex.Message + ")");
                }
            }

            // Check Sequences, Currents and Durations
            var sequenceIssue = frequencyPairInfos.SequenceCheck();

            // A sequence problem is only logged and does not stop the insert.
            if (!sequenceIssue.IsNullOrWhiteSpace())
            {
                // Non critical issue
                _importLog.AppendSubLog("Protocol '" + protocolName + "': " + sequenceIssue + ".", 1, false);
            }

            // This check comes before the issues check. A protocol whose rows all failed is logged
            // as having no pairs, and its individual issues are not listed.
            if (frequencyPairInfos.Count == 0)
            {
                _importLog.AppendSubLog("Protocol '" + protocolName + "': had no Frequency Pairs, and thus was not imported.", 1, false);
                return false;
            }

            // Even one bad row rejects the protocol, so a protocol is never stored with only part
            // of its pairs.
            if (frequencyPairIssues.Count > 0)
            {
                _importLog.AppendSubLog("Protocol '" + protocolName + "': had Frequency Pairs with issues during import:" + Environment.NewLine + frequencyPairIssues.ToDotPointList(), 1, false);
                return false;
            }

            // A failed insert returns false, so the caller deletes the protocol again.
            return sqliteConnection.InsertFrequencyPairRecords(frequencyPairInfos, out int rows, false).Success;
        }

        /// <summary>
        /// Reads and checks a protocol's bank_program rows in the same way as InsertFrequencyPairs
        /// but writes nothing. Each pair keeps the old FoxPro protocol ID. It returns the list, or
        /// null when there are no valid pairs or any row had an issue, and logs the reason either
        /// way. InsertProtocols uses it to compare durations and later reuses the list for the
        /// insert.
        /// </summary>
        List<FrequencyPairInformation> GetFrequencyPairs(OleDbConnection oleConnection, SQLiteConnection sqliteConnection, int oldProtocolId, string protocolName)
        {
            if (oleConnection == null || oleConnection.State != ConnectionState.Open) throw new Exception("OLEDB Connection was invalid");
            if (sqliteConnection == null || sqliteConnection.State != ConnectionState.Open) throw new Exception("SQLite Connection was invalid");
            
            var frequencyPairTable = new DataTable();

            // This is the same query as in InsertFrequencyPairs, keyed by the old bankt_id.
            var oleCommand = new OleDbCommand("SELECT * FROM bank_program WHERE bankt_id = ?", oleConnection);
            oleCommand.Parameters.AddWithValue("bankt_id", oldProtocolId);

            var oleAdapter = new OleDbDataAdapter(oleCommand);
            oleAdapter.Fill(frequencyPairTable);

            var frequencyPairIssues = new List<string>();
            var frequencyPairInfos = new List<FrequencyPairInformation>();

            // Insert Frequency Pairs
            foreach (DataRow frequencyPairRow in frequencyPairTable.Rows)
            {
                try
                {
                    var frequencyPair = new FrequencyPairInformation();

                    frequencyPair.Ctop = frequencyPairRow["ctop"].ToStringSafe();
                    frequencyPair.Current = Convert.ToInt32(frequencyPairRow["current"]);
                    frequencyPair.DateCreated = frequencyPairRow["tadded"].GetValidDate();
                    frequencyPair.DateModified = frequencyPairRow["trev"].GetValidDate();
                    frequencyPair.Duration = Convert.ToInt32(frequencyPairRow["duration"]);
                    frequencyPair.Frequency1 = frequencyPairRow["freq1"].ToDecimalSafe();
                    frequencyPair.Frequency2 = frequencyPairRow["freq2"].ToDecimalSafe();
                    // The old ID is a placeholder. InsertProtocols overwrites it with the new
                    // SQLite ID before inserting.
                    frequencyPair.ProtocolID = oldProtocolId;
                    frequencyPair.Sequence = Convert.ToInt32(frequencyPairRow["seq"].ToDecimalSafe());
                    var polarity = frequencyPairRow["polarity"].ToStringSafe();

                    if (polarity != null && !polarity.IsNullOrWhiteSpace())
                    {
                        frequencyPair.Polarity = Utilities.StringToPolarity(polarity);
                    }
                    else
                    {
                        frequencyPairIssues.Add($"SEQ: {frequencyPair.Sequence} (Polarity was empty).");
                        continue;
                    }

                    var waveShape = frequencyPairRow["waveshape"].ToStringSafe();

                    if (waveShape != null && !waveShape.IsNullOrWhiteSpace())
                    {
                        frequencyPair.Waveshape = Utilities.StringToWaveShape(waveShape);
                    }
                    else
                    {
                        frequencyPairIssues.Add($"SEQ: {frequencyPair.Sequence} (Waveshape was empty).");
                        continue;
                    }


                    // Validate Frequency Pair
                    var validFrequencyPair = frequencyPair.ValidFrequencyPair();

                    if (validFrequencyPair.Key)
                    {
                        frequencyPairInfos.Add(frequencyPair);
                    }
                    else
                    {
                        frequencyPairIssues.Add(validFrequencyPair.Value);
                    }
                }
                catch (Exception ex)
                {
                    frequencyPairIssues.Add("Issue importing Frequency Pair. Caught in Catch. (" + ex.Message + ")");
                }
            }

            // Check Sequences, Currents and Durations
            var sequenceIssue = frequencyPairInfos.SequenceCheck();

            if (!sequenceIssue.IsNullOrWhiteSpace())
            {
                // Non critical issue
                _importLog.AppendSubLog("Protocol '" + protocolName + "': " + sequenceIssue + ".", 1, false);
            }

            if (frequencyPairInfos.Count == 0)
            {
                _importLog.AppendSubLog("Protocol '" + protocolName + "': had no Frequency Pairs, and thus was not imported.", 1, false);
                // Null, not an empty list, signals failure. InsertProtocols treats null as a
                // reason to drop the protocol.
                return null;
            }

            if (frequencyPairIssues.Count > 0)
            {
                _importLog.AppendSubLog("Protocol '" + protocolName + "': had Frequency Pairs with issues during import:" + Environment.NewLine + frequencyPairIssues.ToDotPointList(), 1, false);
                return null;
            }

            // Reaching this point means every row parsed, passed its check and was added.
            return frequencyPairInfos;
        }
        #endregion

        #region Client Protocol 
        /// <summary>
        /// Attempts to insert Client Protocols (And their Frequency Pairs) for a corresponding client.
        /// </summary>
        public bool InsertClientProtocols(OleDbConnection oleConnection, SQLiteConnection sqliteConnection, int oldClientId, int newClientId, ClientIssue cIssue)
        {
            // Copies the FoxPro mode rows of one client as client protocols, linked by name to
            // stored protocols. It renumbers them 1..n, inserts them together, reads them back for
            // their new IDs, and then imports each one's frequency pairs. Any invalid row means
            // nothing is inserted. The first frequency pair failure stops the loop, and false
            // makes InsertClients roll the client back.
            var overallResult = true;

            if (oleConnection == null || oleConnection.State != ConnectionState.Open) throw new Exception("OLEDB Connection was invalid");
            if (sqliteConnection == null || sqliteConnection.State != ConnectionState.Open) throw new Exception("SQLite Connection was invalid");

            var clientProtocolTable = new DataTable();

            // The positional parameter is bound to the old FoxPro client_id.
            var oleCommand = new OleDbCommand("SELECT * FROM mode WHERE client_id = ?", oleConnection);
            oleCommand.Parameters.AddWithValue("client_id", oldClientId);

            var oleAdapter = new OleDbDataAdapter(oleCommand);
            oleAdapter.Fill(clientProtocolTable);

            // Insert Client Protocols
            var protocolErrors = 0;
            var clientProtocolInformation = new List<ClientProtocolInformation>();
            // Maps each old FoxPro mode_id to its record, so the old ID can be found again after
            // the insert. Dictionary.Add throws on a duplicate mode_id, and that exception goes to
            // the per-client catch in InsertClients.
            var protocolMap = new Dictionary<int, ClientProtocolInformation>();

            // Unlike the other row loops, this loop has no try, so a conversion error ends the
            // whole method.
            foreach (DataRow row in clientProtocolTable.Rows)
            {
                var cp = new ClientProtocolInformation();
                // cp.ID holds the old mode_id only until the insert. It serves as the map key and
                // is not the SQLite ID.
                cp.ID = Convert.ToInt32(row["mode_id"]);
                cp.ClientID = newClientId;
                cp.ProtocolName = row["modename"].ToStringSafe().Trim();
                cp.Sequence = Convert.ToInt32(row["mode_seq"]);
                cp.Instr2 = row["instr_2"].ToStringSafe();
                cp.Note = row["modenote"].ToStringSafe();
                cp.DateCreated = row["tadded"].GetValidDate();
                cp.DateModified = row["trev"].GetValidDate();

                // Every row gets an issue entry, whether or not it is valid. The report later
                // shows only the entries that have issues.
                var clientProtocolIssue = new ClientProtocolIssue { Name = cp.ProtocolName, SequenceNumber = cp.Sequence };
                cIssue.ClientProtocolIssues.Add(clientProtocolIssue);

                var validRecord = cp.ValidClientProtocol();

                if (!validRecord.Key)
                {
                    protocolErrors++;
                    clientProtocolIssue.Issues.Add(new Issue { Text = validRecord.Value });
                }
                else
                {
                    // Check ProtocolName is something
                    if (!cp.ProtocolName.IsNullOrWhiteSpace())
                    {
                        // If no stored protocol has this name, ProtocolID keeps its default, and
                        // the client protocol is still inserted.
                        var protocolResponse = sqliteConnection.GetProtocolByName(new GetProtocolByNameRequest { ProtocolName = cp.ProtocolName });

                        if (protocolResponse != null && protocolResponse.Protocol != null && protocolResponse.Protocol.ID > 0)
                        {
                            cp.ProtocolID = protocolResponse.Protocol.ID;
                        }

                        // The same object goes into both the list and the map. The renumbering
                        // below therefore changes the sequence seen by the matching step as well.
                        clientProtocolInformation.Add(cp);
                        protocolMap.Add(cp.ID, cp);
                    }
                    else
                    {
                        overallResult = false;
                        var error = string.Format("Unable to insert Protocol. Client Protocol Name was empty. Details: SEQ#: {0} Name: {1}.", cp.Sequence, cp.ProtocolName);

                        protocolErrors++;
                        LoggingMediator.Log(Environment.NewLine + error + Environment.NewLine, LogEventType.Exception);
                        clientProtocolIssue.Issues.Add(new Issue { Text = "Unable to insert Protocol. Client Protocol Name was empty." });
                    }
                }
            }

            // Re-Sort Sequences: For ease of use we move things around in case insertion fails of one protocol.e
            var sequence = 1;
            // Only the first out-of-order sequence is reported, to avoid one message per row after
            // a gap.
            var isSequenceOutOfOrderSet = false;

            // Sorting before renumbering keeps the source order. For example, sequences 2, 5 and 7
            // become 1, 2 and 3, and "Expected 1, but is 2" is reported once.
            foreach (var cp in clientProtocolInformation.OrderBy(x => x.Sequence))
            {
                // A sequence below 1 is reported, and the entry is still given the next number.
                if (cp.Sequence < 1)
                {
                    _showLog = true;
                    cIssue.ClientProtocolIssues.FirstOrDefault(x => x.Name.Equals(cp.ProtocolName)).Issues.Add(new Issue { Text = "Client Protocol had no sequence number." });
                }
                else
                {
                    // The issue is attached to the first entry with the same name.
                    if (sequence != cp.Sequence && !isSequenceOutOfOrderSet)
                    {
                        cIssue.ClientProtocolIssues.FirstOrDefault(x => x.Name.Equals(cp.ProtocolName)).Issues.Add(new Issue { Text = string.Format("Client Protocol Sequence was out of order. Expected {0}, but is {1}. Fix attempted. Please ensure new sequence is correct.", sequence, cp.Sequence) });
                        _showLog = true;
                        isSequenceOutOfOrderSet = true;
                    }
                }

                // This renumbering happens even when errors were counted; in that case nothing is
                // inserted anyway.
                cp.Sequence = sequence;
                sequence++;
            }

            // Any invalid or unnamed row cancels the insert for the whole client.
            if (protocolErrors > 0)
            {
                overallResult = false;
            }
            else
            {
                // The list is inserted in the new 1..n order.
                var insertCpResult = sqliteConnection.InsertClientProtocolRecords(clientProtocolInformation.OrderBy(x => x.Sequence).ToList(), out int insertedClientProtocols);

                // A failed insert of a non-empty list is reported and returns false, so the caller
                // rolls the client back.
                if (insertCpResult != null && insertCpResult.Success && insertedClientProtocols > 0)
                {
                    // We need to assignt the newly inserted Client Protocol ID for the Client Frequency Pair Insert
                    var clientProtocolToClientProtocolResult = sqliteConnection.GetClientProtocolsRecordsByID(newClientId);

                    // If the read-back fails or returns nothing, no frequency pairs are imported
                    // and the result keeps its current value.
                    if (clientProtocolToClientProtocolResult != null && clientProtocolToClientProtocolResult.Success && clientProtocolToClientProtocolResult.Protocols != null && clientProtocolToClientProtocolResult.Protocols.Count > 0)
                    {
                        // Cross Check the Old Protocols to the new
                        foreach (var cp in clientProtocolToClientProtocolResult.Protocols)
                        {
                            // -1 stays when no old record matches, which fails the client.
                            var cpOldId = -1;

                            // Old and new client protocols are matched by trimmed,
                            // case-insensitive name and by the renumbered sequence, so two client
                            // protocols that share a name each find their own old mode_id.
                            foreach (var pm in protocolMap)
                            {
                                // This matching works only because the renumbering changed the
                                // same objects that the map holds.
                                if (pm.Value != null && pm.Value.ProtocolName.Trim().Equals(cp.ProtocolName.Trim(), StringComparison.OrdinalIgnoreCase) && pm.Value.Sequence == cp.Sequence)
                                {
                                    cpOldId = pm.Value.ID;
                                    break;
                                }
                            }

                            // Any protocol with no match, or any failed frequency pair import,
                            // stops the loop at once. The client protocols left over are then
                            // removed by the client rollback in InsertClients.
                            if (cpOldId > 0)
                            {
                                // With duplicate names, every match goes to the first issue entry
                                // of that name.
                                var cpIssue = cIssue.ClientProtocolIssues.FirstOrDefault(x => x.Name.Equals(cp.ProtocolName));
                                var insertCfpResult = InsertClientFrequencyPairs(oleConnection, sqliteConnection, cpOldId, cp.ID, oldClientId, newClientId, cpIssue, cp.ProtocolName);

                                if (!insertCfpResult)
                                {
                                    overallResult = false;
                                    break;
                                }
                            }
                            else
                            {
                                overallResult = false;
                                break;
                            }
                        }
                    }
                }
                else if (clientProtocolInformation.Count > 0)
                {
                    overallResult = false;
                    cIssue.Issues.Add(new Issue { Text = "Failed to insert Client Protocols: " + insertCpResult?.FailureInformation });
                }
            }

            return overallResult;
        }

        /// <summary>
        /// Copies one client protocol's FoxPro program rows as client frequency pairs, checking
        /// every row before anything is written. It returns false when no valid pair remains or any
        /// row has an issue, and the caller then stops and rolls the client back. Problems are
        /// recorded under cpIssue, which InsertClients writes to the log.
        /// </summary>
        public bool InsertClientFrequencyPairs(OleDbConnection oleConnection, SQLiteConnection sqliteConnection, int oldProtocolId, int newProtocolId, int oldClientId, int newClientId, ClientProtocolIssue cpIssue, string protocolName)
        {
            // These guards throw, and the exception reaches the per-client catch in InsertClients.
            if (oleConnection == null || oleConnection.State != ConnectionState.Open) throw new Exception("OLEDB Connection was invalid");
            if (sqliteConnection == null || sqliteConnection.State != ConnectionState.Open) throw new Exception("SQLite Connection was invalid");

            var clientFrequencyPairTable = new DataTable();

            // The rows are chosen by both the old mode_id and the old client_id.
            var oleCommand = new OleDbCommand("SELECT * FROM program WHERE mode_id = ? AND client_id = ?", oleConnection);
            // OLE DB binds ? placeholders by position, so the order of these two Add calls must
            // match the mode_id, client_id order in the query; the parameter names are not used
            // for binding.
            oleCommand.Parameters.Add("prog_id", OleDbType.Integer).Value = oldProtocolId;
            oleCommand.Parameters.Add("client_id", OleDbType.Integer).Value = oldClientId;

            var oleAdapter = new OleDbDataAdapter(oleCommand);
            oleAdapter.Fill(clientFrequencyPairTable);

            // Insert Client Frequency Pairs
            var clientFrequencyPairsToInsert = new List<ClientFrequencyPairInformation>();

            foreach (DataRow frequencyPairRow in clientFrequencyPairTable.Rows)
            {
                // Declared outside the try, so the catch can tell whether the issue entry was
                // already created.
                ClientFrequencyPairIssue frequencyPairIssue = null;

                try
                {
                    var frequencyPair = new ClientFrequencyPairInformation();

                    // seq is read first, so the issue entry can carry the sequence number before
                    // the other conversions run and possibly throw.
                    frequencyPair.Sequence = Convert.ToInt32(frequencyPairRow["seq"].ToDecimalSafe());
                    frequencyPairIssue = new ClientFrequencyPairIssue { SequenceNumber = frequencyPair.Sequence };

                    frequencyPair.Ctop = frequencyPairRow["ctop"].ToStringSafe();
                    frequencyPair.Mode = frequencyPairRow["mode"].ToStringSafe();
                    // Unlike the stored protocol pairs, client pairs also carry a mode string and
                    // an active flag.
                    frequencyPair.Active = frequencyPairRow["active"].ToBooleanSafe();
                    frequencyPair.Current = Convert.ToInt32(frequencyPairRow["current"]);
                    frequencyPair.DateCreated = frequencyPairRow["tadded"].GetValidDate();
                    frequencyPair.DateModified = frequencyPairRow["trev"].GetValidDate();
                    frequencyPair.Duration = Convert.ToInt32(frequencyPairRow["duration"]);
                    frequencyPair.Frequency1 = frequencyPairRow["freq1"].ToDecimalSafe();
                    frequencyPair.Frequency2 = frequencyPairRow["freq2"].ToDecimalSafe();
                    frequencyPair.ProtocolID = newProtocolId;
                    frequencyPair.ClientID = newClientId;

                    // The entry is added before the polarity and waveshape checks, so those issues
                    // show up under this pair in the report.
                    cpIssue.ClientFrequencyPairIssues.Add(frequencyPairIssue);

                    var polarity = frequencyPairRow["polarity"].ToStringSafe();

                    if (polarity != null && !polarity.IsNullOrWhiteSpace())
                    {
                        frequencyPair.Polarity = Utilities.StringToPolarity(polarity);
                    }
                    else
                    {
                        frequencyPairIssue.Issues.Add(new Issue { Text = $"SEQ: {frequencyPair.Sequence} (Polarity was empty)." });
                        continue;
                    }

                    var waveShape = frequencyPairRow["waveshape"].ToStringSafe();

                    if (waveShape != null && !waveShape.IsNullOrWhiteSpace())
                    {
                        frequencyPair.Waveshape = Utilities.StringToWaveShape(waveShape);
                    }
                    else
                    {
                        frequencyPairIssue.Issues.Add(new Issue { Text = $"SEQ: {frequencyPair.Sequence} (Waveshape was empty)." });
                        continue;
                    }


                    // Validate Frequency Pair
                    var validFrequencyPair = frequencyPair.ValidClientFrequencyPair();

                    if (validFrequencyPair.Key)
                    {
                        clientFrequencyPairsToInsert.Add(frequencyPair);
                    }
                    else
                    {
                        frequencyPairIssue.Issues.Add(new Issue { Text = validFrequencyPair.Value });
                    }
                }
                catch (Exception ex)
                {
                    // An exception thrown before seq was read leaves no entry, so the catch
                    // creates one with sequence -1.
                    if (frequencyPairIssue == null)
                    {
                        frequencyPairIssue = new ClientFrequencyPairIssue { SequenceNumber = -1 };
                    }

                    frequencyPairIssue.Issues.Add(new Issue { Text = "Issue importing Client Frequency Pair. Caught in catch (" + ex.Message + ")" });

                    if (cpIssue != null && !cpIssue.ClientFrequencyPairIssues.Contains(frequencyPairIssue))
                    {
                        cpIssue.ClientFrequencyPairIssues.Add(frequencyPairIssue);
                    }
                }
            }

            // Check Sequences, Currents and Durations
            var sequenceIssue = clientFrequencyPairsToInsert.SequenceCheck();

            // The sequence note goes to cpIssue.Issues, which the failure test below does not
            // count, so it does not fail the import.
            if (!sequenceIssue.IsNullOrWhiteSpace())
            {
                // Non critical issue
                cpIssue.Issues.Add(new Issue { Text = "Protocol '" + protocolName + "': " + sequenceIssue + "." });
            }

            // No valid pair fails the client protocol, and with it the whole client.
            if (clientFrequencyPairsToInsert.Count == 0)
            {
                // These clients really should have Client Frequency Pairs, but if not whatever.
                // The client will just have to reprogram their protocol. This is assumed to be an incredibly rare case
                cpIssue.Issues.Add(new Issue { Text = "Protocol '" + protocolName + "': had no Client Frequency Pairs, and thus was not imported." });

                return false;
            }
            else if (cpIssue.ClientFrequencyPairIssues.Sum(x => x.Issues.Count) > 0)
            {
                // The sum covers every pair entry under cpIssue. That includes entries added by
                // earlier calls that shared this issue object through a duplicate protocol name.
                return false;
            }

            // Rows are written only after every row has passed, in one transaction, so a client
            // protocol gets either all of its frequency pairs or none; a failed insert returns false.
            var insertResult = sqliteConnection.InsertClientFrequencyPairRecords(clientFrequencyPairsToInsert, out int rows, false);

            // The store's failure text is kept under the client protocol's issues for the report.
            if (!insertResult.Success)
            {
                cpIssue.Issues.Add(new Issue { Text = "Protocol '" + protocolName + "': " + insertResult.FailureInformation });
            }

            // The insert's success decides the result, whether or not any sequence note was
            // recorded.
            return insertResult.Success;
        }
        #endregion
    }
}
