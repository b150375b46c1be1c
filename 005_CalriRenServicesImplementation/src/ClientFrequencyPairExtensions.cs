/*
 * Reads, inserts, updates and deletes rows of the ClientFrequencyPair SQLite table, as extension
 * methods on a caller-supplied SQLiteConnection, mapping each row to and from
 * ClientFrequencyPairInformation. Each method first calls DatabaseUtilities.ConnectionIsValid and
 * then refuses bad IDs or a null or empty list before touching the database. Exceptions raised
 * inside the try blocks are logged through LoggingMediator and turned into a failure response with
 * a fixed message. The two read methods share one column order, and their ordinal Get calls depend
 * on it. The batch insert and update reuse one parameterised command inside one transaction, check
 * each pair with Utilities.ValidClientFrequencyPair, and commit only when the affected-row count
 * matches what they expect.
 */
using CODE.Framework.Core.Utilities;
using CalriRen.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace CalriRen.Services.Implementation
{
    /// <summary>
    /// Extensions used for working with Client Frequency Pair records in the database.
    /// </summary>
    public static class ClientFrequencyPairExtensions
    {
        /// <summary>
        /// Extension method to retrieve a <see cref="ClientFrequencyPairInformation"/> record from the SQLite database.
        /// </summary>
        /// <param name="connection">The SQLite connection.</param>
        /// <param name="frequencyPairId">The ID of the Client Frequency Pair record to retrieve.</param>
        /// <returns><see cref="GetClientFrequencyPairResponse"/>.</returns>
        public static GetClientFrequencyPairResponse GetClientFrequencyPairRecord(this SQLiteConnection connection, int frequencyPairId)
        {
            // The connection check runs before the ID test and outside the try block, so whatever
            // it does with a bad connection is not turned into a failure response by this method.
            DatabaseUtilities.ConnectionIsValid(connection);

            // IDs below 1 are refused without running a query: 0 or -5 returns this failure at
            // once, while 1 goes on to the SELECT.
            if (frequencyPairId < 1)
                return new GetClientFrequencyPairResponse() { Success = false, FailureInformation = "Provided Frequency Pair ID is invalid." };

            GetClientFrequencyPairResponse response = new GetClientFrequencyPairResponse();
            try
            {
                // The command is bound to the caller's connection and disposed at the end of this
                // block; disposing it does not close the connection, which stays with the caller.
                using (var sqlCommand = new SQLiteCommand(connection))
                {
                    // The column order in this SELECT fixes the ordinals read below: ID is 0,
                    // Waveshape 6, Freq1 7 and DateModified 14. Adding or moving a column means
                    // renumbering every Get call, here and in the list query.
                    sqlCommand.CommandText =
@"SELECT
    ID,
    ClientID,
    ClientProtocolID,
    Ctop,
    Sequence,
    Active,
    Waveshape,
    Freq1,
    Freq2,
    Current,
    Duration,
    Polarity,
    Mode,
    DateCreated,
    DateModified    
FROM ClientFrequencyPair
WHERE ID=@ID";
                    // The ID is bound as a typed Int32 parameter, so the SQL text stays the same
                    // for every lookup.
                    sqlCommand.Parameters.Add(new SQLiteParameter("@ID", System.Data.DbType.Int32) { Value = frequencyPairId });

                    using (SQLiteDataReader reader = sqlCommand.ExecuteReader())
                    {
                        // Only the first row returned is read. If no row matches, the ordinal
                        // reads below throw, and the catch block turns that into the failure
                        // response at the end of the method.
                        reader.Read();
                        // Text columns are turned back into typed values: Waveshape and Polarity
                        // through the Utilities string converters, and both dates through
                        // Utilities.CalriRenDateParse, which has to accept the
                        // DateTime.Now.ToString() text the insert and update methods store. Edited
                        // is left unset here, unlike in the list query.
                        response.FrequencyPair =
                            new ClientFrequencyPairInformation()
                            {
                                ID = reader.GetInt32(0),
                                ClientID = reader.GetInt32(1),
                                ProtocolID = reader.GetInt32(2),
                                Ctop = reader.GetString(3),
                                Sequence = reader.GetInt32(4),
                                Active = reader.GetBoolean(5),
                                Waveshape = Utilities.StringToWaveShape(reader.GetString(6)),
                                Frequency1 = reader.GetDecimal(7),
                                Frequency2 = reader.GetDecimal(8),
                                Current = reader.GetInt32(9),
                                Duration = reader.GetInt32(10),
                                Polarity = Utilities.StringToPolarity(reader.GetString(11)),
                                Mode = reader.GetString(12),
                                DateCreated = Utilities.CalriRenDateParse(reader.GetString(13)),
                                DateModified = Utilities.CalriRenDateParse(reader.GetString(14))
                            };
                    }
                    // Success is set only after every column has been read and converted, so a
                    // failed conversion in any column skips this line and ends in the catch block.
                    response.Success = true;
                    return response;
                }
            }
            catch (Exception e)
            {
                // The exception detail goes only to the log; callers see just the fixed
                // FailureInformation text returned below.
                LoggingMediator.Log(e, LogEventType.Error);
            }

            return new GetClientFrequencyPairResponse() { Success = false, FailureInformation = "Unable to retrieve Client Frequency Pair." };
        }

        /// <summary>
        /// Extension method to retrieve all <see cref="ClientFrequencyPairInformation"/> records from the SQLite database for a given 
        /// Client Protocol ID.
        /// </summary>
        /// <param name="connection">The SQLite connection.</param>
        /// <param name="protocolId">The ID of the Client Protocol to retrieve Client Frequency Pairs for.</param>
        /// <returns><see cref="GetClientFrequencyPairsByProtocolIDResponse"/>.</returns>
        public static GetClientFrequencyPairsByProtocolIDResponse GetClientFrequencyPairRecordsByProtocolID(this SQLiteConnection connection, int protocolId)
        {
            // The steps follow the same order as the single-record read: connection check, then ID
            // check, then the query inside try.
            DatabaseUtilities.ConnectionIsValid(connection);

            // A protocol ID below 1 returns failure without querying.
            if (protocolId < 1)
                return new GetClientFrequencyPairsByProtocolIDResponse() { Success = false, FailureInformation = "Provided Protocol ID not valid." };

            // FrequencyPairs is added to directly in the loop, so the response type must create
            // that collection. If it were null, the first Add would throw inside the try and the
            // call would end in the failure response.
            GetClientFrequencyPairsByProtocolIDResponse response = new GetClientFrequencyPairsByProtocolIDResponse();
            try
            {
                using (var sqlCommand = new SQLiteCommand(connection))
                {
                    // The column list and order are the same as in the single-record query, so the
                    // ordinals in the loop match those above; change both queries together.
                    sqlCommand.CommandText =
@"SELECT
    ID,
    ClientID,
    ClientProtocolID,
    Ctop,
    Sequence,
    Active,
    Waveshape,
    Freq1,
    Freq2,
    Current,
    Duration,
    Polarity,
    Mode,
    DateCreated,
    DateModified    
FROM ClientFrequencyPair
WHERE ClientProtocolID=@ClientProtocolID";
                    sqlCommand.Parameters.Add(new SQLiteParameter("@ClientProtocolID", System.Data.DbType.Int32) { Value = protocolId });

                    using (SQLiteDataReader reader = sqlCommand.ExecuteReader())
                    {
                        // Each row becomes one entry, in the order SQLite returns rows. There is
                        // no ORDER BY, so this is not necessarily Sequence order. A protocol with
                        // no pairs leaves the list empty and still reports success.
                        while (reader.Read())
                        {
                            // Edited is set to false for each pair, so every freshly loaded pair
                            // starts as unchanged.
                            response.FrequencyPairs.Add(
                                new ClientFrequencyPairInformation()
                                {
                                    ID = reader.GetInt32(0),
                                    ClientID = reader.GetInt32(1),
                                    ProtocolID = reader.GetInt32(2),
                                    Ctop = reader.GetString(3),
                                    Sequence = reader.GetInt32(4),
                                    Active = reader.GetBoolean(5),
                                    Waveshape = Utilities.StringToWaveShape(reader.GetString(6)),
                                    Frequency1 = reader.GetDecimal(7),
                                    Frequency2 = reader.GetDecimal(8),
                                    Current = reader.GetInt32(9),
                                    Duration = reader.GetInt32(10),
                                    Polarity = Utilities.StringToPolarity(reader.GetString(11)),
                                    Mode = reader.GetString(12),
                                    DateCreated = Utilities.CalriRenDateParse(reader.GetString(13)),
                                    DateModified = Utilities.CalriRenDateParse(reader.GetString(14)),
                                    Edited = false
                                });
                        }

                    }
                    // An empty list is a successful result here, while the insert and update
                    // methods reject empty input.
                    response.Success = true;
                    return response;
                }
            }
            catch (Exception e)
            {
                // One bad row, for example an unparsable date, fails the whole call: the partly
                // filled response is dropped and a new failure response is returned.
                LoggingMediator.Log(e, LogEventType.Error);
            }

            return new GetClientFrequencyPairsByProtocolIDResponse() { Success = false, FailureInformation = "Unable to retrieve Client Frequency Pair." };
        }

        /// <summary>
        /// Extension method to insert new <see cref="ClientFrequencyPairInformation"/> database records with a SQLite database
        /// connection.
        /// </summary>
        /// <param name="connection">The SQLite database connection.</param>
        /// <param name="frequencyPairs">List of Client Frequency Pair records to insert.</param>
        /// <param name="inserted">Count of pairs that were inserted.</param>
        /// <param name="databaseInserted">An indicator that this data was a result of a database download.
        /// Since this data will be initialized to 0, we need a way to know that the method actually worked
        /// and made no changes to the database. This indicator will disable the check on how many records were inserted.</param>
        /// <returns><see cref="SaveClientFrequencyPairsResponse"/>.</returns>
        public static SaveClientFrequencyPairsResponse InsertClientFrequencyPairRecords(this SQLiteConnection connection, List<ClientFrequencyPairInformation> frequencyPairs, out int inserted,
            bool databaseInserted = false)
        {
            // The out count is set first so it has a value on every return path, including the
            // early failures.
            inserted = 0;
            DatabaseUtilities.ConnectionIsValid(connection);

            // A null list and an empty list get separate messages, and both return before any
            // command or transaction is created.
            if (frequencyPairs == null)
                return new SaveClientFrequencyPairsResponse() { Success = false, FailureInformation = "Provided Client Frequency Pair List was NULL." };

            if (frequencyPairs.Count <= 0)
                return new SaveClientFrequencyPairsResponse() { Success = false, FailureInformation = "Provided Client Frequency Pair List was empty." };

            var response = new SaveClientFrequencyPairsResponse();

            // One command and one transaction cover the whole batch, so either every row is
            // committed or none is.
            using (var command = new SQLiteCommand(connection))
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // ID is not in the column list, so the database assigns it and any ID on
                        // the incoming pairs is ignored.
                        command.CommandText =
@"INSERT INTO ClientFrequencyPair
    (ClientID,
    ClientProtocolID,
    Ctop,
    Sequence,
    Active,
    Waveshape,
    Freq1,
    Freq2,
    Current,
    Duration,
    Polarity,
    Mode,
    DateCreated,
    DateModified)
VALUES
    (@ClientID,
    @ClientProtocolID,
    @Ctop,
    @Sequence,
    @Active,
    @Waveshape,
    @Freq1,
    @Freq2,
    @Current,
    @Duration,
    @Polarity,
    @Mode,
    @DateCreated,
    @DateModified)";
                        // Each parameter is added once, and the loop then reuses the same command,
                        // changing only the parameter values for each row.
                        command.Parameters.Clear();
                        SQLiteParameter clientIDParameter = new SQLiteParameter("@ClientID", System.Data.DbType.Int32);
                        SQLiteParameter clientProtocolIDParameter = new SQLiteParameter("@ClientProtocolID", System.Data.DbType.Int32);
                        SQLiteParameter ctopParameter = new SQLiteParameter("@Ctop", System.Data.DbType.String);
                        SQLiteParameter sequenceParameter = new SQLiteParameter("@Sequence", System.Data.DbType.Int32);
                        SQLiteParameter activeParameter = new SQLiteParameter("@Active", System.Data.DbType.Boolean);
                        SQLiteParameter waveshapeParameter = new SQLiteParameter("@Waveshape", System.Data.DbType.String);
                        SQLiteParameter freq1Parameter = new SQLiteParameter("@Freq1", System.Data.DbType.Decimal);
                        SQLiteParameter freq2Parameter = new SQLiteParameter("@Freq2", System.Data.DbType.Decimal);
                        SQLiteParameter currentParameter = new SQLiteParameter("@Current", System.Data.DbType.Int32);
                        SQLiteParameter durationParameter = new SQLiteParameter("@Duration", System.Data.DbType.Int32);
                        SQLiteParameter polarityParameter = new SQLiteParameter("@Polarity", System.Data.DbType.String);
                        SQLiteParameter modeParameter = new SQLiteParameter("@Mode", System.Data.DbType.String);
                        // Both timestamps are taken once, before the loop, so every row in one
                        // batch gets the same creation and modification text.
                        // DateTime.Now.ToString() uses the current culture's format, and the read
                        // methods parse it back through Utilities.CalriRenDateParse.
                        SQLiteParameter dateCreatedParameter = new SQLiteParameter("@DateCreated", System.Data.DbType.String) { Value = DateTime.Now.ToString() };
                        SQLiteParameter dateModifiedParameter = new SQLiteParameter("@DateModified", System.Data.DbType.String) { Value = DateTime.Now.ToString() };
                        command.Parameters.AddParamRange(clientIDParameter, clientProtocolIDParameter, ctopParameter, sequenceParameter, activeParameter, waveshapeParameter, freq1Parameter, freq2Parameter, currentParameter, durationParameter, polarityParameter, modeParameter, dateCreatedParameter, dateModifiedParameter);

                        // The en-US culture is passed to string.Format so the stored Ctop,
                        // waveshape and polarity text is formatted the same way whatever the
                        // machine's culture is. The Ctop text goes in as an argument, so braces in
                        // it are stored as typed.
                        var culture = new System.Globalization.CultureInfo("en-US");
                        // Null entries are skipped but still count in frequencyPairs.Count. With
                        // databaseInserted false, a list holding a null therefore ends in the
                        // rollback below: 3 entries with one null insert at most 2 rows, and 2
                        // differs from 3.
                        foreach (var pair in frequencyPairs)
                        {
                            if (pair == null)
                                continue;

                            // The validator returns a flag and a message. Key false rejects the
                            // record, and Value carries the reason that is passed back to the
                            // caller.
                            var validRecord = Utilities.ValidClientFrequencyPair(pair);
                            if (!validRecord.Key)
                            {
                                // For a normal save, the first invalid pair aborts the batch and
                                // undoes rows already inserted. For a database download, the
                                // invalid pair is skipped and the rest still go in.
                                if (!databaseInserted)
                                {
                                    transaction.Rollback();
                                    return new SaveClientFrequencyPairsResponse() { Success = false, FailureInformation = validRecord.Value };
                                }
                                continue;
                            }

                            clientIDParameter.Value = pair.ClientID;
                            clientProtocolIDParameter.Value = pair.ProtocolID;
                            // Ctop goes through ToNonEmptyTrimmedString before it is stored. The
                            // Waveshape and Polarity values are stored as text through
                            // ToWaveshapeString and ToPolarityString, which the read methods
                            // reverse with StringToWaveShape and StringToPolarity.
                            ctopParameter.Value = string.Format(culture, "{0}", pair.Ctop.ToNonEmptyTrimmedString());
                            sequenceParameter.Value = pair.Sequence;
                            activeParameter.Value = pair.Active;
                            waveshapeParameter.Value = string.Format(culture, pair.Waveshape.ToWaveshapeString());
                            freq1Parameter.Value = pair.Frequency1;
                            freq2Parameter.Value = pair.Frequency2;
                            currentParameter.Value = pair.Current;
                            durationParameter.Value = pair.Duration;
                            polarityParameter.Value = string.Format(culture, pair.Polarity.ToPolarityString());
                            // Mode is stored as given, without the trimming that Ctop gets.
                            modeParameter.Value = pair.Mode;

                            // The helper returns a bool and an affected-row count. A failed row is
                            // logged as a warning and adds nothing, and the loop goes on, so the
                            // count check below decides the outcome.
                            if (command.ExecuteNonQuery(out int innerInserted))
                                inserted += innerInserted;
                            else
                                LoggingMediator.Log($"Unable to insert record. Details:\r\nProtocol ID: {pair.ProtocolID}\r\nSequence: {pair.Sequence}", LogEventType.Warning);
                        }

                        // This check is what turns a partial insert into a rollback: 5 pairs with
                        // one failed insert give inserted 4, not 5, so nothing is kept. With
                        // databaseInserted true the check is skipped, and whatever was inserted is
                        // committed, even zero rows.
                        if (!databaseInserted && inserted != frequencyPairs.Count)
                        {
                            transaction.Rollback();
                            return new SaveClientFrequencyPairsResponse() { Success = false, FailureInformation = "Unable to insert all provided Client Frequency Pairs. No changes were made." };
                        }

                        transaction.Commit();

                        // With databaseInserted true, the result is a success even when invalid
                        // pairs were skipped; the inserted out count tells the caller how many
                        // rows really went in.
                        response.Success = true;
                        return response;
                    }
                    catch (Exception e)
                    {
                        // Any exception rolls back the whole batch, and control then leaves the
                        // using blocks for the generic failure below. inserted may still hold the
                        // count reached before the exception, although none of those rows remain.
                        LoggingMediator.Log(e, LogEventType.Error);
                        transaction.Rollback();
                    }
                }
            }

            return new SaveClientFrequencyPairsResponse() { Success = false, FailureInformation = "Unable to insert new Client Frequency Pairs." };
        }

        /// <summary>
        /// Extension method to save (update) <see cref="ClientFrequencyPairInformation"/> records in the SQLite database.
        /// </summary>
        /// <param name="connection">The SQLite connection.</param>
        /// <param name="frequencyPairs">List of Client Frequency Pairs to update records for.</param>
        /// <param name="frequencyPairsUpdated">Output updated record count.</param>
        /// <returns><see cref="SaveClientFrequencyPairsResponse"/>.</returns>
        public static SaveClientFrequencyPairsResponse UpdateClientFrequencyPairRecords(this SQLiteConnection connection, List<ClientFrequencyPairInformation> frequencyPairs, out int frequencyPairsUpdated)
        {
            frequencyPairsUpdated = 0;
            DatabaseUtilities.ConnectionIsValid(connection);

            // The null and empty checks match the insert method and run before any transaction is
            // opened.
            if (frequencyPairs == null)
                return new SaveClientFrequencyPairsResponse() { Success = false, FailureInformation = "Provided Client Frequency Pair List was NULL." };

            if (frequencyPairs.Count <= 0)
                return new SaveClientFrequencyPairsResponse() { Success = false, FailureInformation = "Provided Client Frequency Pair List was empty." };

            var response = new SaveClientFrequencyPairsResponse();

            using (var command = new SQLiteCommand(connection))
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Every column except ID and DateCreated is overwritten: ID selects the
                        // row, and DateCreated keeps the value written at insert.
                        command.CommandText =
@"UPDATE ClientFrequencyPair SET
    ClientID=@ClientID,
    ClientProtocolID=@ClientProtocolID,
    Ctop=@Ctop,
    Sequence=@Sequence,
    Active=@Active,
    Waveshape=@Waveshape,
    Freq1=@Freq1,
    Freq2=@Freq2,
    Current=@Current,
    Duration=@Duration,
    Polarity=@Polarity,
    Mode=@Mode,
    DateModified=@DateModified
WHERE ID=@ID";
                        command.Parameters.Clear();
                        SQLiteParameter idParameter = new SQLiteParameter("@ID", System.Data.DbType.Int32);
                        SQLiteParameter clientIDParameter = new SQLiteParameter("@ClientID", System.Data.DbType.Int32);
                        SQLiteParameter clientProtocolIDParameter = new SQLiteParameter("@ClientProtocolID", System.Data.DbType.Int32);
                        SQLiteParameter ctopParameter = new SQLiteParameter("@Ctop", System.Data.DbType.String);
                        SQLiteParameter sequenceParameter = new SQLiteParameter("@Sequence", System.Data.DbType.Int32);
                        SQLiteParameter activeParameter = new SQLiteParameter("@Active", System.Data.DbType.Boolean);
                        SQLiteParameter waveshapeParameter = new SQLiteParameter("@Waveshape", System.Data.DbType.String);
                        SQLiteParameter freq1Parameter = new SQLiteParameter("@Freq1", System.Data.DbType.Decimal);
                        SQLiteParameter freq2Parameter = new SQLiteParameter("@Freq2", System.Data.DbType.Decimal);
                        SQLiteParameter currentParameter = new SQLiteParameter("@Current", System.Data.DbType.Int32);
                        SQLiteParameter durationParameter = new SQLiteParameter("@Duration", System.Data.DbType.Int32);
                        SQLiteParameter polarityParameter = new SQLiteParameter("@Polarity", System.Data.DbType.String);
                        SQLiteParameter modeParameter = new SQLiteParameter("@Mode", System.Data.DbType.String);
                        // One modification time is taken for the whole batch, so all rows updated
                        // together share the same DateModified text, in the same culture-dependent
                        // format the insert uses.
                        SQLiteParameter dateModifiedParameter = new SQLiteParameter("@DateModified", System.Data.DbType.String) { Value = DateTime.Now.ToString() };
                        command.Parameters.AddParamRange(idParameter, clientIDParameter, clientProtocolIDParameter, ctopParameter, sequenceParameter, activeParameter, waveshapeParameter, freq1Parameter, freq2Parameter, currentParameter, durationParameter, polarityParameter, modeParameter, dateModifiedParameter);

                        var culture = new System.Globalization.CultureInfo("en-US");
                        // Unlike the insert, there is no download mode, so the first invalid pair
                        // always rolls back the batch.
                        foreach (var pair in frequencyPairs)
                        {
                            if (pair == null)
                                continue;

                            var validRecord = Utilities.ValidClientFrequencyPair(pair);
                            if (!validRecord.Key)
                            {
                                transaction.Rollback();
                                return new SaveClientFrequencyPairsResponse() { Success = false, FailureInformation = validRecord.Value };
                            }

                                // Pairs with an ID of 0 or less are not sent to the database but
                                // still count in frequencyPairs.Count, so they also lead to the
                                // rollback below. A list of 3 with one ID of 0 updates at most 2
                                // rows, and 2 differs from 3.
                                if (pair.ID > 0)
                            {
                                idParameter.Value = pair.ID;
                                clientIDParameter.Value = pair.ClientID;
                                clientProtocolIDParameter.Value = pair.ProtocolID;
                                ctopParameter.Value = string.Format(culture, "{0}", pair.Ctop.ToNonEmptyTrimmedString());
                                sequenceParameter.Value = pair.Sequence;
                                activeParameter.Value = pair.Active;
                                waveshapeParameter.Value = string.Format(culture, pair.Waveshape.ToWaveshapeString());
                                freq1Parameter.Value = pair.Frequency1;
                                freq2Parameter.Value = pair.Frequency2;
                                currentParameter.Value = pair.Current;
                                durationParameter.Value = pair.Duration;
                                polarityParameter.Value = string.Format(culture, pair.Polarity.ToPolarityString());
                                modeParameter.Value = pair.Mode;

                                // Affected rows are summed pair by pair. A failed statement is
                                // logged with its IDs and adds nothing, which leaves the total
                                // short of the list size.
                                if (command.ExecuteNonQuery(out int updated))
                                    frequencyPairsUpdated += updated;
                                else
                                    LoggingMediator.Log($"Unable to update record. Details:\r\nID: {pair.ID}\r\nClient ID: {pair.ClientID}\r\nProtocol ID: {pair.ProtocolID}", LogEventType.Warning);
                            }
                        }

                        // The total must equal the list size exactly. If 4 pairs are given and 3
                        // update, the total is 3, not 4, so every change in the batch is undone
                        // and the message says none were made.
                        if (frequencyPairsUpdated != frequencyPairs.Count)
                        {
                            transaction.Rollback();
                            return new SaveClientFrequencyPairsResponse() { Success = false, FailureInformation = "Unable to update all provided Client Frequency Pairs. No changes were made." };
                        }

                        transaction.Commit();

                        response.Success = true;
                        return response;
                    }
                    catch (Exception e)
                    {
                        // The rollback runs before the generic failure return.
                        // frequencyPairsUpdated may keep a partial count even though nothing was
                        // saved.
                        LoggingMediator.Log(e, LogEventType.Error);
                        transaction.Rollback();
                    }
                }
            }

            return new SaveClientFrequencyPairsResponse() { Success = false, FailureInformation = "Unable to update Client Frequency Pairs." };
        }

        /// <summary>
        /// Extension method to delete a <see cref="ClientFrequencyPairInformation"/> record from the SQLite database.
        /// </summary>
        /// <param name="connection">The SQLite connection.</param>
        /// <param name="frequencyPairId">The ID of the Client Frequency Pair record to delete.</param>
        /// <param name="frequencyPairsDeleted">Indicates how many Client Frequency Pair records were deleted.</param>
        /// <returns><see cref="DeleteClientFrequencyPairResponse"/>.</returns>
        public static DeleteClientFrequencyPairResponse DeleteClientFrequencyPairRecord(this SQLiteConnection connection, int frequencyPairId, out int frequencyPairsDeleted)
        {
            // The out count is set before the checks, so callers see 0 after any early failure.
            frequencyPairsDeleted = 0;
            DatabaseUtilities.ConnectionIsValid(connection);

            // IDs below 1 return failure without running the DELETE.
            if (frequencyPairId < 1)
                return new DeleteClientFrequencyPairResponse() { Success = false, FailureInformation = "Provided Client Frequency Pair ID was invalid." };

            DeleteClientFrequencyPairResponse response = new DeleteClientFrequencyPairResponse();
            // A single statement runs here without a transaction.
            using (var command = new SQLiteCommand(connection))
            {
                try
                {
                    command.CommandText =
@"DELETE FROM ClientFrequencyPair
WHERE ID=@ID";
                    command.Parameters.Clear();
                    SQLiteParameter idParameter = new SQLiteParameter("@ID", System.Data.DbType.Int32) { Value = frequencyPairId };
                    command.Parameters.AddParamRange(idParameter);

                    // Both success and the count come from the helper, and the count is not
                    // checked, so callers who need to know that a row was removed must test
                    // frequencyPairsDeleted.
                    if (command.ExecuteNonQuery(out int deleted))
                    {
                        frequencyPairsDeleted += deleted;
                        response.Success = true;
                        return response;
                    }
                }
                catch (Exception e)
                {
                    LoggingMediator.Log(e, LogEventType.Error);
                }
            }

            // This is reached both when the helper returns false and after a logged exception.
            return new DeleteClientFrequencyPairResponse() { Success = false, FailureInformation = "Unable to delete Frequency Pair." };
        }

        /// <summary>
        /// Extension method to delete all <see cref="ClientFrequencyPairInformation"/> records for a given client from the SQLite database.
        /// </summary>
        /// <param name="connection">The SQLite connection.</param>
        /// <param name="clientID">The ID of the client to clear frequency pairs for.</param>
        /// <param name="cleared">Output parameter indicating how many records were cleared.</param>
        /// <returns><see cref="bool"/>.</returns>
        public static bool ClearClientFrequencyPairs(this SQLiteConnection connection, int clientID, out int cleared)
        {
            cleared = 0;
            // success starts false and is set only when the DELETE helper reports success, so both
            // the exception path and a false result return false.
            var success = false;
            DatabaseUtilities.ConnectionIsValid(connection);

            // Unlike the other methods, there is no ID range check: any clientID, including 0 or a
            // negative value, is sent to the DELETE, which removes every pair row with that
            // ClientID.
            using (var command = new SQLiteCommand(connection))
            {
                try
                {
                    command.CommandText =
@"DELETE FROM ClientFrequencyPair WHERE ClientID=@ID";
                    command.Parameters.Clear();
                    SQLiteParameter idParameter = new SQLiteParameter("@ID", System.Data.DbType.Int32) { Value = clientID };
                    command.Parameters.AddParamRange(idParameter);

                    // The helper writes its row count straight into cleared, and only its bool
                    // result decides success; the count itself is not checked.
                    if (command.ExecuteNonQuery(out cleared))
                        success = true;

                    return success;
                }
                catch (Exception e)
                {
                    LoggingMediator.Log(e, LogEventType.Error);
                }
            }

            return success;
        }
    }
}
