/*
 * Maps rows of the SQLite Profile table to and from ProfileInformation objects through four
 * extension methods on an open SQLiteConnection: one reads a row by ID, one reads every row, one
 * inserts and one updates. Each method passes the connection to
 * DatabaseUtilities.ConnectionIsValid before any SQL runs, builds a parameterized command, and
 * wraps the outcome in a response whose Success flag and FailureInformation text tell the caller
 * what happened. Exceptions raised inside the database work are logged through LoggingMediator and
 * turned into a failure response rather than rethrown, while the argument checks throw before that
 * handling starts. The two readers share one column order, reading the 26 selected columns by
 * position 0 through 25. The two writers share the same named parameters and stamp dates from the
 * local clock.
 */
using CODE.Framework.Core.Utilities;
using CalriRen.Services.Contracts;
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Globalization;

namespace CalriRen.Services.Implementation
{
    /// <summary>
    /// Static holder for the extension methods; it keeps no fields, so each call works only with
    /// the connection and arguments it is given.
    /// </summary>
    public static class ProfileExtensions
    {
        /// <summary>
        /// Reads the Profile row whose ID equals profileID and returns it in a GetProfileResponse
        /// with Success set to true. Columns are copied into a new ProfileInformation by position,
        /// so the SELECT list order and the index passed to each Get call must change together.
        /// </summary>
        public static GetProfileResponse GetProfileRecord(this SQLiteConnection connection, int profileID)
        {
            // The connection check runs before the try block, so whatever it does with a bad
            // connection reaches the caller directly instead of becoming a failure response.
            DatabaseUtilities.ConnectionIsValid(connection);

            // IDs below 1 are rejected before any query, so 0 and negative values throw. This
            // throw is also outside the try, so the caller sees the exception rather than Success
            // = false.
            if (profileID < 1)
                throw new Exception("Provided Profile ID not valid.");

            // This first instance is replaced inside the reader block; it only gives the variable
            // a value before the try.
            var response = new GetProfileResponse();
            try
            {
                // The command is created inside the try, so a failure while building or running it
                // is logged and mapped to the generic failure response below.
                using (var command = new SQLiteCommand(connection))
                {
                    command.CommandText = "SELECT\r\n" +
                                          "    ID,\r\n" +
                                          "    LicenseNumber,\r\n" +
                                          "    ComPort,\r\n" +
                                          "    Office,\r\n" +
                                          "    Address1,\r\n" +
                                          "    Address2,\r\n" +
                                          "    City,\r\n" +
                                          "    State,\r\n" +
                                          "    ZipCode,\r\n" +
                                          "    Country,\r\n" +
                                          "    Comments,\r\n" +
                                          "    Phone1,\r\n" +
                                          "    Phone2,\r\n" +
                                          "    CellPhone,\r\n" +
                                          "    Doctor1,\r\n" +
                                          "    Doctor2,\r\n" +
                                          "    Doctor3,\r\n" +
                                          "    Doctor4,\r\n" +
                                          "    Doctor5,\r\n" +
                                          "    Doctor6,\r\n" +
                                          "    Doctor7,\r\n" +
                                          "    Doctor8,\r\n" +
                                          "    Doctor9,\r\n" +
                                          "    Doctor10,\r\n" +
                                          "    DateCreated,\r\n" +
                                          "    DateModified\r\n" +
                                          "FROM Profile\r\n" +
                                          "WHERE ID=@ID";
                    // The ID is bound as a typed Int32 parameter instead of being joined into the
                    // SQL text. For profileID 42 the statement runs WHERE ID=@ID with @ID bound to
                    // 42.
                    command.Parameters.Add(new SQLiteParameter("@ID", DbType.Int32) { Value = profileID });

                    using (var reader = command.ExecuteReader())
                    {
                        reader.Read();

                        // Each Get call uses the column's position in the SELECT list. Position 0
                        // is ID, 1 through 13 are the license, port, office, address, comment and
                        // phone fields, and 14 through 23 are Doctor1 to Doctor10. ComPort is read
                        // as a decimal and cast to int, which drops any fraction toward zero: a
                        // stored 3 gives 3, and a stored 3.7 would also give 3.
                        response = new GetProfileResponse
                        {
                            Profile = new ProfileInformation
                            {
                                ID = reader.GetInt32(0),
                                LicenseNumber = reader.GetString(1),
                                ComPort = (int)reader.GetDecimal(2),
                                Office = reader.GetString(3),
                                Address1 = reader.GetString(4),
                                Address2 = reader.GetString(5),
                                City = reader.GetString(6),
                                State = reader.GetString(7),
                                ZipCode = reader.GetString(8),
                                Country = reader.GetString(9),
                                Comments = reader.GetString(10),
                                Phone1 = reader.GetString(11),
                                Phone2 = reader.GetString(12),
                                CellPhone = reader.GetString(13),
                                Doctor1 = reader.GetString(14),
                                Doctor2 = reader.GetString(15),
                                Doctor3 = reader.GetString(16),
                                Doctor4 = reader.GetString(17),
                                Doctor5 = reader.GetString(18),
                                Doctor6 = reader.GetString(19),
                                Doctor7 = reader.GetString(20),
                                Doctor8 = reader.GetString(21),
                                Doctor9 = reader.GetString(22),
                                Doctor10 = reader.GetString(23)
                            }

                        };

                        // The date columns are stored as text and parsed here. NULL is tested
                        // before GetString is called. Text that DateTime.TryParse cannot read
                        // under the current culture leaves DateCreated unassigned instead of
                        // failing the whole read.
                        if (!reader.IsDBNull(24) && DateTime.TryParse(reader.GetString(24), out DateTime dateCreated))
                        {
                            response.Profile.DateCreated = dateCreated;
                        }

                        // DateModified follows the same rule at position 25: only a non-NULL value
                        // that parses is copied.
                        if (!reader.IsDBNull(25) && DateTime.TryParse(reader.GetString(25), out DateTime dateModified))
                        {
                            response.Profile.DateModified = dateModified;
                        }

                    }

                    command.Dispose();
                }

                // Success is set only after the reader and command blocks finish, so any exception
                // thrown while reading skips this line and lands in the catch.
                response.Success = true;
                return response;
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown; control falls through to the failure
                // response after the catch.
                LoggingMediator.Log(exception, LogEventType.Exception);
            }

            // Returned only on the exception path. It is a fresh response, so no partly filled
            // Profile from the failed attempt reaches the caller.
            return new GetProfileResponse { Success = false, FailureInformation = "Unable to retrieve Profile." };
        }

        /// <summary>
        /// Reads every row of Profile, with no filter or ordering clause, and collects the rows in
        /// response.Profiles. An empty table still gives Success = true, with no entries added by
        /// the loop.
        /// </summary>
        public static GetProfilesResponse GetProfileRecords(this SQLiteConnection connection)
        {
            // As in the single-row reader, this check sits outside the try block.
            DatabaseUtilities.ConnectionIsValid(connection);

            // Rows are appended to the Profiles collection of this same instance, which is the one
            // returned on success.
            var response = new GetProfilesResponse();
            try
            {
                using (var command = new SQLiteCommand(connection))
                {
                    // Same 26 columns in the same order as the single-row query, so the index
                    // mapping below matches the one in GetProfileRecord. A column added to one
                    // query has to be added to both, at matching positions.
                    command.CommandText = "SELECT\r\n" +
                                          "    ID,\r\n" +
                                          "    LicenseNumber,\r\n" +
                                          "    ComPort,\r\n" +
                                          "    Office,\r\n" +
                                          "    Address1,\r\n" +
                                          "    Address2,\r\n" +
                                          "    City,\r\n" +
                                          "    State,\r\n" +
                                          "    ZipCode,\r\n" +
                                          "    Country,\r\n" +
                                          "    Comments,\r\n" +
                                          "    Phone1,\r\n" +
                                          "    Phone2,\r\n" +
                                          "    CellPhone,\r\n" +
                                          "    Doctor1,\r\n" +
                                          "    Doctor2,\r\n" +
                                          "    Doctor3,\r\n" +
                                          "    Doctor4,\r\n" +
                                          "    Doctor5,\r\n" +
                                          "    Doctor6,\r\n" +
                                          "    Doctor7,\r\n" +
                                          "    Doctor8,\r\n" +
                                          "    Doctor9,\r\n" +
                                          "    Doctor10,\r\n" +
                                          "    DateCreated,\r\n" +
                                          "    DateModified\r\n" +
                                          "FROM Profile";

                    using (var reader = command.ExecuteReader())
                    {
                        // Read returns false once rows run out. Zero rows ends the loop at once,
                        // and three rows produce three ProfileInformation objects in the order
                        // SQLite returns them.
                        while (reader.Read())
                        {
                            // A new object is built for each row, so every list entry holds its
                            // own row's values.
                            var profile = new ProfileInformation
                            {
                                ID = reader.GetInt32(0),
                                LicenseNumber = reader.GetString(1),
                                ComPort = (int)reader.GetDecimal(2),
                                Office = reader.GetString(3),
                                Address1 = reader.GetString(4),
                                Address2 = reader.GetString(5),
                                City = reader.GetString(6),
                                State = reader.GetString(7),
                                ZipCode = reader.GetString(8),
                                Country = reader.GetString(9),
                                Comments = reader.GetString(10),
                                Phone1 = reader.GetString(11),
                                Phone2 = reader.GetString(12),
                                CellPhone = reader.GetString(13),
                                Doctor1 = reader.GetString(14),
                                Doctor2 = reader.GetString(15),
                                Doctor3 = reader.GetString(16),
                                Doctor4 = reader.GetString(17),
                                Doctor5 = reader.GetString(18),
                                Doctor6 = reader.GetString(19),
                                Doctor7 = reader.GetString(20),
                                Doctor8 = reader.GetString(21),
                                Doctor9 = reader.GetString(22),
                                Doctor10 = reader.GetString(23)
                            };

                            // A NULL or unparseable date is skipped for that row only. One bad
                            // date leaves just that profile's field unset and does not stop the
                            // loop.
                            if (!reader.IsDBNull(24) && DateTime.TryParse(reader.GetString(24), out DateTime dateCreated))
                            {
                                profile.DateCreated = dateCreated;
                            }

                            if (!reader.IsDBNull(25) && DateTime.TryParse(reader.GetString(25), out DateTime dateModified))
                            {
                                profile.DateModified = dateModified;
                            }

                            // The profile is added only after both dates are handled, so each
                            // entry is complete when it joins the list.
                            response.Profiles.Add(profile);
                        }
                    }

                    command.Dispose();
                }

                // An exception on any row skips this line, and the rows read so far are discarded
                // because the catch path returns a new response.
                response.Success = true;
                return response;
            }
            catch (Exception exception)
            {
                LoggingMediator.Log(exception, LogEventType.Exception);
            }

            // Reached only from the catch. FailureInformation carries a fixed message, while the
            // exception detail goes only to the log.
            return new GetProfilesResponse { Success = false, FailureInformation = "Unable to retrieve Profiles." };
        }

        /// <summary>
        /// Writes one new Profile row from profile and reports through inserted the count the
        /// command returned. ID is not in the column list, so the stored ID comes from the table
        /// and not from profile.ID, and that new value is not read back into profile or the
        /// response.
        /// </summary>
        public static SaveProfileResponse InsertProfileRecords(this SQLiteConnection connection, ProfileInformation profile, out int inserted)
        {
            // inserted is assigned before any check, so it holds 0 on every path that does not
            // reach the success branch.
            inserted = 0;
            // Validation runs before the using and try blocks, so its outcome and the null check
            // below are not turned into a failure response.
            DatabaseUtilities.ConnectionIsValid(connection);

            // A null profile throws here. Without this check, the first property access in the
            // parameter list would raise NullReferenceException inside the try, and that would be
            // logged instead.
            if (profile == null)
            {
                throw new Exception("Provided Profiles List was NULL.");
            }

            var response = new SaveProfileResponse();
            // Unlike in the readers, the command is created outside the try. The try covers
            // building the SQL, adding the parameters and running the command. The using block
            // disposes the command on every path, including the early returns inside the try.
            using (var command = new SQLiteCommand(connection))
            {
                try
                {
                    // Twenty-five columns and 25 parameters are listed in the same order. SQLite
                    // binds them by name, so the order in AddParamRange below need not match, but
                    // every @name here needs a parameter with the same name.
                    command.CommandText = "INSERT INTO Profile\r\n" +
                                          "    (LicenseNumber,\r\n" +
                                          "    ComPort,\r\n" +
                                          "    Office,\r\n" +
                                          "    Address1,\r\n" +
                                          "    Address2,\r\n" +
                                          "    City,\r\n" +
                                          "    State,\r\n" +
                                          "    ZipCode,\r\n" +
                                          "    Country,\r\n" +
                                          "    Comments,\r\n" +
                                          "    Phone1,\r\n" +
                                          "    Phone2,\r\n" +
                                          "    CellPhone,\r\n" +
                                          "    Doctor1,\r\n" +
                                          "    Doctor2,\r\n" +
                                          "    Doctor3,\r\n" +
                                          "    Doctor4,\r\n" +
                                          "    Doctor5,\r\n" +
                                          "    Doctor6,\r\n" +
                                          "    Doctor7,\r\n" +
                                          "    Doctor8,\r\n" +
                                          "    Doctor9,\r\n" +
                                          "    Doctor10,\r\n" +
                                          "    DateCreated,\r\n" +
                                          "    DateModified)\r\n" +
                                          "VALUES\r\n" +
                                          "    (@LicenseNumber,\r\n" +
                                          "    @ComPort,\r\n" +
                                          "    @Office,\r\n" +
                                          "    @Address1,\r\n" +
                                          "    @Address2,\r\n" +
                                          "    @City,\r\n" +
                                          "    @State,\r\n" +
                                          "    @ZipCode,\r\n" +
                                          "    @Country,\r\n" +
                                          "    @Comments,\r\n" +
                                          "    @Phone1,\r\n" +
                                          "    @Phone2,\r\n" +
                                          "    @CellPhone,\r\n" +
                                          "    @Doctor1,\r\n" +
                                          "    @Doctor2,\r\n" +
                                          "    @Doctor3,\r\n" +
                                          "    @Doctor4,\r\n" +
                                          "    @Doctor5,\r\n" +
                                          "    @Doctor6,\r\n" +
                                          "    @Doctor7,\r\n" +
                                          "    @Doctor8,\r\n" +
                                          "    @Doctor9,\r\n" +
                                          "    @Doctor10,\r\n" +
                                          "    @DateCreated,\r\n" +
                                          "    @DateModified)";

                    var culture = new CultureInfo("en-US");
                    // Text fields pass through ToNonEmptyTrimmedString before binding, and ComPort
                    // is bound as Int32 straight from the object. Both date parameters come from
                    // DateTime.Now in local time and are stored as text, which is why the readers
                    // parse them back with TryParse.
                    command.Parameters.AddParamRange(
                        new SQLiteParameter("@LicenseNumber", DbType.String) { Value = profile.LicenseNumber.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@ComPort", DbType.Int32) { Value = profile.ComPort },
                        new SQLiteParameter("@Office", DbType.String) { Value = profile.Office.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Address1", DbType.String) { Value = profile.Address1.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Address2", DbType.String) { Value = profile.Address2.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@City", DbType.String) { Value = profile.City.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@State", DbType.String) { Value = profile.State.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@ZipCode", DbType.String) { Value = profile.ZipCode.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Country", DbType.String) { Value = profile.Country.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Comments", DbType.String) { Value = profile.Comments.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Phone1", DbType.String) { Value = profile.Phone1.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Phone2", DbType.String) { Value = profile.Phone2.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@CellPhone", DbType.String) { Value = profile.CellPhone.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor1", DbType.String) { Value = profile.Doctor1.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor2", DbType.String) { Value = profile.Doctor2.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor3", DbType.String) { Value = profile.Doctor3.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor4", DbType.String) { Value = profile.Doctor4.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor5", DbType.String) { Value = profile.Doctor5.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor6", DbType.String) { Value = profile.Doctor6.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor7", DbType.String) { Value = profile.Doctor7.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor8", DbType.String) { Value = profile.Doctor8.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor9", DbType.String) { Value = profile.Doctor9.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor10", DbType.String) { Value = profile.Doctor10.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@DateCreated", DbType.String) { Value = String.Format(culture, DateTime.Now.ToString()) },
                        new SQLiteParameter("@DateModified", DbType.String) { Value = String.Format(culture, DateTime.Now.ToString()) }
                    );

                    // This ExecuteNonQuery overload returns a bool that picks between the success
                    // branch and the logged failure branch. Its out count is added to inserted, so
                    // a one-row insert reported as 1 leaves inserted at 1.
                    if (command.ExecuteNonQuery(out int result))
                    {
                        inserted += result;
                        response.Success = true;
                        return response;
                    }
                    else
                    {
                        // The failure log identifies the profile by license number and office,
                        // because a row that was not inserted has no stored ID.
                        LoggingMediator.Log($"Unable to insert record. Details:\r\nLicense Number: {profile.LicenseNumber}\r\nOffice: {profile.Office}", LogEventType.Error);
                        return new SaveProfileResponse { Success = false, FailureInformation = "Unable to insert provided Profile." };
                    }

                }
                catch (Exception exception)
                {
                    // After logging, execution leaves the using block, which disposes the command,
                    // and reaches the generic failure return.
                    LoggingMediator.Log(exception, LogEventType.Exception);
                }
            }

            // Reached only when an exception was caught. Its message differs from the one returned
            // when the command reports failure, so the two cases can be told apart.
            return new SaveProfileResponse { Success = false, FailureInformation = "Unable to Save Profile." };

        }

        /// <summary>
        /// Overwrites the Profile row whose ID equals profile.ID with every field of profile and
        /// reports through updated the count the command returned. DateCreated is not in the SET
        /// list, so the creation stamp written at insert is kept, while DateModified is replaced
        /// with the current local time.
        /// </summary>
        public static SaveProfileResponse UpdateProfileRecords(this SQLiteConnection connection, ProfileInformation profile, out int updated)
        {
            // Same pattern as inserted: it stays zero unless the success branch adds the command's
            // count.
            updated = 0;
            DatabaseUtilities.ConnectionIsValid(connection);

            // Null is checked before the try, so it throws to the caller instead of producing a
            // failure response.
            if (profile == null)
            {
                throw new Exception("Provided Profile was NULL.");
            }

            var response = new SaveProfileResponse();

            // As in the insert, the using block disposes the command whether the method returns
            // from inside the try or falls through from the catch.
            using (var command = new SQLiteCommand(connection))
            {
                try
                {
                    // Every column except ID and DateCreated is assigned, so fields left empty on
                    // profile are written as well rather than kept from the stored row. The WHERE
                    // clause limits the change to rows with the given ID.
                    command.CommandText = "UPDATE Profile SET\r\n" +
                                          "    LicenseNumber=@LicenseNumber,\r\n" +
                                          "    ComPort=@ComPort,\r\n" +
                                          "    Office=@Office,\r\n" +
                                          "    Address1=@Address1,\r\n" +
                                          "    Address2=@Address2,\r\n" +
                                          "    City=@City,\r\n" +
                                          "    State=@State,\r\n" +
                                          "    ZipCode=@ZipCode,\r\n" +
                                          "    Country=@Country,\r\n" +
                                          "    Comments=@Comments,\r\n" +
                                          "    Phone1=@Phone1,\r\n" +
                                          "    Phone2=@Phone2,\r\n" +
                                          "    CellPhone=@CellPhone,\r\n" +
                                          "    Doctor1=@Doctor1,\r\n" +
                                          "    Doctor2=@Doctor2,\r\n" +
                                          "    Doctor3=@Doctor3,\r\n" +
                                          "    Doctor4=@Doctor4,\r\n" +
                                          "    Doctor5=@Doctor5,\r\n" +
                                          "    Doctor6=@Doctor6,\r\n" +
                                          "    Doctor7=@Doctor7,\r\n" +
                                          "    Doctor8=@Doctor8,\r\n" +
                                          "    Doctor9=@Doctor9,\r\n" +
                                          "    Doctor10=@Doctor10,\r\n" +
                                          "    DateModified=@DateModified\r\n" +
                                          "WHERE ID=@ID";

                    var culture = new CultureInfo("en-US");
                    // @ID is added first though it appears last in the SQL; binding is by name, so
                    // its position does not matter. With profile.ID 7 the statement touches only
                    // the row with ID 7, and an ID that matches no row changes nothing.
                    command.Parameters.AddParamRange(
                        new SQLiteParameter("@ID", DbType.Int32) { Value = profile.ID },
                        new SQLiteParameter("@LicenseNumber", DbType.String) { Value = profile.LicenseNumber.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@ComPort", DbType.Int32) { Value = profile.ComPort },
                        new SQLiteParameter("@Office", DbType.String) { Value = profile.Office.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Address1", DbType.String) { Value = profile.Address1.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Address2", DbType.String) { Value = profile.Address2.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@City", DbType.String) { Value = profile.City.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@State", DbType.String) { Value = profile.State.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@ZipCode", DbType.String) { Value = profile.ZipCode.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Country", DbType.String) { Value = profile.Country.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Comments", DbType.String) { Value = profile.Comments.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Phone1", DbType.String) { Value = profile.Phone1.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Phone2", DbType.String) { Value = profile.Phone2.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@CellPhone", DbType.String) { Value = profile.CellPhone.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor1", DbType.String) { Value = profile.Doctor1.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor2", DbType.String) { Value = profile.Doctor2.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor3", DbType.String) { Value = profile.Doctor3.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor4", DbType.String) { Value = profile.Doctor4.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor5", DbType.String) { Value = profile.Doctor5.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor6", DbType.String) { Value = profile.Doctor6.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor7", DbType.String) { Value = profile.Doctor7.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor8", DbType.String) { Value = profile.Doctor8.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor9", DbType.String) { Value = profile.Doctor9.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@Doctor10", DbType.String) { Value = profile.Doctor10.ToNonEmptyTrimmedString() },
                        new SQLiteParameter("@DateModified", DbType.String) { Value = String.Format(culture, DateTime.Now.ToString()) }
                    );

                    // The count reported by the command is added to updated. For an ID that
                    // matches one row, that count is 1.
                    if (command.ExecuteNonQuery(out int result))
                    {
                        updated += result;
                        response.Success = true;
                        return response;
                    }
                    else
                    {
                        // The failure log carries the ID, license, office and first address line,
                        // so the row that did not update can be found.
                        LoggingMediator.Log($"Unable to update record. Details:\r\nID: {profile.ID}\r\nLicense: {profile.LicenseNumber}\r\nOffice: {profile.Office}\r\nAddress: {profile.Address1}", LogEventType.Error);
                        return new SaveProfileResponse { Success = false, FailureInformation = "Unable to update provided Profile." };
                    }
                }
                catch (Exception exception)
                {
                    // The exception is logged, then control leaves the using block and reaches the
                    // generic failure return.
                    LoggingMediator.Log(exception, LogEventType.Exception);
                }
            }

            // Only the catch path ends here, with a message distinct from the one returned when
            // the command itself reports failure.
            return new SaveProfileResponse { Success = false, FailureInformation = "Unable to update Profile." };
        }
    }
}
