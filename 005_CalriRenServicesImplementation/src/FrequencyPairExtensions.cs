/*
 * Reads, inserts, updates and deletes rows of the SQLite FrequencyPair table, converting them to
 * and from FrequencyPairInformation objects, as extension methods on an SQLiteConnection that the
 * caller supplies. Each of the four read methods runs one parameterized SELECT over the same
 * twelve columns in the same order, and converts the text columns for waveshape, polarity and
 * dates through Utilities helpers. The insert and update methods check each entry with
 * Utilities.ValidFrequencyPair and reuse one command whose parameter objects get new values for
 * each row. They run inside one transaction that is committed only when their counting rule is
 * met. Errors during database work are logged through LoggingMediator and returned as a failed
 * result, while invalid IDs and a null list throw before any database work starts.
 */
using CODE.Framework.Core.Utilities;
using CalriRen.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CalriRen.Services.Implementation
{
    /// <summary>
    /// None of these methods opens or closes the connection, so the caller owns it for its whole
    /// lifetime and must have it ready before calling.
    /// </summary>
    public static class FrequencyPairExtensions
    {
        public static GetFrequencyPairResponse GetFrequencyPairRecord(this SQLiteConnection connection, int id)
        {
            // This runs outside the try, so anything this check raises reaches the caller directly
            // instead of becoming a failed response.
            DatabaseUtilities.ConnectionIsValid(connection);

            // An ID of zero or less throws a plain Exception to the caller rather than returning a
            // failed response, because this check also sits outside the try.
            if (id < 1) throw new Exception("Provided ID not valid.");

            var response = new GetFrequencyPairResponse();

            try
            {
                using (var command = new SQLiteCommand(connection))
                {
                    // Make sure query is up to date!
                    command.CommandText =
@"SELECT
    ID,
    ProtocolID,
    Ctop,
    Sequence,
    Waveshape,
    Freq1,
    Freq2,
    Current,
    Duration,
    Polarity,
    DateCreated,
    DateModified
FROM FrequencyPair
WHERE ID=@ID";

                    // Binding the id as a typed parameter keeps the value out of the SQL text.
                    command.Parameters.Add(new SQLiteParameter("@ID", DbType.Int32) { Value = id });

                    using (var reader = command.ExecuteReader())
                    {
                        // The result of Read is not checked. The getters below read whatever row
                        // the reader is positioned on, and any exception they raise is handled by
                        // the catch.
                        reader.Read();

                        // The ordinals 0 to 11 follow the order of the SELECT list. Adding or
                        // moving a column in the query means renumbering these, and the same
                        // mapping is repeated in all four read methods. Edited starts false
                        // because the object matches the stored row.
                        response.FrequencyPair = new FrequencyPairInformation
                        {
                            ID = reader.GetInt32(0),
                            ProtocolID = reader.GetInt32(1),
                            Ctop = reader.GetString(2),
                            Sequence = reader.GetInt32(3),
                            Waveshape = Utilities.StringToWaveShape(reader.GetString(4)),
                            Frequency1 = reader.GetDecimal(5),
                            Frequency2 = reader.GetDecimal(6),
                            Current = reader.GetInt32(7),
                            Duration = reader.GetInt32(8),
                            Polarity = Utilities.StringToPolarity(reader.GetString(9)),
                            DateCreated = Utilities.CalriRenDateParse(reader.GetString(10)),
                            DateModified = Utilities.CalriRenDateParse(reader.GetString(11)),
                            Edited = false
                        };
                    }

                    command.Dispose();
                }

                // Success is set only after every getter and conversion has run without throwing.
                response.Success = true;

                return response;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and the partly built response is dropped.
                // The caller sees only the generic message returned below.
                LoggingMediator.Log(ex, LogEventType.Error);
            }

            return new GetFrequencyPairResponse { Success = false, FailureInformation = "Unable to retrieve frequency pair." };
        }

        /// <summary>
        /// Returns a single pair for a protocol. Only the first row the reader yields is mapped,
        /// and the query sets no order. When a protocol has several pairs,
        /// GetFrequencyPairsByProtocolID is the method that returns all of them.
        /// </summary>
        public static GetFrequencyPairByProtocolIDResponse GetFrequencyPairRecordByProtocolID(this SQLiteConnection connection, int protocolID)
        {
            DatabaseUtilities.ConnectionIsValid(connection);

            // Protocol IDs below 1 throw before the try, the same way as the ID check in
            // GetFrequencyPairRecord.
            if (protocolID < 1) throw new Exception("Provided Protocol ID not valid.");

            var response = new GetFrequencyPairByProtocolIDResponse();

            try
            {
                using (var command = new SQLiteCommand(connection))
                {
                    // Make sure query is up to date!
                    command.CommandText =
@"SELECT
    ID,
    ProtocolID,
    Ctop,
    Sequence,
    Waveshape,
    Freq1,
    Freq2,
    Current,
    Duration,
    Polarity,
    DateCreated,
    DateModified
FROM FrequencyPair
WHERE ProtocolID=@ProtocolID";

                    command.Parameters.Add(new SQLiteParameter("@ProtocolID", DbType.Int32) { Value = protocolID });

                    using (var reader = command.ExecuteReader())
                    {
                        // Read is called once, so any further rows for the same protocol are never
                        // read.
                        reader.Read();

                        response.FrequencyPair = new FrequencyPairInformation
                        {
                            ID = reader.GetInt32(0),
                            ProtocolID = reader.GetInt32(1),
                            Ctop = reader.GetString(2),
                            Sequence = reader.GetInt32(3),
                            Waveshape = Utilities.StringToWaveShape(reader.GetString(4)),
                            Frequency1 = reader.GetDecimal(5),
                            Frequency2 = reader.GetDecimal(6),
                            Current = reader.GetInt32(7),
                            Duration = reader.GetInt32(8),
                            Polarity = Utilities.StringToPolarity(reader.GetString(9)),
                            DateCreated = Utilities.CalriRenDateParse(reader.GetString(10)),
                            DateModified = Utilities.CalriRenDateParse(reader.GetString(11)),
                            Edited = false
                        };
                    }

                    command.Dispose();
                }

                response.Success = true;

                return response;
            }
            catch (Exception ex)
            {
                // Any failure is logged here and reported through the generic failure response
                // below.
                LoggingMediator.Log(ex, LogEventType.Error);
            }

            return new GetFrequencyPairByProtocolIDResponse { Success = false, FailureInformation = "Unable to retrieve Frequency Pair." };
        }

        /// <summary>
        /// Loads every row of the table into response.FrequencyPairs. An empty table still gives
        /// Success true, with nothing added to the list.
        /// </summary>
        public static GetFrequencyPairsResponse GetFrequencyPairRecords(this SQLiteConnection connection)
        {
            DatabaseUtilities.ConnectionIsValid(connection);

            var response = new GetFrequencyPairsResponse();

            try
            {
                using (var command = new SQLiteCommand(connection))
                {
                    //Make sure query is up to date
                    command.CommandText =
@"SELECT
    ID,
    ProtocolID,
    Ctop,
    Sequence,
    Waveshape,
    Freq1,
    Freq2,
    Current,
    Duration,
    Polarity,
    DateCreated,
    DateModified
FROM FrequencyPair";

                    using (var reader = command.ExecuteReader())
                    {
                        // Each call advances one row. An exception while mapping any row abandons
                        // the whole list through the catch, so the caller never gets a partial
                        // list with Success true.
                        while (reader.Read())
                        {
                            response.FrequencyPairs.Add(new FrequencyPairInformation
                            {
                                ID = reader.GetInt32(0),
                                ProtocolID = reader.GetInt32(1),
                                Ctop = reader.GetString(2),
                                Sequence = reader.GetInt32(3),
                                Waveshape = Utilities.StringToWaveShape(reader.GetString(4)),
                                Frequency1 = reader.GetDecimal(5),
                                Frequency2 = reader.GetDecimal(6),
                                Current = reader.GetInt32(7),
                                Duration = reader.GetInt32(8),
                                Polarity = Utilities.StringToPolarity(reader.GetString(9)),
                                DateCreated = Utilities.CalriRenDateParse(reader.GetString(10)),
                                DateModified = Utilities.CalriRenDateParse(reader.GetString(11)),
                                Edited = false
                            });
                        }
                    }

                    command.Dispose();
                }

                response.Success = true;

                return response;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
            }

            return new GetFrequencyPairsResponse { Success = false, FailureInformation = "Unable to retrieve Frequency Pairs." };
        }
        /// <summary>
        /// Returns every pair stored for one protocol. Here the ID is checked before the
        /// connection, which is the reverse of the order used by the other methods.
        /// </summary>
        public static GetFrequencyPairsByProtocolIDResponse GetFrequencyPairsByProtocolID(this SQLiteConnection connection, int protocolID)
        {
            if (protocolID < 1) throw new Exception("Provided Protocol ID was invalid.");

            DatabaseUtilities.ConnectionIsValid(connection);

            var response = new GetFrequencyPairsByProtocolIDResponse();

            try
            {
                using (var command = new SQLiteCommand(connection))
                {
                    //Make sure query is up to date
                    command.CommandText =
@"SELECT
    ID,
    ProtocolID,
    Ctop,
    Sequence,
    Waveshape,
    Freq1,
    Freq2,
    Current,
    Duration,
    Polarity,
    DateCreated,
    DateModified
FROM FrequencyPair
WHERE ProtocolID=@ProtocolID";

                    // A protocol with no pairs makes the loop below run zero times, and the
                    // response still reports success.
                    command.Parameters.Add(new SQLiteParameter("@ProtocolID", DbType.Int32) { Value = protocolID });

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            response.FrequencyPairs.Add(new FrequencyPairInformation
                            {
                                ID = reader.GetInt32(0),
                                ProtocolID = reader.GetInt32(1),
                                Ctop = reader.GetString(2),
                                Sequence = reader.GetInt32(3),
                                Waveshape = Utilities.StringToWaveShape(reader.GetString(4)),
                                Frequency1 = reader.GetDecimal(5),
                                Frequency2 = reader.GetDecimal(6),
                                Current = reader.GetInt32(7),
                                Duration = reader.GetInt32(8),
                                Polarity = Utilities.StringToPolarity(reader.GetString(9)),
                                DateCreated = Utilities.CalriRenDateParse(reader.GetString(10)),
                                DateModified = Utilities.CalriRenDateParse(reader.GetString(11)),
                                Edited = false
                            });
                        }
                    }

                    command.Dispose();
                }

                response.Success = true;

                return response;
            }
            catch (Exception ex)
            {
                // A failure on any row discards the rows already added and returns only the
                // generic failure response.
                LoggingMediator.Log(ex, LogEventType.Error);
            }

            return new GetFrequencyPairsByProtocolIDResponse { Success = false, FailureInformation = "Unable to retrieve Frequency Pairs." };
        }

        /// <summary>
        /// Inserts a batch inside one transaction. With databaseInserted false the batch is all or
        /// nothing: the first invalid pair rolls everything back and returns its validation
        /// message, and a commit needs the insert count to equal the list count. With
        /// databaseInserted true, invalid pairs are skipped and whatever was inserted is committed.
        /// </summary>
        public static SaveFrequencyPairsResponse InsertFrequencyPairRecords(this SQLiteConnection connection, List<FrequencyPairInformation> frequencyPairs, out int inserted, bool databaseInserted = false)
        {
            // The out value is set first so that every return path has assigned it. After a
            // rollback it still holds the number of statements run before the rollback, not the
            // number of rows kept.
            inserted = 0;

            DatabaseUtilities.ConnectionIsValid(connection);

            // A null list throws to the caller, while an empty list returns a failed response
            // without touching the database.
            if (frequencyPairs == null)
            {
                throw new Exception("Provided Frequency Pair List was NULL.");
            }
            else if (frequencyPairs.Count <= 0)
            {
                return new SaveFrequencyPairsResponse { Success = false, FailureInformation = "Provided Frequency Pair List was empty." };
            }

            var response = new SaveFrequencyPairsResponse();

            // The command is created first and then used while the transaction is open. Both using
            // blocks dispose of them on every exit, including the early returns.
            using (var command = new SQLiteCommand(connection))
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        command.CommandText =
@"INSERT INTO FrequencyPair
    (ProtocolID,
    Ctop,
    Sequence,
    Waveshape,
    Freq1,
    Freq2,
    Current,
    Duration,
    Polarity,
    DateCreated,
    DateModified)
VALUES
    (@ProtocolID,
    @Ctop,
    @Sequence,
    @Waveshape,
    @Freq1,
    @Freq2,
    @Current,
    @Duration,
    @Polarity,
    @DateCreated,
    @DateModified)";

                        command.Parameters.Clear();

                        // Each parameter is created once and kept in a local, so the loop only
                        // changes its Value. The command holds these same objects, so a new value
                        // is used by the next execution.
                        var protocolIDParameter = new SQLiteParameter("@ProtocolID", DbType.Int32);
                        var ctopParameter = new SQLiteParameter("@Ctop", DbType.String);
                        var sequenceParameter = new SQLiteParameter("@Sequence", DbType.Int32);
                        var waveshapeParameter = new SQLiteParameter("@Waveshape", DbType.String);
                        var freq1Parameter = new SQLiteParameter("@Freq1", DbType.Decimal);
                        var freq2Parameter = new SQLiteParameter("@Freq2", DbType.Decimal);
                        var currentParameter = new SQLiteParameter("@Current", DbType.Int32);
                        var durationParameter = new SQLiteParameter("@Duration", DbType.Int32);
                        var polarityParameter = new SQLiteParameter("@Polarity", DbType.String);
                        // Both timestamps are taken once per batch, so every row in it shares the
                        // same values. ToString uses the current culture, and CalriRenDateParse
                        // has to read that format back.
                        var dateCreatedParameter = new SQLiteParameter("@DateCreated", DbType.String) { Value = DateTime.Now.ToString() };
                        var dateModifiedParameter = new SQLiteParameter("@DateModified", DbType.String) { Value = DateTime.Now.ToString() };

                        // This registers all eleven parameters. Their names must match the
                        // placeholders in the INSERT text, or the statement cannot bind them.
                        command.Parameters.AddParamRange(protocolIDParameter, ctopParameter, sequenceParameter,
                            waveshapeParameter, freq1Parameter, freq2Parameter, currentParameter, durationParameter, polarityParameter,
                            dateCreatedParameter, dateModifiedParameter);

                        // This culture is used only by the string.Format calls inside the loop.
                        CultureInfo culture = new CultureInfo("en-US");

                        foreach (var frequencyPair in frequencyPairs)
                        {
                            // Null entries are skipped without an error but still count in
                            // frequencyPairs.Count. With databaseInserted false, one null among 3
                            // entries leaves inserted at 2 at most, so the batch is rolled back at
                            // the end.
                            if (frequencyPair != null)
                            {
                                // Key tells whether the pair passed validation, and Value holds
                                // the failure text that becomes FailureInformation when the batch
                                // is aborted.
                                KeyValuePair<bool, string> isValid = Utilities.ValidFrequencyPair(frequencyPair);

                                if (isValid.Key)
                                {
                                    // Only the per-row parameters are reassigned here. The two
                                    // date parameters keep the values set before the loop.
                                    protocolIDParameter.Value = frequencyPair.ProtocolID;
                                    // The text goes through string.Format as an argument, so it
                                    // comes out unchanged, braces included.
                                    ctopParameter.Value = string.Format(culture, "{0}", frequencyPair.Ctop.ToNonEmptyTrimmedString());
                                    sequenceParameter.Value = frequencyPair.Sequence;
                                    // The waveshape and polarity enums are stored as the strings
                                    // produced by ToWaveshapeString and ToPolarityString.
                                    // StringToWaveShape and StringToPolarity in the read methods
                                    // turn them back.
                                    waveshapeParameter.Value = string.Format(culture, frequencyPair.Waveshape.ToWaveshapeString());
                                    freq1Parameter.Value = frequencyPair.Frequency1;
                                    freq2Parameter.Value = frequencyPair.Frequency2;
                                    currentParameter.Value = frequencyPair.Current;
                                    durationParameter.Value = frequencyPair.Duration;
                                    polarityParameter.Value = string.Format(culture, frequencyPair.Polarity.ToPolarityString());

                                    // When the call returns true, its reported row count is added
                                    // to inserted. When it returns false, the pair is logged by
                                    // protocol ID and sequence and the loop continues. That row is
                                    // then missing from the total, which makes the final count
                                    // short.
                                    if (command.ExecuteNonQuery(out int inserts))
                                    {
                                        inserted += inserts;
                                    }
                                    else
                                    {
                                        LoggingMediator.Log(string.Format("Unable to insert record. Details:\r\nProtocol ID: {0}\r\nSequence: {1}", 
                                            frequencyPair.ProtocolID, frequencyPair.Sequence));
                                    }
                                }
                                else if (!databaseInserted)
                                {
                                    // Rolling back before the return discards rows already
                                    // inserted by earlier iterations of this batch.
                                    transaction.Rollback();
                                    return new SaveFrequencyPairsResponse { Success = false, FailureInformation = isValid.Value };
                                }
                            }
                        }

                        // Commit rule, for example: 4 pairs that each report 1 insert give
                        // inserted 4, which equals 4, so the batch is committed. With
                        // databaseInserted true it commits even if nothing was inserted.
                        if (databaseInserted || inserted == frequencyPairs.Count)
                        {
                            transaction.Commit();
                            response.Success = true;
                            return response;
                        }

                        // Any shortfall, caused by null entries or failed executions, undoes the
                        // whole batch, which matches the "No changes were made" message.
                        transaction.Rollback();

                        return new SaveFrequencyPairsResponse { Success = false, FailureInformation = "Unable to insert all provided Frequency Pairs. No changes were made." };
                    }
                    catch (Exception ex)
                    {
                        // Any exception is logged and then rolled back, after which control falls
                        // through to the generic failure response after the using blocks.
                        LoggingMediator.Log(ex, LogEventType.Error);
                        transaction.Rollback();
                    }
                }
            }

            return new SaveFrequencyPairsResponse { Success = false, FailureInformation = "Unable to insert new Frequency Pairs." };
        }
        /// <summary>
        /// Updates existing rows by ID inside one transaction, with the same validation and
        /// parameter reuse as the insert. databaseInserted here only turns an invalid pair into a
        /// skip instead of an abort. The commit still needs the update count to equal the list
        /// count, so a skipped pair leaves the total short and rolls the batch back.
        /// </summary>
        public static SaveFrequencyPairsResponse UpdateFrequencyPairRecords(this SQLiteConnection connection, List<FrequencyPairInformation> frequencyPairs, out int frequencyPairsUpdated, bool databaseInserted = false)
        {
            // The out count starts at zero and, as with the insert, is not reset when a rollback
            // happens.
            frequencyPairsUpdated = 0;

            DatabaseUtilities.ConnectionIsValid(connection);

            if (frequencyPairs == null)
            {
                throw new Exception("Provided Frequency Pair List was NULL.");
            }
            else if (frequencyPairs.Count <= 0)
            {
                return new SaveFrequencyPairsResponse { Success = false, FailureInformation = "Provided Frequency Pair List was empty." };
            }

            var response = new SaveFrequencyPairsResponse();

            using (var command = new SQLiteCommand(connection))
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Every column except ID and DateCreated is overwritten, so the creation
                        // date recorded by the insert is kept.
                        command.CommandText =
@"UPDATE FrequencyPair SET
    ProtocolID=@ProtocolID,
    Ctop=@Ctop,
    Sequence=@Sequence,
    Waveshape=@Waveshape,
    Freq1=@Freq1,
    Freq2=@Freq2,
    Current=@Current,
    Duration=@Duration,
    Polarity=@Polarity,
    DateModified=@DateModified
WHERE ID=@ID";

                        command.Parameters.Clear();

                        // The ID parameter is only for the WHERE clause. The other ten parameters
                        // carry the new column values.
                        var idParameter = new SQLiteParameter("@ID", DbType.Int32);
                        var protocolIDParameter = new SQLiteParameter("@ProtocolID", DbType.Int32);
                        var ctopParameter = new SQLiteParameter("@Ctop", DbType.String);
                        var sequenceParameter = new SQLiteParameter("@Sequence", DbType.Int32);
                        var waveshapeParameter = new SQLiteParameter("@Waveshape", DbType.String);
                        var freq1Parameter = new SQLiteParameter("@Freq1", DbType.Decimal);
                        var freq2Parameter = new SQLiteParameter("@Freq2", DbType.Decimal);
                        var currentParameter = new SQLiteParameter("@Current", DbType.Int32);
                        var durationParameter = new SQLiteParameter("@Duration", DbType.Int32);
                        var polarityParameter = new SQLiteParameter("@Polarity", DbType.String);
                        // One DateModified value is taken for the whole batch, so every row
                        // updated in this call gets the same timestamp.
                        var dateModifiedParameter = new SQLiteParameter("@DateModified", DbType.String) { Value = DateTime.Now.ToString() };

                        // The order here does not matter for binding, because parameters are
                        // matched by name. The names must agree with the placeholders in the
                        // UPDATE text.
                        command.Parameters.AddParamRange(idParameter, protocolIDParameter, ctopParameter, sequenceParameter,
                            waveshapeParameter, freq1Parameter, freq2Parameter, currentParameter, durationParameter, polarityParameter, dateModifiedParameter);

                        CultureInfo culture = new CultureInfo("en-US");

                        foreach (var frequencyPair in frequencyPairs)
                        {
                            // A null entry is skipped but still counted in frequencyPairs.Count,
                            // so it makes the commit check at the end fail.
                            if (frequencyPair != null)
                            {
                                KeyValuePair<bool, string> isValid = Utilities.ValidFrequencyPair(frequencyPair);

                                if (isValid.Key)
                                {
                                    // Pairs with ID 0 or less, such as new objects never saved,
                                    // are skipped without a message. Like null entries, they keep
                                    // the count short, so the batch ends in a rollback.
                                    if (frequencyPair.ID > 0)
                                    {
                                        idParameter.Value = frequencyPair.ID;
                                        protocolIDParameter.Value = frequencyPair.ProtocolID;
                                        ctopParameter.Value = string.Format(culture, "{0}", frequencyPair.Ctop.ToNonEmptyTrimmedString());
                                        sequenceParameter.Value = frequencyPair.Sequence;
                                        waveshapeParameter.Value = string.Format(culture, frequencyPair.Waveshape.ToWaveshapeString());
                                        freq1Parameter.Value = frequencyPair.Frequency1;
                                        freq2Parameter.Value = frequencyPair.Frequency2;
                                        currentParameter.Value = frequencyPair.Current;
                                        durationParameter.Value = frequencyPair.Duration;
                                        polarityParameter.Value = string.Format(culture, frequencyPair.Polarity.ToPolarityString());

                                        // The reported count is added as is. A false result only
                                        // logs the pair's ID, protocol ID and sequence, and that
                                        // pair then does not count toward the commit.
                                        if (command.ExecuteNonQuery(out int updated))
                                        {
                                            frequencyPairsUpdated += updated;
                                        }
                                        else
                                        {
                                            LoggingMediator.Log(string.Format("Unable to update record. Details:\r\nID: {0}\r\nProtocol ID: {1}\r\nSequence: {2}", 
                                                frequencyPair.ID, frequencyPair.ProtocolID, frequencyPair.Sequence));
                                        }
                                    }
                                }
                                else if (!databaseInserted)
                                {
                                    // With databaseInserted false, one invalid pair undoes the
                                    // updates already made in this batch and returns the
                                    // validator's message.
                                    transaction.Rollback();
                                    return new SaveFrequencyPairsResponse { Success = false, FailureInformation = isValid.Value };
                                }
                            }
                        }

                        // Example: 3 pairs where one has ID 0 give at most 2 updates, which is not
                        // 3, so the batch is rolled back with the "No changes were made" message.
                        if (frequencyPairsUpdated == frequencyPairs.Count)
                        {
                            transaction.Commit();
                            response.Success = true;
                            return response;
                        }

                        transaction.Rollback();

                        return new SaveFrequencyPairsResponse { Success = false, FailureInformation = "Unable to update all provided Frequency Pairs. No changes were made." };
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and the transaction rolled back, and control
                        // then falls through to the generic failure response.
                        LoggingMediator.Log(ex, LogEventType.Error);
                        transaction.Rollback();
                    }
                }
            }

            return new SaveFrequencyPairsResponse { Success = false, FailureInformation = "Unable to update Frequency Pairs." };
        }

        /// <summary>
        /// Deletes one row by primary key, with no transaction. Success depends only on the
        /// ExecuteNonQuery overload returning true. Whatever row count it reports is passed back
        /// through frequencyPairsDeleted, which starts at 0.
        /// </summary>
        public static DeleteFrequencyPairResponse DeleteFrequencyPairRecord(this SQLiteConnection connection, int id, out int frequencyPairsDeleted)
        {
            frequencyPairsDeleted = 0;

            DatabaseUtilities.ConnectionIsValid(connection);

            // IDs below 1 throw to the caller instead of returning a failed response.
            if (id < 1)
            {
                throw new Exception("Provided Frequency Pair ID was invalid.");
            }

            var response = new DeleteFrequencyPairResponse();

            using (var command = new SQLiteCommand(connection))
            {
                try
                {
                    command.CommandText =
    @"DELETE FROM FrequencyPair
    WHERE ID=@ID";

                    command.Parameters.Clear();

                    var idParameter = new SQLiteParameter("@ID", DbType.Int32) { Value = id };

                    command.Parameters.AddParamRange(idParameter);

                    // If the call returns false, the count stays 0 and control falls through to
                    // the failure response after the using block.
                    if (command.ExecuteNonQuery(out int deletions))
                    {
                        frequencyPairsDeleted += deletions;
                        response.Success = true;
                        return response;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so the caller learns of them only
                    // through the failure response.
                    LoggingMediator.Log(ex, LogEventType.Error);
                }
            }

            return new DeleteFrequencyPairResponse { Success = false, FailureInformation = "Unable to delete Frequency Pair." };
        }
        /// <summary>
        /// Deletes every pair belonging to one protocol in a single statement, with no transaction.
        /// The count reported by the statement is passed back through frequencyPairsDeleted.
        /// </summary>
        public static DeleteFrequencyPairsByProtocolIDResponse DeleteFrequencyPairsByProtocolID(this SQLiteConnection connection, int protocolId, out int frequencyPairsDeleted)
        {
            frequencyPairsDeleted = 0;

            DatabaseUtilities.ConnectionIsValid(connection);

            if (protocolId < 1)
            {
                throw new Exception("Provided Protocol ID was invalid.");
            }

            var response = new DeleteFrequencyPairsByProtocolIDResponse();

            using (var command = new SQLiteCommand(connection))
            {
                try
                {
                    // The placeholder is named @ID but holds the protocol ID. It is matched
                    // against the ProtocolID column, not the row ID.
                    command.CommandText =
    @"DELETE FROM FrequencyPair
    WHERE ProtocolID=@ID";

                    command.Parameters.Clear();

                    var idParameter = new SQLiteParameter("@ID", DbType.Int32) { Value = protocolId };

                    command.Parameters.AddParamRange(idParameter);

                    // As with the single delete, success depends only on the boolean result, and
                    // the reported count is passed back unchanged.
                    if (command.ExecuteNonQuery(out int deletions))
                    {
                        frequencyPairsDeleted += deletions;
                        response.Success = true;
                        return response;
                    }
                }
                catch (Exception ex)
                {
                    LoggingMediator.Log(ex, LogEventType.Error);
                }
            }

            return new DeleteFrequencyPairsByProtocolIDResponse { Success = false, FailureInformation = "Unable to delete Frequency Pairs." };
        }

        /// <summary>
        /// Deletes every row of the table, with no transaction and no out count. The row count from
        /// the call is discarded. It returns false when the call reports failure or throws, and the
        /// exception is logged in that case.
        /// </summary>
        public static bool ClearFrequencyPairs(this SQLiteConnection connection)
        {
            DatabaseUtilities.ConnectionIsValid(connection);

            using (var command = new SQLiteCommand(connection))
            {
                try
                {
                    command.CommandText =
    @"DELETE FROM FrequencyPair";

                    // A true result from the overload means success whatever count it reports,
                    // including zero rows for an already empty table if the overload reports it
                    // that way.
                    if (command.ExecuteNonQuery(out int deleted)) return true;
                }
                catch (Exception ex)
                {
                    LoggingMediator.Log(ex, LogEventType.Error);
                }
            }

            return false;
        }
    }
}
