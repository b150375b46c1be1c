/*
 * Builds FoxPro-style tables in a folder under Root with FoxProTables.Write, runs
 * DataConverter.ConvertData over them, and checks the SQLite database with raw SQL and the import
 * log. ConvertData returns a pair whose Key is the log file path; its Value is false after the
 * clean import and true where the tests expect logged problems. The constructor writes every
 * source table except config with headers and no rows, so each test rewrites only the tables it
 * fills. Rows flattens a query result into one string so each check compares a single value.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CalriRen.DataConverter;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using Xunit;

namespace CalriRen.Tests
{
    public class DataConverterTests : TestRoot
    {
        /// <summary>
        /// These are the column lists for the source tables, and test rows supply values for the
        /// leading columns only, in this order.
        /// </summary>
        const string Client = "client_id,fname,lname,patient_id,nhours,nminutes,scriptdate,scriptexp,address,city,state,zipcode,homephone,workphone,cellphone,dr_name,tadded";
        const string Mode = "mode_id,client_id,modename,mode_seq,instr_2,modenote,tadded,trev";
        const string Pair = "seq,freq1,freq2,current,duration,polarity,waveshape,ctop,tadded,trev";
        /// <summary>
        /// A program row is a mode row's keys followed by a frequency pair, and a bank pair is
        /// keyed by bankt_id; the pair columns are shared through Pair.
        /// </summary>
        const string Program = "mode_id,client_id,mode,active," + Pair, BankMode = "bankt_id,modename,mode_code,tadded,trev", BankPair = "bankt_id," + Pair;
        readonly string fox;

        public DataConverterTests()
        {
            fox = Directory.CreateDirectory(Path.Combine(Root, "fox")).FullName;
            // The import log goes under Root, and each test reads it from result.Key.
            Utilities.ImportLogFolderLocation = Path.Combine(Root, "logs");
            Assert.True(Call(s => s.InitialiseDataBase(new InitialiseDataBaseRequest())).Initialised);
            foreach (var (table, columns) in new[] { ("client", Client), ("notes", "client_id,note,tadded"), ("mode", Mode), ("program", Program), ("bank_mode", BankMode), ("bank_program", BankPair) })
                Fox(table, columns);
        }

        void Fox(string table, string columns, params object[][] rows) => FoxProTables.Write(fox, table, columns, rows);

        /// <summary>
        /// Clients and protocols are always imported, but the profile only when asked, because only
        /// one test writes a config table.
        /// </summary>
        KeyValuePair<string, bool> Convert(bool profile = false) => new CalriRen.DataConverter.DataConverter().ConvertData(new DataConverterParameters { foxProDatbaseLocation = fox, importProfile = profile, importClients = true, importProtocols = true });

        /// <summary>
        /// Values in a row are joined with "|" and rows with ";", so two rows of A,1 and B,2 give
        /// "A|1;B|2". It also runs statements that return no rows, and then gives "".
        /// </summary>
        static string Rows(string sql)
        {
            using var connection = DatabaseUtilities.ConnectToDataBase();
            connection.Open();
            using var reader = new SQLiteCommand(sql, connection).ExecuteReader();
            var rows = new List<string>();
            while (reader.Read()) rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
            return string.Join(";", rows);
        }

        [Fact]
        public void ConvertDataImportsTheProfileClientsNotesProgramsAndProtocolBank()
        {
            // Only com_port, licenseno and office are given, and the profile check reads back just
            // those three.
            Fox("config", "com_port,licenseno,office,tadded,addr1,addr2,city,state,zip,comments,phone1,phone2,cell,doctor1,doctor2,doctor3,doctor4,doctor5,doctor6,doctor7,doctor8,doctor9,doctor10", new object[] { 3, "L-9", "Harbor" });
            Fox("client", Client, new object[] { 1, "Ann", "Lee", "1001", 1, 30 });
            Fox("notes", "client_id,note,tadded", new object[] { 1, "Sleeps poorly" });
            Fox("mode", Mode, new object[] { 11, 1, "Relax", 1 });
            // Both program rows belong to mode 11, so they become one client protocol with two
            // frequency pairs, sequenced 1 and 2 from the seq column.
            Fox("program", Program, new object[] { 11, 1, "C", true, 1, 10.5, 20.25, 100, 5, "Positive", "Gentle" }, new object[] { 11, 1, "C", true, 2, 30, 40, 100, 10, "Negative", "Sharp" });
            Fox("bank_mode", BankMode, new object[] { 1, "Focus", "F01" });
            Fox("bank_program", BankPair, new object[] { 1, 1, 7.83, 7.83, 50, 20, "Alternating", "Pulse" });

            var result = Convert(profile: true);

            // A clean import gives Value false, and the log text is passed as the failure message
            // so a failing run shows why.
            Assert.False(result.Value, File.ReadAllText(result.Key));
            Assert.Equal("3|L-9|Harbor", Rows("select ComPort, LicenseNumber, Office from Profile"));
            Assert.Equal("Ann|Lee|1001|1|30|Sleeps poorly", Rows("select FirstName, LastName, PatientNumber, Hours, Minutes, Note from Client join ClientNote on ClientID = Client.ID"));
            Assert.Equal("Relax|1|1|10.5|20.25|Positive;Relax|1|2|30|40|Negative", Rows("select Name, p.Sequence, f.Sequence, Freq1, Freq2, Polarity from ClientProtocol p join ClientFrequencyPair f on ClientProtocolID = p.ID order by f.Sequence"));
            Assert.Equal("Focus|7.83|50|20|Pulse", Rows("select Name, Freq1, Current, Duration, Waveshape from Protocol p join FrequencyPair on ProtocolID = p.ID"));
        }

        [Fact]
        public void RejectedRowsAreLoggedAndLeaveNothingBehind()
        {
            // Cy has an empty last name and is rejected. Dee is valid, but her only program row
            // has an empty polarity.
            Fox("client", Client, new object[] { 1, "Cy", "", "1003", 0, 10 }, new object[] { 2, "Dee", "Fox", "1004", 0, 5 });
            Fox("mode", Mode, new object[] { 21, 2, "NoPol", 1 });
            Fox("program", Program, new object[] { 21, 2, "C", true, 1, 8, 9, 100, 5, "", "Gentle" });
            // The single pair of "Bad Pairs" is not imported, and "** New Mode **" is logged as a
            // blank protocol.
            Fox("bank_mode", BankMode, new object[] { 1, "Bad Pairs", "B01" }, new object[] { 2, "** New Mode **", "N00" });
            Fox("bank_program", BankPair, new object[] { 1, 1, 1000, 5, 100, 5, "Positive", "Gentle" });

            var result = Convert();
            var log = File.ReadAllText(result.Key);

            Assert.True(result.Value);
            Assert.Contains("Name: Cy | Patient Number: 1003" + Environment.NewLine + "        -  Issue importing Client: Name was empty.", log);
            Assert.Contains("SEQ: 1 (Polarity was empty).", log);
            Assert.Contains("Protocol 'Bad Pairs': had no Frequency Pairs, and thus was not imported.", log);
            Assert.Contains("N00 - '** New Mode **' (Blank Protocol).", log);
            // No table keeps a row: Dee is dropped along with her rejected protocol, and no bank
            // protocol survives.
            Assert.Equal("0|0|0|0", Rows("select (select count(*) from Client), (select count(*) from ClientProtocol), (select count(*) from ClientFrequencyPair), (select count(*) from Protocol)"));
        }

        [Fact]
        public void AStepThatThrowsShowsTheFinalisedLog()
        {
            // Removing client.dbf makes the client step fail, yet the log is still written and
            // names the missing file.
            File.Delete(Path.Combine(fox, "client.dbf"));
            var result = Convert();
            Assert.True(result.Value);
            Assert.Contains("client.dbf", File.ReadAllText(result.Key));
        }

        [Fact]
        public void NameClashesSkipTheClientRenumberThePatientAndRenameADifferentProtocol()
        {
            Fox("client", Client, new object[] { 1, "Ann", "Lee", "1001", 0, 5 });
            Fox("bank_mode", BankMode, new object[] { 1, "Relax", "R01" }, new object[] { 2, "Focus", "F01" });
            Fox("bank_program", BankPair, new object[] { 1, 1, 10, 20, 100, 5, "Positive", "Gentle" }, new object[] { 2, 1, 7, 7, 100, 5, "Positive", "Gentle" });
            // The first run imports Ann as 1001 and the bank protocols Relax and Focus, each with
            // duration 5.
            Convert();
            // The second run repeats Ann and adds Bob with the same patient number 1001.
            Fox("client", Client, new object[] { 1, "Ann", "Lee", "1001", 0, 5 }, new object[] { 2, "Bob", "Ray", "1001", 0, 5 });
            // Relax's first pair now has duration 9, while Focus stays identical.
            Fox("bank_program", BankPair, new object[] { 1, 1, 10, 20, 100, 9, "Positive", "Gentle" }, new object[] { 2, 1, 7, 7, 100, 5, "Positive", "Gentle" });

            var log = File.ReadAllText(Convert().Key);

            Assert.Contains("Name: Ann Lee | Patient Number: 1001" + Environment.NewLine + "        -  Issue importing Client: Client already exists.", log);
            Assert.Contains("Renamed Protocol to: 'Relax#1.'", log);
            Assert.Contains("F01 - 'Focus' (Already exists).", log);
            // Ann is skipped as existing, and Bob gets the next free number, 1002.
            Assert.Equal("Ann|1001;Bob|1002", Rows("select FirstName, PatientNumber from Client order by ID"));
            // Focus matches and is skipped. The changed Relax is stored again as Relax#1 with
            // duration 9, beside the original.
            Assert.Equal("Relax|5;Focus|5;Relax#1|9", Rows("select Name, sum(Duration) from Protocol p join FrequencyPair on ProtocolID = p.ID group by p.ID order by p.ID"));
        }

        [Fact]
        public void ClientProtocolsLinkToTheImportedBankAndKeepTheirOwnPairs()
        {
            Fox("client", Client, new object[] { 1, "Ann", "Lee", "1001", 0, 5 });
            // Two modes share the name Focus, with sequences 1 and 2 and one pair each.
            Fox("mode", Mode, new object[] { 11, 1, "Focus", 1 }, new object[] { 12, 1, "Focus", 2 });
            Fox("program", Program, new object[] { 11, 1, "C", true, 1, 10, 20, 100, 5, "Positive", "Gentle" }, new object[] { 12, 1, "C", true, 1, 30, 40, 100, 10, "Negative", "Sharp" });
            Fox("bank_mode", BankMode, new object[] { 1, "Focus", "F01" });
            Fox("bank_program", BankPair, new object[] { 1, 1, 7.83, 7.83, 50, 20, "Alternating", "Pulse" });

            Convert();

            // The middle column is a SQLite equality yielding 1, so each client protocol links to
            // the bank protocol named Focus. The Freq1 values 10 and 30 show the client pairs are
            // not the bank's 7.83.
            Assert.Equal("1|1|10;2|1|30", Rows("select p.Sequence, ProtocolID = (select ID from Protocol where Name = 'Focus'), Freq1 from ClientProtocol p join ClientFrequencyPair on ClientProtocolID = p.ID order by p.Sequence"));
        }

        [Fact]
        public void AFailedClientProtocolWriteRemovesTheClientAndShowsTheLog()
        {
            Fox("client", Client, new object[] { 1, "Ann", "Lee", "1001", 0, 5 });
            Fox("mode", Mode, new object[] { 11, 1, "Relax", 1 });
            Fox("program", Program, new object[] { 11, 1, "C", true, 1, 10, 20, 100, 5, "Positive", "Gentle" });
            // The trigger aborts every insert into ClientProtocol, so writing the client's
            // programs fails after the client row exists.
            Rows("create trigger refuse before insert on ClientProtocol begin select raise(abort, 'refused'); end");

            var result = Convert();

            Assert.True(result.Value);
            Assert.Contains("Failed to insert Client Protocols: Unable to insert all provided Client Protocols.", File.ReadAllText(result.Key));
            // The client inserted before the failure is removed again.
            Assert.Equal("0", Rows("select count(*) from Client"));
        }

        [Fact]
        public void DatesKeepTheirDayAndABlankDateBecomesToday()
        {
            // scriptdate is 15 Jan 2020, scriptexp is null, and the note is dated 1 Feb 2020.
            Fox("client", Client, new object[] { 1, "Ann", "Lee", "1001", 0, 5, new DateTime(2020, 1, 15), null });
            Fox("notes", "client_id,note,tadded", new object[] { 1, "Seen", new DateTime(2020, 2, 1) });

            Convert();

            // The single row's three values are split on "|" and reduced to dates, and the null
            // expiry comes back as today.
            var dates = Rows("select ScriptDate, ScriptExpires, ClientNote.DateCreated from Client join ClientNote on ClientID = Client.ID").Split('|').Select(d => DateTime.Parse(d).Date);
            Assert.Equal(new[] { new DateTime(2020, 1, 15), DateTime.Today, new DateTime(2020, 2, 1) }, dates);
        }
    }
}
