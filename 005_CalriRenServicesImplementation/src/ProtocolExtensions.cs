/*
 * Reads and writes rows of the SQLite Protocol table, and the FrequencyPair rows linked to it,
 * through extension methods on an open SQLiteConnection that return contract response objects.
 * Most public methods first check the connection with DatabaseUtilities.ConnectionIsValid. They
 * build a parameterized SQLiteCommand and map reader columns by position into ProtocolInformation
 * and FrequencyPairInformation. On an exception they log through LoggingMediator and return a
 * failure value instead of throwing. The insert and update methods run inside one transaction and
 * use GetNextProtocolCode and the clash checks on that same connection, so they see rows added
 * earlier in the batch. Dates are stored as text and turned back into DateTime by
 * Utilities.CalriRenDateParse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using CODE.Framework.Core.Utilities;
using CalriRen.Services.Contracts;

namespace CalriRen.Services.Implementation {
	/// <summary>
	/// The class holds no state. Each call creates and disposes its own SQLiteCommand on the
	/// connection it is given. Only GetNextAvailableProtocolID and the parameterless overloads
	/// change a connection's open or closed state.
	/// </summary>
	public static class ProtocolExtensions {
		/// <summary>
		/// Looks up one protocol by primary key, and IDs below 1 are rejected before any query.
		/// When no row has this ID, reading the columns without a current row throws, so the catch
		/// logs it and the generic failure below is returned.
		/// </summary>
		public static GetProtocolResponse GetProtocolRecord(this SQLiteConnection connection, int protocolId) {
			DatabaseUtilities.ConnectionIsValid(connection);
			if (protocolId < 1) return new GetProtocolResponse { Success = false, FailureInformation = "Provided Protocol ID not valid." };
			var retVal = new GetProtocolResponse();

			try {
				using (var command = new SQLiteCommand(connection)) {
					command.CommandText = @"SELECT
    ID,
    Code,
    Name,
    FullName,
    IsStandard,
    ClonedFromID,
    DateCreated,
    DateModified
FROM Protocol
WHERE ID=@ID";
					command.Parameters.Add(new SQLiteParameter("@ID", DbType.Int32) { Value = protocolId });

					using (var reader = command.ExecuteReader()) {
						reader.Read();

						// Columns are read by ordinal, so this mapping must stay in step with the
						// SELECT list: 0 ID, 1 Code, 2 Name, 3 FullName, 4 IsStandard, 5
						// ClonedFromID, and 6 and 7 the two date strings.
						retVal.Protocol = new ProtocolInformation {
							ID = reader.GetInt32(0),
							ProtocolCode = reader.GetString(1),
							ProtocolName = reader.GetString(2),
							ProtocolFullName = reader.GetString(3),
							IsStandard = reader.GetBoolean(4),
							ClonedFromID = reader.GetInt32(5),
							DateCreated = Utilities.CalriRenDateParse(reader.GetString(6)),
							DateModified = Utilities.CalriRenDateParse(reader.GetString(7))
						};
					}
				}
				
				retVal.Success = true;

				return retVal;
			}
			catch (Exception _Exception) {
				LoggingMediator.Log(_Exception, LogEventType.Error);
			}

			return new GetProtocolResponse { Success = false, FailureInformation = "Unable to retrieve Protocol." };
		}

		/// <summary>
		/// Finds a protocol whose Code, Name and DateCreated each contain the given text. All three
		/// are required, and a blank one fails before any query.
		/// </summary>
		public static GetProtocolByDetailsResponse GetProtocolByDetails(this SQLiteConnection connection, GetProtocolByDetailsRequest request) {
			DatabaseUtilities.ConnectionIsValid(connection);
			if (request.ProtocolCode.IsNullOrWhiteSpace() || request.ProtocolName.IsNullOrWhiteSpace() || request.DateCreated.IsNullOrWhiteSpace())
				return new GetProtocolByDetailsResponse {
					Success = false,
					FailureInformation = "Provided details were insufficient."
				};

			var retVal = new GetProtocolByDetailsResponse();

			try {
				using (var command = new SQLiteCommand(connection)) {
					command.CommandText = @"SELECT
    ID,
    Code,
    Name,
    FullName,
    IsStandard,
    ClonedFromID,
    DateCreated,
    DateModified
FROM Protocol
WHERE Code LIKE @Code
AND Name LIKE @Name
AND DateCreated LIKE @DateCreated";
					// Each value is wrapped in % on both sides, so LIKE matches it anywhere in the
					// column; for example, Code 12 matches 0012 and 1200. SQLite's LIKE ignores
					// ASCII case, and any % or _ inside the request text also acts as a wildcard.
					command.Parameters.Add(new SQLiteParameter("@Code", DbType.String) { Value = "%" + request.ProtocolCode + "%" });
					command.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = "%" + request.ProtocolName + "%" });
					command.Parameters.Add(new SQLiteParameter("@DateCreated", DbType.String) { Value = "%" + request.DateCreated + "%" });

					// ExecuteScalar returns the first column of the first matching row, which is
					// that row's ID, or null when nothing matches; Convert.ToInt32 turns null into
					// 0. The reader therefore runs only after a row with a positive ID was found,
					// executing the same query a second time and mapping only its first row.
					if (Convert.ToInt32(command.ExecuteScalar()) > 0)
						using (var reader = command.ExecuteReader()) {
							reader.Read();

							retVal.Protocol = new ProtocolInformation {
								ID = reader.GetInt32(0),
								ProtocolCode = reader.GetString(1),
								ProtocolName = reader.GetString(2),
								ProtocolFullName = reader.GetString(3),
								IsStandard = reader.GetBoolean(4),
								ClonedFromID = reader.GetInt32(5),
								DateCreated = Utilities.CalriRenDateParse(reader.GetString(6)),
								DateModified = Utilities.CalriRenDateParse(reader.GetString(7))
							};
						}
				}

				// Success follows whether a row was mapped, so no match gives a failed response
				// with a message rather than an exception.
				retVal.Success = retVal.Protocol != null;
				retVal.FailureInformation = retVal.Success ? string.Empty : "Unable to retrieve Protocol.";

				return retVal;
			}
			catch (Exception _Exception) {
				LoggingMediator.Log(_Exception, LogEventType.Error);
			}

			return new GetProtocolByDetailsResponse { Success = false, FailureInformation = "Unable to retrieve Protocol." };
		}

		/// <summary>
		/// Finds a protocol by exact name after trimming. A name that matches no row is not an
		/// error: the response is successful with a null Protocol.
		/// </summary>
		public static GetProtocolByNameResponse GetProtocolByName(this SQLiteConnection connection, GetProtocolByNameRequest request) {
			DatabaseUtilities.ConnectionIsValid(connection);
			// The trimmed name is written back into the caller's request object. A null name stays
			// null and is rejected just below.
			request.ProtocolName = request.ProtocolName?.Trim();

			if (request.ProtocolName.IsNullOrWhiteSpace())
				return new GetProtocolByNameResponse {
					Success = false,
					FailureInformation = "Request did not contain a protocol name."
				};

			var retVal = new GetProtocolByNameResponse();

			try {
				using (var command = new SQLiteCommand(connection)) {
					command.CommandText = "SELECT COUNT(1) FROM Protocol WHERE Name = @Name";
					command.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = request.ProtocolName });

					// A COUNT first decides whether the row fetch is needed. The @Name parameter
					// stays attached when the command text is swapped, so the second query reuses
					// it.
					var protocolExists = Convert.ToInt32(command.ExecuteScalar()) > 0;
					if (protocolExists) {
						command.CommandText = @"SELECT
    ID,
    Code,
    Name,
    FullName,
    IsStandard,
    ClonedFromID,
    DateCreated,
    DateModified
FROM Protocol
WHERE Name = @Name";

						using (var reader = command.ExecuteReader()) {
							if (reader.Read()) {
								retVal.Protocol = new ProtocolInformation {
									ID = reader.GetInt32(0),
									ProtocolCode = reader.GetString(1),
									ProtocolName = reader.GetString(2),
									ProtocolFullName = reader.GetString(3),
									IsStandard = reader.GetBoolean(4),
									ClonedFromID = reader.GetInt32(5),
									DateCreated = Utilities.CalriRenDateParse(reader.GetString(6)),
									DateModified = Utilities.CalriRenDateParse(reader.GetString(7))
								};
							}
							else {
								// A row that was just counted but cannot be read is logged as
								// information and reported as a failure, unlike the not-found
								// case, which succeeds.
								LoggingMediator.Log("Unable to retrieve Protocol by Name.", LogEventType.Information);
								return new GetProtocolByNameResponse {
									Success = false,
									FailureInformation = "Unable to retrieve Protocol by Name."
								};
							}
						}
					}
					else {
						// No matching name leaves Protocol null while Success is still set true
						// below, so callers must test Protocol to learn whether the name exists.
						retVal.Protocol = null;
					}
				}

				retVal.Success = true;

				return retVal;
			}
			catch (Exception _Exception) {
				LoggingMediator.Log(_Exception, LogEventType.Error);
			}

			return new GetProtocolByNameResponse { Success = false, FailureInformation = "Unable to retrieve Protocol." };
		}

		/// <summary>
		/// Returns every protocol without its frequency pairs, sorted by Code in memory after
		/// reading.
		/// </summary>
		public static GetProtocolsListResponse GetProtocolRecords(this SQLiteConnection connection) {
			DatabaseUtilities.ConnectionIsValid(connection);
			var retVal = new GetProtocolsListResponse();

			try {
				using (var command = new SQLiteCommand(connection)) {
					command.CommandText = @"SELECT
    ID,
    Code,
    Name,
    FullName,
    IsStandard,
    ClonedFromID,
    DateCreated,
    DateModified
FROM Protocol";

					using (var reader = command.ExecuteReader()) {
						while (reader.Read()) {
							ProtocolInformation protocolInformation = new ProtocolInformation {
								ID = reader.GetInt32(0),
								ProtocolCode = reader.GetString(1),
								ProtocolName = reader.GetString(2),
								ProtocolFullName = reader.GetString(3),
								IsStandard = reader.GetBoolean(4),
								ClonedFromID = reader.GetInt32(5)
							};

							string dtCreated = reader.GetString(6);
							string dtModified = reader.GetString(7);

							protocolInformation.DateCreated = Utilities.CalriRenDateParse(dtCreated);
							protocolInformation.DateModified = Utilities.CalriRenDateParse(dtModified);

							retVal.Protocols.Add(protocolInformation);
						}
					}
				}

				// Sorting uses the default string comparer on the code text. Codes made by
				// GetNextProtocolCode are zero-padded to four digits, so 0009 sorts before 0010
				// while all codes have the same width.
				retVal.Protocols = retVal.Protocols.OrderBy(x => x.ProtocolCode).ToList();

				retVal.Success = true;
			}
			catch (Exception _Exception) {
				LoggingMediator.Log(_Exception, LogEventType.Error);
				// On failure, the partly filled list is dropped and a new response without rows is
				// returned.
				return new GetProtocolsListResponse { Success = false, FailureInformation = "Unable to retrieve Protocols." };
			}

			return retVal;
		}

		/// <summary>
		/// Returns protocols with their frequency pairs from one joined query, grouping rows by
		/// protocol ID as they arrive. Because of the inner JOIN, a protocol with no FrequencyPair
		/// rows is not returned at all.
		/// </summary>
		public static GetProtocolsListWithFrequenciesResponse GetProtocolsListWithFrequencies(this SQLiteConnection connection) {
			DatabaseUtilities.ConnectionIsValid(connection);
			var retVal = new GetProtocolsListWithFrequenciesResponse();

			try {
				using (var command = new SQLiteCommand(connection)) {
					command.CommandText = @"SELECT
    p.ID,
    p.Code,
    p.Name,
    p.FullName,
    p.IsStandard,
    p.ClonedFromID,
    p.DateCreated,
    p.DateModified,
    fp.ID,
    fp.ProtocolID,
    fp.Ctop,
    fp.Sequence,
    fp.Waveshape,
    fp.Freq1,
    fp.Freq2,
    fp.Current,
    fp.Duration,
    fp.Polarity,
    fp.DateCreated,
    fp.DateModified
FROM Protocol p
JOIN FrequencyPair fp ON p.Id = fp.ProtocolID";

					using (var reader = command.ExecuteReader()) {
						while (reader.Read()) {
							var id = reader.GetInt32(0);

							// Each joined row repeats the protocol columns, so the first row for
							// an ID creates the ProtocolInformation and later rows only add a
							// pair. For example, rows with IDs 3, 3, 7 give two protocols: 3 with
							// two pairs and 7 with one. The query has no ORDER BY, so protocols
							// and pairs keep the order SQLite returns.
							ProtocolInformation protocolInformation = retVal.Protocols.FirstOrDefault(x => x.ID.Equals(id));

							if (protocolInformation == null) {
								protocolInformation = new ProtocolInformation {
									ID = id,
									ProtocolCode = reader.GetString(1),
									ProtocolName = reader.GetString(2),
									ProtocolFullName = reader.GetString(3),
									IsStandard = reader.GetBoolean(4),
									ClonedFromID = reader.GetInt32(5),
									DateCreated = Utilities.CalriRenDateParse(reader.GetString(6)),
									DateModified = Utilities.CalriRenDateParse(reader.GetString(7)),
									FrequencyPairs = new List<FrequencyPairInformation>()
								};

								retVal.Protocols.Add(protocolInformation);
							}

							// Pairs read from the database are marked Edited false. Waveshape and
							// polarity text are turned into their typed forms by Utilities
							// helpers, and both frequencies are read as decimal.
							protocolInformation.FrequencyPairs.Add(new FrequencyPairInformation {
								ID = reader.GetInt32(8),
								ProtocolID = reader.GetInt32(9),
								Ctop = reader.GetString(10),
								Sequence = reader.GetInt32(11),
								Waveshape = Utilities.StringToWaveShape(reader.GetString(12)),
								Frequency1 = reader.GetDecimal(13),
								Frequency2 = reader.GetDecimal(14),
								Current = reader.GetInt32(15),
								Duration = reader.GetInt32(16),
								Polarity = Utilities.StringToPolarity(reader.GetString(17)),
								DateCreated = Utilities.CalriRenDateParse(reader.GetString(18)),
								DateModified = Utilities.CalriRenDateParse(reader.GetString(19)),
								Edited = false
							});

						}
					}
				}

				retVal.Success = true;
			}
			catch (Exception _Exception) {
				LoggingMediator.Log(_Exception, LogEventType.Error);
				return new GetProtocolsListWithFrequenciesResponse { Success = false, FailureInformation = "Unable to retrieve Protocols." };
			}

			return retVal;
		}

		/// <summary>
		/// Returns only rows with IsStandard = 1, ordered by name, with or without their frequency
		/// pairs depending on the request.
		/// </summary>
		public static GetStandardProtocolsResponse GetStandardProtocols(this SQLiteConnection connection, GetStandardProtocolsRequest request) {
			DatabaseUtilities.ConnectionIsValid(connection);
			var retVal = new GetStandardProtocolsResponse();

			try {
				using (var command = new SQLiteCommand(connection)) {
					command.CommandText = @"SELECT
    p.ID,
    p.Code,
    p.Name,
    p.FullName,
    p.IsStandard,
    p.ClonedFromID,
    p.DateCreated,
    p.DateModified
FROM Protocol p
WHERE p.IsStandard = 1
ORDER BY p.Name";

					// When pairs are requested, the query is replaced by a joined version with the
					// same first eight columns, so one mapping serves both. The inner JOIN drops
					// standard protocols that have no pairs.
					if (request.IncludeFrequencyPairs) {
						command.CommandText = @"SELECT
    p.ID,
    p.Code,
    p.Name,
    p.FullName,
    p.IsStandard,
    p.ClonedFromID,
    p.DateCreated,
    p.DateModified,
    fp.ID,
    fp.ProtocolID,
    fp.Ctop,
    fp.Sequence,
    fp.Waveshape,
    fp.Freq1,
    fp.Freq2,
    fp.Current,
    fp.Duration,
    fp.Polarity,
    fp.DateCreated,
    fp.DateModified
FROM Protocol p
JOIN FrequencyPair fp ON p.Id = fp.ProtocolID
WHERE p.IsStandard = 1
ORDER BY p.Name";
					}

					using (var reader = command.ExecuteReader()) {
						while (reader.Read()) {
							var id = reader.GetInt32(0);

							ProtocolInformation protocolInformation = retVal.Protocols.FirstOrDefault(x => x.ID.Equals(id));

							// Without pairs, each row is its own protocol, so the ID lookup only
							// merges rows in the joined form.
							if (protocolInformation == null) {
								protocolInformation = new ProtocolInformation {
									ID = id,
									ProtocolCode = reader.GetString(1),
									ProtocolName = reader.GetString(2),
									ProtocolFullName = reader.GetString(3),
									IsStandard = reader.GetBoolean(4),
									ClonedFromID = reader.GetInt32(5),
									DateCreated = Utilities.CalriRenDateParse(reader.GetString(6)),
									DateModified = Utilities.CalriRenDateParse(reader.GetString(7))
								};

								retVal.Protocols.Add(protocolInformation);
							}

							// Columns 8 to 19 exist only in the joined query, so they are read
							// only when pairs were requested.
							if (request.IncludeFrequencyPairs) {
								protocolInformation.FrequencyPairs.Add(new FrequencyPairInformation {
									ID = reader.GetInt32(8),
									ProtocolID = reader.GetInt32(9),
									Ctop = reader.GetString(10),
									Sequence = reader.GetInt32(11),
									Waveshape = Utilities.StringToWaveShape(reader.GetString(12)),
									Frequency1 = reader.GetDecimal(13),
									Frequency2 = reader.GetDecimal(14),
									Current = reader.GetInt32(15),
									Duration = reader.GetInt32(16),
									Polarity = Utilities.StringToPolarity(reader.GetString(17)),
									DateCreated = Utilities.CalriRenDateParse(reader.GetString(18)),
									DateModified = Utilities.CalriRenDateParse(reader.GetString(19)),
									Edited = false
								});
							}
						}
					}
				}

				retVal.Success = true;
			}
			catch (Exception _Exception) {
				LoggingMediator.Log(_Exception, LogEventType.Error);
				return new GetStandardProtocolsResponse { Success = false, FailureInformation = "Unable to retrieve Protocols." };
			}

			return retVal;
		}

		/// <summary>
		/// Inserts a list of protocols in one transaction, giving each a new code; inserted returns
		/// the number of rows added. With databaseInsert false, a clash rolls back and returns the
		/// clash message, and the commit needs the inserted count to equal the list length. With
		/// databaseInsert true, clashing protocols are skipped, the protocols' own dates are
		/// stored, and whatever was inserted is committed.
		/// </summary>
		public static SaveProtocolResponse InsertProtocolRecords(this SQLiteConnection connection, List<ProtocolInformation> protocols, out int inserted, bool databaseInsert = false) {
			inserted = 0;
			DatabaseUtilities.ConnectionIsValid(connection);

			if (protocols == null)
				return new SaveProtocolResponse { Success = false, FailureInformation = "Provided Protocols List was NULL." };

			if (protocols.Count <= 0)
				return new SaveProtocolResponse { Success = false, FailureInformation = "Provided Protocols List was empty." };

			var retVal = new SaveProtocolResponse();

			using (var command = new SQLiteCommand(connection)) {
				using (var transaction = connection.BeginTransaction()) {
					try {
						command.CommandText = @"INSERT INTO Protocol
    (Code,
    Name,
    FullName,
    IsStandard,
    DateCreated,
    DateModified,
    ClonedFromID)
VALUES
    (@Code,
    @Name,
    @FullName,
    @IsStandard,
    @DateCreated,
    @DateModified,
    @ClonedFromID)";
						command.Parameters.Clear();

						var codeParam = new SQLiteParameter("@Code", DbType.String);
						var nameParam = new SQLiteParameter("@Name", DbType.String);
						var fullNameParam = new SQLiteParameter("@FullName", DbType.String);
						var standardParam = new SQLiteParameter("@IsStandard", DbType.Boolean);
						// Both timestamps default to the time of the call, taken once for the
						// whole batch and written as text in the current culture's format. They
						// are replaced for each protocol only in databaseInsert mode.
						var createdParam = new SQLiteParameter("@DateCreated", DbType.String) { Value = DateTime.Now.ToString() };
						var modifiedParam = new SQLiteParameter("@DateModified", DbType.String) { Value = DateTime.Now.ToString() };
						var clonedParam = new SQLiteParameter("@ClonedFromID", DbType.Int32);

						// The parameter objects are attached once and only their Value changes per
						// protocol, so each execution runs the same INSERT with that protocol's
						// values.
						command.Parameters.AddParamRange(codeParam, nameParam, fullNameParam, standardParam, createdParam, modifiedParam, clonedParam);

						var cultureInfo = new CultureInfo("en-US");
						foreach (var protocol in protocols) {
							// Null entries are skipped but still counted in protocols.Count.
							// Outside databaseInsert mode, any null entry therefore leaves the
							// final count short and the batch is rolled back.
							if (protocol == null) continue;

							// Every protocol gets a fresh code, overwriting any code it came with,
							// and the caller's object is changed too. The lookup runs on this
							// connection and sees rows inserted earlier in the loop: if the
							// highest code is 0007, the first protocol gets 0008 and the next gets
							// 0009.
							var nextProtocolCode = connection.GetNextProtocolCode();
							protocol.ProtocolCode = nextProtocolCode.Value;

							// ProtocolExists reports a clash when the code or name is blank or
							// already used by another row, and its Key holds the message for the
							// user.
							var protocolExists = connection.ProtocolExists(protocol);
							if (protocolExists.Value) {
								if (databaseInsert) continue;

								transaction.Rollback();
								return new SaveProtocolResponse { Success = false, FailureInformation = protocolExists.Key };
							}

							codeParam.Value = string.Format(cultureInfo, protocol.ProtocolCode.ToNonEmptyTrimmedString());

							// The name loses whatever RemoveInvalidProtocolNameCharacters strips
							// and is trimmed. When it is longer than
							// DatabaseUtilities.MaxProtocolNameCharacters, it is cut to its first
							// 16 characters.
							var protocolName = string.Format(cultureInfo, "{0}", protocol.ProtocolName.RemoveInvalidProtocolNameCharacters().ToNonEmptyTrimmedString());
							if (protocolName.Length > DatabaseUtilities.MaxProtocolNameCharacters) protocolName = protocolName.Substring(0, 16);
							nameParam.Value = string.Format(cultureInfo, "{0}", protocolName);

							fullNameParam.Value = (protocol.ProtocolFullName ?? String.Empty).Trim();
							standardParam.Value = protocol.IsStandard;
							clonedParam.Value = protocol.ClonedFromID;

							if (databaseInsert) {
								createdParam.Value = string.Format(cultureInfo, protocol.DateCreated.ToString());
								modifiedParam.Value = string.Format(cultureInfo, protocol.DateModified.ToString());
							}

							int tempInserted;
							// This ExecuteNonQuery overload returns success and passes the
							// affected row count out. A failed insert is only logged, and the
							// shortfall is caught by the count check after the loop.
							if (command.ExecuteNonQuery(out tempInserted)) {
								inserted += tempInserted;
							}
							else {
								LoggingMediator.Log(
									string.Format("Unable to insert record. Details:\r\nProtocol Code: {0}\r\nMode: {1}",
										protocol.ProtocolCode, protocol.ProtocolName), LogEventType.Warning);
							}
						}

						// Example: three protocols with one failed insert gives inserted 2, not 3,
						// so the transaction is rolled back, yet inserted still reports 2 to the
						// caller.
						if (inserted == protocols.Count || databaseInsert) {
							transaction.Commit();
							retVal.Success = true;
							return retVal;
						}

						transaction.Rollback();
						return new SaveProtocolResponse {
							Success = false,
							FailureInformation = "Unable to insert all provided Protocols. No changes were made."
						};
					}
					catch (Exception _Exception) {
						// Any exception rolls back the whole batch and falls through to the
						// generic failure below.
						LoggingMediator.Log(_Exception, LogEventType.Error);
						transaction.Rollback();
					}
				}
			}

			return new SaveProtocolResponse { Success = false, FailureInformation = "Unable to Save Protocols." };
		}

		/// <summary>
		/// Inserts protocols together with their frequency pairs in one transaction, switching one
		/// command between three statements: the protocol INSERT, a last_insert_rowid query for the
		/// new protocol's ID, and the pair INSERT. The commit happens only when the count of
		/// inserted protocol rows matches the number of protocols; otherwise everything is rolled
		/// back.
		/// </summary>
		public static SaveProtocolResponse InsertProtocolsWithFrequencyPairs(this SQLiteConnection connection, IEnumerable<ProtocolInformation> protocols, out int inserted) {
			inserted = 0;
			// protocols is walked here, again by Any and again by the loop, so the sequence must
			// yield the same items each time. The null-safe count is taken before the null check
			// below.
			var protocolCount = protocols?.Count() ?? 0;

			DatabaseUtilities.ConnectionIsValid(connection);

			if (protocols == null)
				return new SaveProtocolResponse { Success = false, FailureInformation = "Provided Protocols List was NULL." };

			if (protocols.Any() == false)
				return new SaveProtocolResponse { Success = false, FailureInformation = "Provided Protocols List was empty." };

			var retVal = new SaveProtocolResponse();

			using (var command = new SQLiteCommand(connection)) {
				using (var transaction = connection.BeginTransaction()) {
					try {
						const string insertProtocolCommandText = @"INSERT INTO Protocol
    (Code,
    Name,
    FullName,
    IsStandard,
    DateCreated,
    DateModified,
    ClonedFromID)
VALUES
    (@Code,
    @Name,
    @FullName,
    @IsStandard,
    @DateCreated,
    @DateModified,
    @ClonedFromID)";

						const string insertFrequencyPairCommandText = @"INSERT INTO FrequencyPair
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

						const string lastInsertedCommandText = "SELECT last_insert_rowid()";

						var codeParam = new SQLiteParameter("@Code", DbType.String);
						var nameParam = new SQLiteParameter("@Name", DbType.String);
						var fullNameParam = new SQLiteParameter("@FullName", DbType.String);
						var standardParam = new SQLiteParameter("@IsStandard", DbType.Boolean);
						var clonedParam = new SQLiteParameter("@ClonedFromID", DbType.Int32);

						var protocolIdParam = new SQLiteParameter("@ProtocolID", DbType.Int32);
						var ctopParam = new SQLiteParameter("@Ctop", DbType.String);
						var sequenceParam = new SQLiteParameter("@Sequence", DbType.Int32);
						var waveShapeParam = new SQLiteParameter("@Waveshape", DbType.String);
						var freq1Param = new SQLiteParameter("@Freq1", DbType.Decimal);
						var freq2Param = new SQLiteParameter("@Freq2", DbType.Decimal);
						var currentParam = new SQLiteParameter("@Current", DbType.Int32);
						var durationParam = new SQLiteParameter("@Duration", DbType.Int32);
						var polarityParam = new SQLiteParameter("@Polarity", DbType.String);

						// Both strings come from DateTime.Now in the current culture's format,
						// moments apart. They are written instead of any date earlier than the
						// year 2000, as the comment below describes.
						var dtCreated = DateTime.Now.ToString();
						var dtModified = DateTime.Now.ToString();

						var createdParam = new SQLiteParameter("@DateCreated", DbType.String);
						var modifiedParam = new SQLiteParameter("@DateModified", DbType.String);

						// createdParam and modifiedParam belong to both arrays, so one pair of
						// objects serves the protocol INSERT and the pair INSERT.
						// UpdateCommandText detaches and re-adds the right array whenever the
						// statement changes.
						var protocolParams = new[] { codeParam, nameParam, fullNameParam, standardParam, createdParam, modifiedParam, clonedParam };
						var fpParams = new[] { protocolIdParam, ctopParam, sequenceParam, waveShapeParam, freq1Param, freq2Param, currentParam, durationParam, polarityParam, createdParam, modifiedParam };

						var cultureInfo = new CultureInfo("en-US");
						// resultsRemaining starts at the number of protocols and drops by each
						// inserted protocol row; it must reach 0 for the commit.
						var resultsRemaining = protocolCount;

						foreach (var protocol in protocols) {
							// Each pass ends with the command set up for pair inserts, so the
							// protocol INSERT and its parameters are restored at the top of every
							// pass.
							UpdateCommandText(command, insertProtocolCommandText, protocolParams);
							
							var nextProtocolCode = connection.GetNextProtocolCode();
							protocol.ProtocolCode = nextProtocolCode.Value;

							codeParam.Value = string.Format(cultureInfo, protocol.ProtocolCode.ToNonEmptyTrimmedString());

                            var protocolName = string.Format(cultureInfo, "{0}", protocol.ProtocolName.RemoveInvalidProtocolNameCharacters().ToNonEmptyTrimmedString());
							if (protocolName.Length > DatabaseUtilities.MaxProtocolNameCharacters) protocolName = protocolName.Substring(0, 16);
							nameParam.Value = string.Format(cultureInfo, "{0}", protocolName);

							fullNameParam.Value = (protocol.ProtocolFullName ?? String.Empty).Trim();
							standardParam.Value = protocol.IsStandard;
							clonedParam.Value = protocol.ClonedFromID;
							// Dates from the year 2000 on are kept as given, and any earlier date
							// (a default DateTime, year 1) is replaced by the time of this call.
							createdParam.Value = protocol.DateCreated.Year < 2000 ? dtCreated : protocol.DateCreated.ToString();
							modifiedParam.Value = protocol.DateModified.Year < 2000 ? dtModified : protocol.DateModified.ToString();

							if (!command.ExecuteNonQuery(out var tempInsert)) {
								LoggingMediator.Log(
									string.Format("Unable to insert record. Details:\r\nProtocol Code: {0}\r\nMode: {1}",
										protocol.ProtocolCode, protocol.ProtocolName), LogEventType.Warning);
								// A failed protocol insert stops the loop, leaving
								// resultsRemaining above 0, so the batch is rolled back.
								break;
							}

							resultsRemaining -= tempInsert;

							// last_insert_rowid gives the rowid of the latest successful INSERT on
							// this connection, which is the protocol just added, and that ID
							// becomes the ProtocolID of every pair below. Parameters are cleared
							// because this query takes none.
							command.Parameters.Clear();
							command.CommandText = lastInsertedCommandText;
							int lastPrimaryKey = Convert.ToInt32(command.ExecuteScalar());

							UpdateCommandText(command, insertFrequencyPairCommandText, fpParams);

							// frequencyPairsCount counts down once per inserted pair. It stays
							// above 0 when a pair fails Utilities.ValidFrequencyPair or its insert
							// fails, which ends the protocol loop below.
							int frequencyPairsCount = protocol.FrequencyPairs.Count;
							foreach (var fp in protocol.FrequencyPairs)
							{
								// An invalid pair ends the pair loop, so neither it nor any pair
								// after it is inserted.
								if (!Utilities.ValidFrequencyPair(fp).Key) { break; }
								
								protocolIdParam.Value = lastPrimaryKey;
								ctopParam.Value = string.Format(cultureInfo, "{0}", fp.Ctop.ToNonEmptyTrimmedString());
								sequenceParam.Value = fp.Sequence;
								waveShapeParam.Value = string.Format(cultureInfo, fp.Waveshape.ToWaveshapeString());
								freq1Param.Value = fp.Frequency1;
								freq2Param.Value = fp.Frequency2;
								currentParam.Value = fp.Current;
								durationParam.Value = fp.Duration;
								polarityParam.Value = string.Format(cultureInfo, fp.Polarity.ToPolarityString());

								// Pairs are stamped with the owning protocol's dates, under the
								// same before-2000 rule.
								createdParam.Value = protocol.DateCreated.Year < 2000 ? dtCreated : protocol.DateCreated.ToString();
								modifiedParam.Value = protocol.DateModified.Year < 2000 ? dtModified : protocol.DateModified.ToString();

								if (command.ExecuteNonQuery(out var tempFPInsert)) {
									frequencyPairsCount -= tempFPInsert;
								}
								else {
									LoggingMediator.Log(
										string.Format("Unable to insert record. Details:\r\nProtocol ID: {0}\r\nSequence: {1}", fp.ProtocolID,
											fp.Sequence), LogEventType.Warning);
									break;
								}
							}
							// A short pair count stops the protocol loop, so later protocols are
							// not inserted.
							if (frequencyPairsCount != 0) { break; }
						}

						// Example: four protocols where the third fails to insert leaves
						// resultsRemaining at 2 and inserted at 2. The rollback means none of them
						// stay, though inserted still reports 2.
						inserted = protocolCount - resultsRemaining;

						if (resultsRemaining != 0)
						{
							transaction.Rollback();
							return new SaveProtocolResponse { Success = false, FailureInformation = "Failed to insert Protocols with Frequency Pairs." };
						}
						
						transaction.Commit();
						retVal.Success = true;
						return retVal;
					}
					catch (Exception _Exception) {
						// Exceptions here are logged as Critical, and the batch is rolled back.
						LoggingMediator.Log("Failed to insert Protocols with Frequency Pairs.", _Exception, LogEventType.Critical);
						transaction.Rollback();
					}
				}
			}

			return new SaveProtocolResponse { Success = false, FailureInformation = "Failed to insert Protocols with Frequency Pairs." };
		}

		/// <summary>
		/// Updates the code, name, full name, modification time and ClonedFromID of existing rows
		/// by ID, in one transaction that commits only if every row was updated. IsStandard and
		/// DateCreated are not changed.
		/// </summary>
		public static SaveProtocolResponse UpdateProtocolRecords(this SQLiteConnection connection, List<ProtocolInformation> protocols, out int updated) {
			updated = 0;
			DatabaseUtilities.ConnectionIsValid(connection);

			if (protocols == null)
				return new SaveProtocolResponse { Success = false, FailureInformation = "Provided Protocols List was NULL." };

			if (protocols.Count <= 0)
				return new SaveProtocolResponse { Success = false, FailureInformation = "Provided Protocols List was empty." };

			var retVal = new SaveProtocolResponse();

			using (var command = new SQLiteCommand(connection)) {
				using (var transaction = connection.BeginTransaction()) {
					try {
						command.CommandText = @"UPDATE Protocol SET
    Code=@Code,
    Name=@Name,
    FullName=@FullName,
    DateModified=@DateModified,
    ClonedFromID=@ClonedFromID
WHERE ID=@ID";
						command.Parameters.Clear();

						var idParam = new SQLiteParameter("@ID", DbType.Int32);
						var codeParam = new SQLiteParameter("@Code", DbType.String);
						var nameParam = new SQLiteParameter("@Name", DbType.String);
						var fullNameParam = new SQLiteParameter("@FullName", DbType.String);
						// One modification time, taken at the call as current-culture text, is
						// written to every updated row.
						var modifiedParam = new SQLiteParameter("@DateModified", DbType.String) { Value = DateTime.Now.ToString() };
						var clonedParam = new SQLiteParameter("@ClonedFromID", DbType.Int32);

						command.Parameters.AddParamRange(idParam, codeParam, nameParam, fullNameParam, modifiedParam, clonedParam);

						var cultureInfo = new CultureInfo("en-US");
						foreach (var protocol in protocols) {
							var updateProtocol = false;

							if (protocol == null) continue;

							// An update goes ahead only when ProtocolExists finds no clash, and
							// that check ignores a match on the protocol's own ID, so a row can
							// keep its current code and name. A blank code or name, or one held by
							// another row, rolls back every update done so far and returns the
							// clash message.
							var protocolExists = connection.ProtocolExists(protocol);
							if (!protocolExists.Value) {
								// A protocol with an ID of 0 or below passes the clash check but
								// is not updated. It is only logged, and it leaves updated short,
								// so the batch is rolled back.
								if (protocol.ID > 0) {
									idParam.Value = protocol.ID;
									codeParam.Value = string.Format(cultureInfo, protocol.ProtocolCode.ToNonEmptyTrimmedString());

									var protocolName = string.Format(cultureInfo, "{0}", protocol.ProtocolName.RemoveInvalidProtocolNameCharacters().ToNonEmptyTrimmedString());
									if (protocolName.Length > DatabaseUtilities.MaxProtocolNameCharacters) protocolName = protocolName.Substring(0, 16);
									nameParam.Value = string.Format(cultureInfo, "{0}", protocolName);

									fullNameParam.Value = (protocol.ProtocolFullName ?? String.Empty).Trim();
									clonedParam.Value = protocol.ClonedFromID;

									int tempUpdated;
									if (command.ExecuteNonQuery(out tempUpdated)) {
										updated += tempUpdated;
										updateProtocol = true;
									}
								}

								if (!updateProtocol)
									LoggingMediator.Log(
										string.Format(
											"\r\nUnable to update record. Details:\r\nID: {0}\r\nProtocol Code: {1}\r\nMode Name: {2}",
											protocol.ID, protocol.ProtocolCode, protocol.ProtocolName), LogEventType.Warning);
							}
							else {
								transaction.Rollback();
								return new SaveProtocolResponse { Success = false, FailureInformation = protocolExists.Key };
							}
						}

						// The commit requires the affected row total to equal the list length, so
						// a null entry or an ID that matches no row rolls back the whole batch.
						if (updated == protocols.Count) {
							transaction.Commit();
							retVal.Success = true;
							return retVal;
						}

						transaction.Rollback();
						return new SaveProtocolResponse {
							Success = false,
							FailureInformation = "Unable to update all provided Protocols. No changes were made."
						};
					}
					catch (Exception _Exception) {
						LoggingMediator.Log(_Exception, LogEventType.Error);
						transaction.Rollback();
					}
				}
			}

			return new SaveProtocolResponse { Success = false, FailureInformation = "Unable to update Protocols." };
		}

		/// <summary>
		/// Deletes one protocol by ID, and protocolsDeleted carries the affected row count. Because
		/// of the IsStandard=0 condition, a standard protocol is never removed by this call.
		/// </summary>
		public static DeleteProtocolResponse DeleteProtocolRecord(this SQLiteConnection connection, int id, out int protocolsDeleted) {
			protocolsDeleted = 0;
			DatabaseUtilities.ConnectionIsValid(connection);

			if (id < 1)
				return new DeleteProtocolResponse { Success = false, FailureInformation = "Provided Protocol ID was invalid." };

			var retVal = new DeleteProtocolResponse();

			using (var command = new SQLiteCommand(connection)) {
				try {
					command.CommandText = @"DELETE FROM Protocol
    WHERE ID=@ID
    AND IsStandard=0";
					command.Parameters.Clear();

					var idParam = new SQLiteParameter("@ID", DbType.Int32) { Value = id };

					command.Parameters.AddParamRange(idParam);
					if (command.ExecuteNonQuery(out var tempDeleted)) {
						protocolsDeleted += tempDeleted;
						retVal.Success = true;
						return retVal;
					}
				}
				catch (Exception _Exception) {
					LoggingMediator.Log(_Exception, LogEventType.Error);
				}
			}

			return new DeleteProtocolResponse { Success = false, FailureInformation = "Unable to delete Protocol." };
		}

		/// <summary>
		/// Deletes several non-standard protocols in one statement. Any ID below 1 rejects the
		/// whole request before any query, and an empty list succeeds with nothing deleted.
		/// </summary>
		public static DeleteProtocolsResponse DeleteProtocolsRecord(this SQLiteConnection connection, List<int> ids, out int protocolsDeleted) {
			protocolsDeleted = 0;
			DatabaseUtilities.ConnectionIsValid(connection);

			if (ids.Any(x => x < 1))
				return new DeleteProtocolsResponse { Success = false, FailureInformation = "Provided Protocols IDs were invalid." };

			// An empty list has nothing to delete.
			if (ids.Count == 0)
				return new DeleteProtocolsResponse { Success = true };

			var retVal = new DeleteProtocolsResponse();

			using (var command = new SQLiteCommand(connection)) {
				try {
					command.CommandText = @"DELETE FROM Protocol
    WHERE ($IDS$)
    AND IsStandard=0";
					command.Parameters.Clear();

					// One parameter is added per ID, and their names are joined with OR and put in
					// place of $IDS$. For IDs [4, 9, 12], the clause becomes ID=@ID0 OR ID=@ID1 OR
					// ID=@ID2, with the values bound as parameters rather than written into the
					// SQL.
					string parameterNames = string.Empty;
					for (int i = 0; i < ids.Count; i++) {
						int id = ids[i];

						string idParamName = "@ID" + i;
						var param = new SQLiteParameter(idParamName, DbType.Int32) { Value = id };
						parameterNames += (i == 0 ? string.Empty : " OR ") + "ID=" + idParamName;
						command.Parameters.Add(param);
					}

					command.CommandText = command.CommandText.Replace("$IDS$", parameterNames);

					if (command.ExecuteNonQuery(out var tempDeleted)) {
						protocolsDeleted += tempDeleted;
						retVal.Success = true;
						return retVal;
					}
				}
				catch (Exception _Exception) {
					LoggingMediator.Log(_Exception, LogEventType.Error);
				}
			}

			return new DeleteProtocolsResponse { Success = false, FailureInformation = "Unable to delete Protocols." };
		}

		/// <summary>
		/// Deletes every Protocol row, standard ones included. It returns true when the statement
		/// reports success, and false on failure or an exception.
		/// </summary>
		public static bool ClearProtocolRecords(this SQLiteConnection connection) {
			DatabaseUtilities.ConnectionIsValid(connection);
			using (var command = new SQLiteCommand(connection)) {
				try {
					command.CommandText = "DELETE FROM Protocol";

					if (command.ExecuteNonQuery(out int tempDeleted)) {
						return true;
					}
				}
				catch (Exception _Exception) {
					LoggingMediator.Log(_Exception, LogEventType.Error);
				}
			}
			return false;
		}

		/// <summary>
		/// Checks a protocol's code and name against other rows, returning a message in Key and a
		/// rejected flag in Value. Each check has three states: null means the field was blank,
		/// true means another row has it, and false means it is free or held only by this
		/// protocol's own ID. The flag is true when either field is blank or taken, and Key always
		/// starts with the header line plus one line per problem. An exception gives a fixed
		/// message and true.
		/// </summary>
		private static KeyValuePair<string, bool> ProtocolExists(this SQLiteConnection connection, ProtocolInformation protocol) {
			bool? protocolCodeExists = null;
			bool? protocolNameExists = null;

			try {
				using (var command = new SQLiteCommand(connection)) {
					// The code check is handed to ProtocolCodeExists, which applies the same
					// own-ID exception.
					if (!protocol.ProtocolCode.IsNullOrWhiteSpace())
						protocolCodeExists = connection.ProtocolCodeExists(protocol);

					if (!protocol.ProtocolName.IsNullOrWhiteSpace()) {
						command.Parameters.Clear();

						command.CommandText = @"SELECT COUNT(1)  
FROM Protocol
WHERE Name=@Name";
						command.Parameters.Add(new SQLiteParameter("@Name", DbType.String) { Value = protocol.ProtocolName.Trim() });

						protocolNameExists = Convert.ToInt32(command.ExecuteScalar()) > 0;
						// When the name is found, the ID of the first row returned with it is
						// compared with the protocol's ID. A match, as when protocol 5 already
						// holds the name it is being saved with, is not a clash.
						if (protocolNameExists != null && protocolNameExists.Value) {
							command.CommandText = @"SELECT
    ID
FROM Protocol
WHERE Name=@Name";

							var reader = command.ExecuteReader();

							reader.Read();

							int protocolId = reader.GetInt32(0);
							reader.Close();

							if (protocol.ID == protocolId)
								protocolNameExists = false;
						}
					}
				}

				bool codeRejected = true;
				bool nameRejected = true;
				string msg = "The provided input had issues:";

				if (protocolCodeExists == null) {
					msg += Environment.NewLine + "  - The Protocol Code was blank. Please provide a unique code.";
				}
				else {
					if (protocolCodeExists.Value)
						msg += Environment.NewLine + "  - The Protocol Code already exists. Please provide a unique code.";
					else
						codeRejected = false;
				}

				if (protocolNameExists == null) {
					msg += Environment.NewLine + "  - The Protocol Name was blank. Please provide a unique name.";
				}
				else {
					if (protocolNameExists.Value)
						msg += Environment.NewLine + "  - The Protocol Name already exists. Please provide a unique name.";
					else
						nameRejected = false;
				}

				return new KeyValuePair<string, bool>(msg, codeRejected || nameRejected);
			}
			catch (Exception _Exception) {
				LoggingMediator.Log(_Exception, LogEventType.Error);
			}

			return new KeyValuePair<string, bool>("Unable to retrieve existing Protocols.", true);
		}

		/// <summary>
		/// Works out the next code as one more than the highest existing code read as an integer,
		/// padded to at least four digits. Codes 0003 and 0012 give 0013, an empty table gives
		/// 0001, and 9999 gives 10000. SQLite's CAST turns a code that does not start with digits
		/// into 0.
		/// </summary>
		public static KeyValuePair<bool, string> GetNextProtocolCode(this SQLiteConnection connection) {
			DatabaseUtilities.ConnectionIsValid(connection);
			var retVal = new KeyValuePair<bool, string>(false, string.Empty);

			try {
				using (var command = new SQLiteCommand(connection)) {
					command.CommandText = @"SELECT
    MAX(CAST(Code AS INTEGER))
FROM Protocol";

					int result = 0;
					using (var reader = command.ExecuteReader()) {
						reader.Read();
						result = reader.IsDBNull(0) ? 0 : reader.GetInt32(0);
					}

					// Key is computed from the same formatted text, so it is true whenever the
					// query ran. After an exception, the starting pair is returned: false with an
					// empty code.
					retVal = new KeyValuePair<bool, string>(!(result + 1).ToString("0000").IsNullOrWhiteSpace(), (result + 1).ToString("0000"));
				}
			}
			catch (Exception _Exception) {
				LoggingMediator.Log(_Exception, LogEventType.Error);
			}

			return retVal;
		}

		/// <summary>
		/// Opens its own connection through DatabaseUtilities.ConnectToDataBase for the lookup and
		/// disposes it afterward.
		/// </summary>
		public static KeyValuePair<bool, string> GetNextProtocolCode() {
			using (var conn = DatabaseUtilities.ConnectToDataBase()) {
				return GetNextProtocolCode(conn);
			}
		}

		/// <summary>
		/// Returns true when another row already has this code, comparing the trimmed code exactly,
		/// and false when the only match is the protocol's own ID. A blank code, or any exception,
		/// falls through to true, so callers treat both as unavailable.
		/// </summary>
		public static bool ProtocolCodeExists(this SQLiteConnection connection, ProtocolInformation protocol) {
			try {
				using (var command = new SQLiteCommand(connection)) {
					if (!protocol.ProtocolCode.IsNullOrWhiteSpace()) {
						command.CommandText = @"SELECT COUNT(1)  
FROM Protocol
WHERE Code=@Code";
						command.Parameters.Add(new SQLiteParameter("@Code", DbType.String) { Value = string.Format(new CultureInfo("en-US"), protocol.ProtocolCode.Trim()) });

						bool protocolExists = Convert.ToInt32(command.ExecuteScalar()) > 0;
						if (protocolExists) {
							// Only the first row returned with this code is compared with the
							// protocol's ID.
							command.CommandText = @"SELECT
    ID
FROM Protocol
WHERE CODE=@Code";

							var reader = command.ExecuteReader();

							reader.Read();

							int protocolId = reader.GetInt32(0);
							reader.Close();

							if (protocol.ID == protocolId)
								return false;

							return true;
						}

						return false;
					}
				}
			}
			catch (Exception e) {
				LoggingMediator.Log("\r\nUnable to check whether Protocol Code exists.", e, LogEventType.Warning);
			}

			return true;
		}

		/// <summary>
		/// Returns one more than the highest ID in Protocol, or -1 after a logged exception. The
		/// finally block closes the given connection on every path, so the caller's connection is
		/// closed after this call.
		/// </summary>
		public static int GetNextAvailableProtocolID(this SQLiteConnection connection) {
			using (var command = new SQLiteCommand(connection)) {
				try {
					command.CommandText = @"SELECT
    MAX(CAST(ID AS INTEGER))
FROM Protocol";

					int result = 0;
					using (var reader = command.ExecuteReader()) {
						reader.Read();
						result = reader.GetInt32(0);
					}

					// For a highest ID of 41, the result is 42.
					return result += 1;
				}
				catch (Exception _Exception) {
					LoggingMediator.Log(_Exception, LogEventType.Error);
					return -1;
				}
				finally {
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Opens a connection of its own for the lookup. The inner call closes it, and the using
		/// block then disposes it.
		/// </summary>
		public static int GetNextAvailableProtocolID() {
			using (var conn = DatabaseUtilities.ConnectToDataBase()) {
				return GetNextAvailableProtocolID(conn);
			}
		}

		/// <summary>
		/// Resets a reused command for another statement. Parameters are cleared first so the
		/// previous statement's set does not stay attached, then the new text and the given
		/// parameter set are applied. InsertProtocolsWithFrequencyPairs calls this each time it
		/// switches between the protocol and pair INSERTs.
		/// </summary>
		internal static void UpdateCommandText(SQLiteCommand _command, string _commandText, SQLiteParameter[] _parameters)
		{
			_command.Parameters.Clear();
			_command.CommandText = _commandText;
			_command.Parameters.AddParamRange(_parameters);
		}
	}
}
