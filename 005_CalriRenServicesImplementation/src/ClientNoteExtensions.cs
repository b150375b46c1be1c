/*
 * Reads, inserts and deletes rows of the ClientNote table through extension methods on a SQLite
 * connection, and wraps each outcome in a response object. Every method first passes the
 * connection to DatabaseUtilities.ConnectionIsValid and then builds a parameterized SQLiteCommand.
 * Readers map the columns in the fixed order ID, ClientID, Note, DateCreated into
 * ClientNoteInformation, with Edited set to false. Exceptions inside the try blocks are logged
 * through LoggingMediator and become a response with Success false and a failure message. The
 * insert runs its whole batch inside one transaction so a partial batch can be rolled back, and
 * stored date text is parsed back in a different way by each read method.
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
    /// Stateless: every method works only on the connection and arguments it is given, so calls can
    /// be made in any order.
    /// </summary>
    public static class ClientNoteExtensions
    {
        /// <summary>
        /// Looks up one note by primary key. A noteID below 1 throws before the try block, so that
        /// exception reaches the caller without being logged. A missing row returns a "Note not
        /// found." failure instead of throwing.
        /// </summary>
        public static GetNoteResponse GetNoteRecord(this SQLiteConnection connection, int noteID)
        {
            // Checking if passed connection is OK
            DatabaseUtilities.ConnectionIsValid(connection);
            
            // Performing sanity check
            if (noteID < 1) throw new Exception("Provided Note ID is invalid!");

            // Preparing response
            var result = new GetNoteResponse();

            // Executing...
            try
            {
                // Preparing command
                using (var command = new SQLiteCommand(connection))
                {
                    // Definint Command Text
                    command.CommandText =
@"SELECT
    ID,
    ClientID,
    Note,
    DateCreated
FROM ClientNote
WHERE ID=@ID";
                    
                    // Setting Up Parameters
                    command.Parameters.Add(new SQLiteParameter("@ID", DbType.Int32) { Value = noteID });
                    // Executing
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // Checking if we get anything
                        if (!reader.Read())
                            return new GetNoteResponse() { Success = false, FailureInformation = "Note not found." };
                        // Loading data
                        result.Note = new ClientNoteInformation()
                        {
                            ID = reader.GetInt32(0),
                            ClientID = reader.GetInt32(1),
                            Note = reader.GetString(2),
                            Edited = false
                        };
                        // The date is read leniently. A NULL column or text that DateTime.TryParse
                        // cannot read under the current culture leaves DateCreated unset, and the
                        // lookup still succeeds.
                        DateTime parsedDate;
                        if (!reader.IsDBNull(3) && DateTime.TryParse(reader.GetString(3), out parsedDate))
                        {
                            result.Note.DateCreated = parsedDate;
                        }
                    }
                }
                // Marking response as success and returning
                result.Success = true;
                // This is reached only after the reader and command have been disposed, so the
                // returned note no longer depends on the connection.
                return result;
            }
            catch (Exception ex)
            {
                // Logging an error
                LoggingMediator.Log(ex, LogEventType.Exception);
            }

            // This is reached only when an exception was thrown and logged above. Any partly
            // filled result is discarded.
            return new GetNoteResponse()
            {
                Success = false,
                FailureInformation = "Unable to retrieve Note."
            };
        }

        /// <summary>
        /// Returns every note in the table with no filter. DateTime.Parse is strict here: a NULL
        /// DateCreated makes GetString throw, and unreadable text makes Parse throw. Either one
        /// aborts the whole listing into the failure response.
        /// </summary>
        public static GetNotesResponse GetNoteRecords(this SQLiteConnection connection)
        {
            // Checking if passed connection is OK
            DatabaseUtilities.ConnectionIsValid(connection);

            // Preparing response
            var result = new GetNotesResponse();

            // Executing
            try
            {
                // Preparing command
                using (var command = new SQLiteCommand(connection))
                {
                    // Definint Command Text
                    command.CommandText =
@"SELECT
    ID,
    ClientID,
    Note,
    DateCreated
FROM ClientNote";

                    // Executing
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // Running through results
                        while (reader.Read())
                        {
                            // Adding to list
                            result.Notes.Add(new ClientNoteInformation()
                            {
                                ID = reader.GetInt32(0),
                                ClientID = reader.GetInt32(1),
                                Note = reader.GetString(2),
                                DateCreated = DateTime.Parse(reader.GetString(3)),
                                Edited = false
                            });
                        }
                    }
                }

                // Marking response as success and returning
                result.Success = true;
                // An empty table still produces Success true with no notes added.
                return result;
            }
            catch (Exception ex)
            {
                // Logging the error
                LoggingMediator.Log(ex, LogEventType.Exception);
            }

            // Notes loaded before a failing row are dropped because a fresh response is returned.
            return new GetNotesResponse()
            {
                Success = false,
                FailureInformation = "Unable to retrieve Notes."
            };
        }

        /// <summary>
        /// Returns all notes for one client. A clientID below 1 throws before any query runs. A
        /// client with no notes still gets Success true and an empty list. Dates go through
        /// Utilities.CalriRenDateParse rather than DateTime.Parse.
        /// </summary>
        public static GetClientNotesResponse GetClientNoteRecords(this SQLiteConnection connection, int clientID)
        {
            // Checking if passed connection is OK
            DatabaseUtilities.ConnectionIsValid(connection);

            // Performing sanity check
            if (clientID < 1) throw new Exception("Provided Client ID is invalid!");

            // Preparing response
            var result = new GetClientNotesResponse();

            // Executing...
            try
            {
                // Preparing command
                using (var command = new SQLiteCommand(connection))
                {
                    // Definint Command Text
                    command.CommandText =
@"SELECT
    ID,
    ClientID,
    Note,
    DateCreated
FROM ClientNote
WHERE ClientID=@ClientID";

                    // Setting Up Parameters
                    command.Parameters.Add(new SQLiteParameter("@ClientID", DbType.Int32) { Value = clientID });
                    // Executing
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // Checking if we get anything
                        while (reader.Read())
                        {
                            // Preparing notes information instance
                            result.Notes.Add(new ClientNoteInformation()
                            {
                                ID = reader.GetInt32(0),
                                ClientID = reader.GetInt32(1),
                                Note = reader.GetString(2),
                                DateCreated = Utilities.CalriRenDateParse(reader.GetString(3)),
                                Edited = false
                            });
                        }
                    }
                }
                // Marking response as success and returning
                result.Success = true;
                return result;
            }
            catch (Exception ex)
            {
                // Logging an error
                LoggingMediator.Log(ex, LogEventType.Exception);
            }

            return new GetClientNotesResponse()
            {
                Success = false,
                FailureInformation = "Unable to retrieve Client Notes."
            };
        }

        /// <summary>
        /// Inserts a batch of notes inside a single transaction and adds each reported affected-row
        /// count to inserted. A null list throws. An empty list returns a failure without touching
        /// the database. Setting databaseInserted to true commits whatever rows succeeded instead
        /// of requiring the full batch.
        /// </summary>
        public static SaveClientNoteResponse InsertClientNoteRecords(this SQLiteConnection connection, List<ClientNoteInformation> notes, out int inserted, bool databaseInserted = false)
        {
            // Definint 'inserted' and checking if passed connection is OK
            inserted = 0;
            // inserted is set to zero before validation so the out parameter is assigned on every
            // path, including the throws.
            DatabaseUtilities.ConnectionIsValid(connection);

            // Performing a sanity check
            if (notes == null)
            {
                // This throw happens outside the transaction, so nothing has been written yet.
                throw new Exception("Provided Notes List was NULL.");
            }
            // Count can't be negative, so this catches only the empty list.
            if (notes.Count <= 0)
            {
                return new SaveClientNoteResponse()
                {
                    Success = false,
                    FailureInformation = "Provided Notes List was empty."
                };
            }

            // Preparing a response
            var result = new SaveClientNoteResponse();

            using (var command = new SQLiteCommand(connection))
            {
                // The transaction is opened inside the command's using block, so it is disposed
                // before the command.
                using (var transaction = connection.BeginTransaction())
                {
                    // Any exception from here to the end of the loop is caught below, which rolls
                    // back every row already inserted in this batch.
                    try
                    {
                        // Preparing command
                        command.CommandText =
@"INSERT INTO ClientNote
    (ClientID,
    Note,
    DateCreated)
VALUES
    (@ClientID,
    @Note,    
    @DateCreated)";

                        // Assigning command parameters
                        command.Parameters.Clear();
                        // The three parameters are created once and their values are overwritten
                        // for each note, so the same command text is executed once per row.
                        var paramClientID = new SQLiteParameter("@ClientID", DbType.Int32);
                        var paramNote = new SQLiteParameter("@Note", DbType.String);
                        var paramDateCreated = new SQLiteParameter("@DateCreated", DbType.String);
                        command.Parameters.AddParamRange(new[] { paramClientID, paramNote, paramDateCreated });

                        // Run through records
                        var enUSFormat = new CultureInfo("en-US");

                        // The loop continues past a failed insert. The decision whether to keep
                        // the batch is made after every note has been tried.
                        foreach (var note in notes)
                        {
                            // Null entries are skipped but still count in notes.Count. For
                            // example, with 3 entries, one of them null, and 2 rows inserted, the
                            // check 2 == 3 fails and the batch is rolled back unless
                            // databaseInserted is true.
                            if (note == null) continue;

                            // No clientID check is made here, unlike the read methods.
                            paramClientID.Value = note.ClientID;
                            paramNote.Value = string.Format(enUSFormat, "{0}", note.Note.ToNonEmptyTrimmedString());
                            // The date is stored as text produced by ToString() under the current
                            // culture. A note without DateCreated is stamped with the local
                            // current time at insert.
                            paramDateCreated.Value = string.Format(enUSFormat, $"{(note.DateCreated.HasValue ? note.DateCreated.Value.ToString() : DateTime.Now.ToString())}");
                            // Executing the command
                            if (command.ExecuteNonQuery(out int affected))
                            {
                                // A successful single-row insert normally adds 1, which is what
                                // lets inserted reach notes.Count.
                                inserted += affected;
                            }
                            else
                            {
                                // Logging the error
                                var abstractLength = note.Note.Length > 20 ? 20 : note.Note.Length;
                                // The log shows at most the first 20 characters of the note. For
                                // example, a 25-character note logs 20 characters followed by
                                // "...", while a 12-character note logs in full with no suffix.
                                var abstractValue = note.Note.Substring(0, abstractLength) + (note.Note.Length > 20 ? "..." : "");
                                LoggingMediator.Log($"Unable to insert record. Details:\r\nClient ID: {note.ClientID}\r\nCreated Date: {note.DateCreated}\r\nNote Abstract: {abstractValue}", LogEventType.Critical);
                            }
                        }
                        // Commit happens when every list entry produced a row, or when the caller
                        // allows partial batches through databaseInserted.
                        if (databaseInserted || (inserted == notes.Count))
                        {
                            // Committing Transaction
                            transaction.Commit();
                            // On a partial commit result carries no counts; callers read the out
                            // parameter inserted instead.
                            result.Success = true;
                            return result;
                        }

                        // Rolling transaction back
                        transaction.Rollback();
                        // After a rollback, inserted still holds the count of rows attempted
                        // successfully even though none of them remain stored.
                        return new SaveClientNoteResponse()
                        {
                            Success = false,
                            FailureInformation = "Unable to insert all provided Notes. No changes were made."
                        };
                    }
                    catch (Exception ex)
                    {
                        // Logging the error and rolling transaction back
                        LoggingMediator.Log(ex, LogEventType.Exception);
                        // Rollback runs after logging, and control then falls through to the
                        // generic failure response below.
                        transaction.Rollback();
                    }
                }
            }

            // If we got here - either transaction "Commit" failed or "catch" block was invoked
            return new SaveClientNoteResponse()
            {
                Success = false,
                FailureInformation = "Unable to Save Client Notes."
            };
        }

        /// <summary>
        /// Deletes one note by ID and reports the affected-row count through deleted. An ID below 1
        /// returns a failure response instead of throwing, unlike GetNoteRecord.
        /// </summary>
        public static DeleteClientNoteResponse DeleteClientNote(this SQLiteConnection connection, int noteID, out int deleted)
        {
            // deleted is assigned before validation so every return path leaves it defined.
            deleted = 0;

            // Checking if passed connection is OK
            DatabaseUtilities.ConnectionIsValid(connection);
            if (noteID < 1)
            {
                return new DeleteClientNoteResponse()
                {
                    Success = false,
                    FailureInformation = "Provided Client Note ID was invalid."
                };
            }

            // Preparing response
            var result = new DeleteClientNoteResponse();


            using (var command = new SQLiteCommand(connection))
            {
                // Executing...
                try
                {
                    // Preparing command
                    command.CommandText =
@"DELETE FROM ClientNote
WHERE ID=@ID";

                    // Preparing parameters
                    command.Parameters.Clear();
                    // The single parameter goes through the same AddParamRange helper used by the
                    // insert.
                    command.Parameters.AddParamRange(new[] { new SQLiteParameter("@ID", DbType.Int32) { Value = noteID } });

                    // Executing and exiting on success
                    if (command.ExecuteNonQuery(out int affected))
                    {
                        // deleted starts at zero, so it simply takes the affected count, normally
                        // 0 or 1 for a primary-key delete.
                        deleted += affected;
                        result.Success = true;
                        // Success depends on the command call reporting success, not on a row
                        // actually being removed.
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    // Logging an error
                    LoggingMediator.Log(ex, LogEventType.Exception);
                }
            }

            // This is reached when the command call reports failure or an exception was logged.
            return new DeleteClientNoteResponse()
            {
                Success = false,
                FailureInformation = "Unable to delete Client Note."
            };
        }

        /// <summary>
        /// Deletes every note belonging to one client. No range check is made on clientId, and an
        /// ID with no rows is still handed to the database.
        /// </summary>
        public static ClearClientNotesResponse ClearClientNotes(this SQLiteConnection connection, int clientId, out int cleared)
        {
            // cleared is reset first so it is defined even when the command throws before
            // assigning it.
            cleared = 0;

            // Checking if passed connection is OK
            DatabaseUtilities.ConnectionIsValid(connection);

            using (var command = new SQLiteCommand(connection))
            {
                // Executing...
                try
                {
                    // Preparing command
                    command.CommandText =
@"DELETE FROM ClientNote WHERE ClientID=@ID";

                    // Preparing parameters
                    command.Parameters.Clear();
                    // The parameter is named @ID although it is matched against the ClientID
                    // column.
                    command.Parameters.AddParamRange(new[] { new SQLiteParameter("@ID", DbType.Int32) { Value = clientId } });

                    // Executing and exiting on success
                    if (command.ExecuteNonQuery(out cleared))
                    {
                        // If command was executed - populating response
                        return new ClearClientNotesResponse()
                        {
                            Success = true
                        };
                    }
                }
                catch (Exception ex)
                {
                    // Logging an error
                    LoggingMediator.Log(ex, LogEventType.Exception);
                }
            }

            // This is reached when the command call reports failure or an exception was logged.
            // cleared then holds whatever value the call left in it, or zero.
            return new ClearClientNotesResponse()
            {
                Success = false,
                FailureInformation = "Unable to clear Client Notes."
            };
        }
    }
}
