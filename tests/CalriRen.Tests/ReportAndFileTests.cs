/*
 * Drives the report, CSV and import/export services through the inherited Call helper and checks
 * their output as text. Report text is pulled out of the PDF bytes, CSV files are read back, and
 * exported files are imported again. The fixtures build on each other: Saved writes protocols and
 * returns the whole bank, Programs saves Alpha and turns the bank into client programs, and Client
 * stores a single client. Fresh moves the static DatabaseUtilities.RootPath into a subfolder and
 * initialises it, so a file exported before that call can be imported into an empty database
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using Xunit;

namespace CalriRen.Tests
{
    /// <summary>
    /// Reports (PDF text), CSV export/import and the encrypted protocol and prescription files, called as 002 and 006 call them.
    /// </summary>
    public class ReportAndFileTests : TestRoot
    {
        /// <summary>
        /// An empty folder leaves RootPath as it is, so this only initialises the database.
        /// </summary>
        public ReportAndFileTests() => Fresh("");

        /// <summary>
        /// RootPath is static and each call appends to its current value. Every later service call
        /// in the same fact therefore reads and writes the database under the new subfolder.
        /// </summary>
        static void Fresh(string folder)
        {
            DatabaseUtilities.RootPath = Path.Combine(DatabaseUtilities.RootPath, folder);
            Assert.True(Call(s => s.InitialiseDataBase(new InitialiseDataBaseRequest())).Initialised);
        }

        /// <summary>The text the PDF shows, its lines run together (the stand-in wraps long rows).</summary>
        static string Pdf(BaseReportResponse r)
        {
            // A failed report fails the fact and shows the service's own message.
            Assert.True(r.Success, r.FailureInformation);
            // Takes the operand of each (text) Tj text-showing operator from the raw bytes and
            // joins the operands with no separator. An expected row is matched even when the
            // report splits it over several text lines, and escape sequences inside the strings
            // are left as written.
            return string.Concat(Regex.Matches(Encoding.ASCII.GetString(r.ReportBytes), @"\((.*)\) Tj").Select(m => m.Groups[1].Value));
        }

        /// <summary>
        /// The two pairs total 5 + 7 = 12 minutes, which the reports show as 12m for the whole
        /// protocol. The second pair keeps the default Waveshape, which the assertions read as
        /// Gentle.
        /// </summary>
        static ProtocolInformation Protocol(string name, string code = "") => new ProtocolInformation
        {
            ProtocolName = name, ProtocolCode = code, DateCreated = DateTime.Now,
            FrequencyPairs = { new FrequencyPairInformation { Sequence = 1, Frequency1 = 10.5m, Frequency2 = 20, Current = 100, Duration = 5, Waveshape = WaveShape.Sharp, Edited = true },
                               new FrequencyPairInformation { Sequence = 2, Frequency1 = 30, Frequency2 = 40.25m, Current = 200, Duration = 7, Edited = true } }
        };

        static List<ProtocolInformation> Bank() => Call(s => s.GetProtocolsListWithFrequencies(new GetProtocolsListWithFrequenciesRequest())).Protocols;

        /// <summary>
        /// Returns the whole bank after saving, including protocols saved by earlier calls in the
        /// same fact.
        /// </summary>
        static List<ProtocolInformation> Saved(params string[] names)
        {
            foreach (var name in names) Assert.True(Call(s => s.SaveProtocol(new SaveProtocolRequest { Protocol = Protocol(name) })).Success);
            return Bank();
        }

        /// <summary>
        /// Reduces a protocol's pairs to one comparable string sorted by sequence. Protocol("")
        /// gives 1:10.5/20/100/5/Sharp;2:30/40.25/200/7/Gentle because the 0.## format drops
        /// trailing zeros.
        /// </summary>
        static string Pairs(ProtocolInformation p) => string.Join(";", p.FrequencyPairs.OrderBy(f => f.Sequence).Select(f => $"{f.Sequence}:{f.Frequency1:0.##}/{f.Frequency2:0.##}/{f.Current}/{f.Duration}/{f.Waveshape}"));

        ClientInformation Client()
        {
            // The client is found again with Single, so this helper relies on it being the only
            // client in the database.
            Assert.True(Call(s => s.SaveClient(new SaveClientRequest { Client = new ClientInformation { PatientNumber = "7", FirstName = "Ada", LastName = "Lovelace", City = "Leeds", DoctorName = "Dr Who" } })).Success);
            var id = Call(s => s.GetClients(new GetClientsRequest())).Clients.Single().ID;
            // Sets the expiry that the prescription reports and the patient import assert later.
            Assert.True(Call(s => s.SaveExpiration(new SaveExpirationRequest { ID = id, ExpirationDate = new DateTime(2031, 1, 2) })).Success);
            return Call(s => s.GetClient(new GetClientRequest { ID = id })).Client;
        }

        /// <summary>
        /// Saves Alpha as a side effect, then copies every protocol in the bank, pair by pair, into
        /// a client program. Each program gets sequence 1 and the note daily, and every pair is
        /// marked active.
        /// </summary>
        static List<ClientProtocolInformation> Programs(int clientID) => Saved("Alpha").Select(p => new ClientProtocolInformation
        {
            ClientID = clientID, ProtocolName = p.ProtocolName, Sequence = 1, Note = "daily",
            Frequencies = p.FrequencyPairs.Select(f => new ClientFrequencyPairInformation { ClientID = clientID, Sequence = f.Sequence, Frequency1 = f.Frequency1, Frequency2 = f.Frequency2, Current = f.Current, Duration = f.Duration, Waveshape = f.Waveshape, Active = true }).ToList()
        }).ToList();

        /// <summary>
        /// Writes the file under Root with a .ccprot extension and returns its path for a later
        /// import or file move.
        /// </summary>
        string Export(List<ProtocolInformation> protocols, CryptographyType type, string name = "bank")
        {
            var path = Path.Combine(Root, name + ".ccprot");
            Assert.True(Call((IProtocolImportExportService s) => s.ExportProtocol(new ProtocolExportRequest { FilePath = path, Protocols = protocols, CryptographyType = type })).Success);
            return path;
        }

        [Fact]
        public void ProtocolListReportListsTheBankWithDurations()
        {
            Saved("Alpha");
            var pdf = Pdf(Call((IReportService s) => s.GetProtocolListReport(new GetProtocolsListReportRequest())));
            Assert.Contains("Protocol Bank List", pdf);
            // Code, name and the summed 12m duration appear together on one row.
            Assert.Contains("0001 | Alpha | 12m", pdf);
        }

        [Fact]
        public void ProtocolDetailReportListsThePairsOfTheSelectedProtocols()
        {
            var bank = Saved("Alpha", "Beta");
            // Only protocols with IsSelect set are printed: Alpha's second pair appears and Beta
            // does not.
            bank[0].IsSelect = true;
            var pdf = Pdf(Call((IReportService s) => s.GetProtocolDetailReport(new GetProtocolsDetailReportRequest { Protocols = bank })));
            Assert.Contains("0001 | Alpha | User | 2 | Gentle | 30 | 40.25 | 200 | 7", pdf);
            Assert.DoesNotContain("Beta", pdf);
            bank[0].IsSelect = false;
            // With nothing selected the report fails, and its message points to the Print
            // checkbox.
            Assert.Contains("Print checkbox", Call((IReportService s) => s.GetProtocolDetailReport(new GetProtocolsDetailReportRequest { Protocols = bank })).FailureInformation);
        }

        [Fact]
        public void ProtocolUsageReportListsTheUsageRecords()
        {
            var request = new GetProtocolUsageReportRequest { Protocols = { new UsageInformation { ProtocolNumber = 3, ProtocolName = "Alpha", Frequency1 = 10.5m, Voltage = "3.1", StartTime = "10:00", StopTime = "10:05", Status = "Done" } } };
            var pdf = Pdf(Call((IReportService s) => s.GetProtocolUsageReport(request)));
            // Fields the request left unset print as defaults: 0 and blanks before the name, -1
            // and N/A after it, and Gentle for the waveshape. Frequency1 prints with two decimals,
            // so 10.5 becomes 10.50.
            Assert.Contains("0 | 3 |  |  | Alpha | -1 | N/A |  | Gentle | 10.50 |", pdf);
            Assert.Contains("| 3.1 | 10:00 | 10:05 | Done", pdf);
            // A request with no usage records fails.
            Assert.False(Call((IReportService s) => s.GetProtocolUsageReport(new GetProtocolUsageReportRequest())).Success);
        }

        [Fact]
        public void PrescriptionReportCarriesTheClientAndEveryPair()
        {
            // The client carries the name, doctor and expiry that the report lines below look for.
            var client = Client();
            var pdf = Pdf(Call((IReportService s) => s.GetProtocolPrescriptionReport(new GetProtocolsPrescriptionReportRequest { Client = client, Protocols = Programs(client.ID), Note = "Rest" })));
            Assert.Contains("ClientName: Lovelace, Ada", pdf);
            Assert.Contains("ExpirationDate: " + new DateTime(2031, 1, 2).ToShortDateString(), pdf);
            Assert.Contains("Notes: Rest", pdf);
            // The duration column here holds the protocol total of 12m, while the client programs
            // report below shows the pair's own 7m. Y marks an active pair.
            Assert.Contains("| 1 | Alpha | 2 | Y | Gentle | 30 | 40.25 | 200 | 12m |", pdf);
        }

        [Fact]
        public void ClientProtocolsReportShowsEachPairsOwnDuration()
        {
            var client = Client();
            var pdf = Pdf(Call((IReportService s) => s.GetClientProtocolsReport(new GetClientProtocolsReportRequest { Client = client, Protocols = Programs(client.ID), PatientReport = false })));
            Assert.Contains("Client Programs", pdf);
            Assert.Contains("Doctor: Dr Who", pdf);
            Assert.Contains("| 1 | Alpha | 2 | Y | Gentle | 30 | 40.25 | 200 | 7m |", pdf);
            // A request without programs fails.
            Assert.False(Call((IReportService s) => s.GetClientProtocolsReport(new GetClientProtocolsReportRequest { Client = client })).Success);
        }

        [Fact]
        public void PatientPrescriptionReportWithoutExpiryUsesToday()
        {
            // The client carries only an ID and no expiry, so the report falls back to today's
            // date.
            var pdf = Pdf(Call((IReportService s) => s.GetPatientPrescriptionReport(new GetPatientPrescriptionReportRequest { Client = new ClientInformation { ID = 1 }, Protocols = Programs(1) })));
            Assert.Contains("ExpirationDate: " + DateTime.Today.ToShortDateString(), pdf);
            Assert.Contains("Duration: 12m", pdf);
            // Pair 1 shows Sharp, 10.5 and 20, and the program's daily note ends the row.
            Assert.Contains("| 1 | Alpha | 1 | Y | Sharp | 10.5 | 20 | 100 | 12m | Negative | Auto | daily", pdf);
        }

        [Fact]
        public void CsvWithPairsReadsBackTheProtocolsAndPairs()
        {
            var path = Path.Combine(Root, "csv", "bank.csv");
            Assert.True(Call((IReportService s) => s.SaveProtocolsToCsv(new SaveProtocolsToCsvRequest { FilePath = path, Protocols = Saved("Alpha", "Beta"), IncludeFrequencyPairs = true })).Success);
            // One header line plus two pairs for each of two protocols gives 1 + 2 * 2 = 5 lines.
            Assert.Equal(5, File.ReadAllLines(path).Length);
            var read = Call((IReportService s) => s.GetProtocolsFromCsv(new GetProtocolsFromCsvRequest { FilePath = path })).Protocols;
            Assert.Equal(new[] { "0001 Alpha", "0002 Beta" }, read.Select(p => p.ProtocolCode + " " + p.ProtocolName));
            // Every protocol read back carries the same pairs that Protocol builds.
            Assert.All(read, p => Assert.Equal(Pairs(Protocol("")), Pairs(p)));
        }

        [Fact]
        public void CsvWithoutPairsReadsBackTheProtocolsOnly()
        {
            var path = Path.Combine(Root, "bank.csv");
            // The relative FilePath resolves against the process-wide current directory. It is
            // pointed at Root for the save and restored in finally so other facts are unaffected.
            var folder = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Root);
            try { Assert.True(Call((IReportService s) => s.SaveProtocolsToCsv(new SaveProtocolsToCsvRequest { FilePath = "bank.csv", Protocols = Saved("Alpha"), IncludeFrequencyPairs = false })).Success); }
            finally { Directory.SetCurrentDirectory(folder); }
            // Without pairs, the file starts with the protocol columns only.
            Assert.StartsWith("ID,Code,Name,IsStandard,ProtocolDateCreated", File.ReadAllText(path));
            var read = Call((IReportService s) => s.GetProtocolsFromCsv(new GetProtocolsFromCsvRequest { FilePath = path })).Protocols.Single();
            Assert.Equal("Alpha", read.ProtocolName);
            Assert.Empty(read.FrequencyPairs);
        }

        [Fact]
        public void CsvReadRejectsAFileWithAnInvalidPairOrNoFile()
        {
            var path = Path.Combine(Root, "bad.csv");
            // The single row has Current 5, below the minimum of 10 checked in ProtocolTests, so
            // the whole read fails.
            File.WriteAllText(path, "FID,Waveshape,Polarity,Ctop,Sequence,Freq1,Freq2,Current,Duration,FPDateCreated,ID,Code,Name,IsStandard,ProtocolDateCreated\n1,Sharp,Negative,,1,10,20,5,5,2024/01/01 00:00,1,A,Alpha,0,2024/01/01 00:00\n");
            var read = Call((IReportService s) => s.GetProtocolsFromCsv(new GetProtocolsFromCsvRequest { FilePath = path }));
            Assert.False(read.Success);
            // Protocols is treated as empty when it comes back null.
            Assert.Empty(read.Protocols ?? new List<ProtocolInformation>());
            // A path to a file that doesn't exist also fails.
            Assert.False(Call((IReportService s) => s.GetProtocolsFromCsv(new GetProtocolsFromCsvRequest { FilePath = path + ".none" })).Success);
        }

        [Theory]
        [InlineData(CryptographyType.Custom)]
        [InlineData(CryptographyType.iCare)]
        public void ExportedProtocolsImportIntoAFreshDatabase(CryptographyType type)
        {
            // The export is made before Fresh switches the database, so the import reads the file
            // into a database with no protocols.
            var path = Export(Saved("Alpha", "Beta"), type);
            Fresh("fresh");
            var imported = Call((IProtocolImportExportService s) => s.ImportProtocol(new ProtocolImportRequest { FilePath = path }));
            Assert.True(imported.Success);
            Assert.Equal(new[] { "Alpha", "Beta" }, imported.Protocols.Select(p => p.ProtocolName));
            Assert.All(Bank(), p => Assert.Equal(Pairs(Protocol("")), Pairs(p)));
            // A second import of the same file finds Alpha already in the bank, renames the
            // incoming copy and reports the new name Alpha#1.
            Assert.Contains("Renamed Protocol to: 'Alpha#1.'", Call((IProtocolImportExportService s) => s.ImportProtocol(new ProtocolImportRequest { FilePath = path })).ImportInformation);
        }

        [Fact]
        public void ProtocolFileErrorsFailTheExportOrImport()
        {
            // An export with no protocols fails and asks for at least one.
            var none = Call((IProtocolImportExportService s) => s.ExportProtocol(new ProtocolExportRequest { FilePath = Path.Combine(Root, "x"), CryptographyType = CryptographyType.Custom }));
            Assert.Equal("Please select at least one Protocol to export.", none.FailureInformation);
            // An export with a protocol but with CryptographyType left at its default fails.
            Assert.False(Call((IProtocolImportExportService s) => s.ExportProtocol(new ProtocolExportRequest { FilePath = Path.Combine(Root, "x"), Protocols = { Protocol("A", "1") } })).Success);
            Assert.False(Call((IProtocolImportExportService s) => s.ImportProtocol(new ProtocolImportRequest { FilePath = Path.Combine(Root, "none.ccprot") })).Success);
            // Plain text that isn't in the encrypted format is rejected.
            File.WriteAllText(Path.Combine(Root, "bad.ccprot"), "not an encrypted file");
            Assert.False(Call((IProtocolImportExportService s) => s.ImportProtocol(new ProtocolImportRequest { FilePath = Path.Combine(Root, "bad.ccprot") })).Success);
        }

        [Fact]
        public void ExportedPrescriptionImportsForTheClient()
        {
            var client = Client();
            // The path ends in .txt, yet the import reads rx.ccpres, so the test expects the
            // export to write under the .ccpres extension.
            var path = Path.Combine(Root, "rx.txt");
            Assert.True(Call((IProtocolImportExportService s) => s.ExportClientPrescription(new ClientProtocolExportRequest { FilePath = path, Client = client, Protocols = Programs(client.ID), CryptographyType = CryptographyType.ICare })).Success);
            // The ClientID given to the import replaces the one stored in the file. The program
            // comes back with ID -1 and keeps its note.
            var imported = Call((IProtocolImportExportService s) => s.ImportClientPrescription(new ClientProtocolImportRequest { ClientID = 5, FilePath = Path.ChangeExtension(path, "ccpres") }));
            Assert.True(imported.Success, imported.FailureInformation);
            Assert.Equal("Lovelace", imported.Client.LastName);
            var program = imported.Protocols.Single();
            Assert.Equal((5, -1, "daily"), (program.ClientID, program.ID, program.Note));
            // Both pairs keep their values, including the default Waveshape read as Gentle.
            Assert.Equal("1:10.5/20/100/5/Sharp;2:30/40.25/200/7/Gentle", string.Join(";", program.Frequencies.Select(f => $"{f.Sequence}:{f.Frequency1:0.##}/{f.Frequency2:0.##}/{f.Current}/{f.Duration}/{f.Waveshape}")));
        }

        [Fact]
        public void PatientImportReplacesTheClientAndItsPrograms()
        {
            var client = Client();
            var path = Path.Combine(Root, "rx.ccpres");
            // The prescription is exported from the current database before Fresh moves to the
            // patient subfolder.
            Assert.True(Call((IProtocolImportExportService s) => s.ExportClientPrescription(new ClientProtocolExportRequest { FilePath = path, Client = client, Protocols = Programs(client.ID), CryptographyType = CryptographyType.BlowFish })).Success);
            Fresh("patient");
            // Importing twice as a patient still leaves one Alpha with its two pairs, so a repeat
            // import replaces the client's programs instead of adding to them.
            for (int i = 0; i < 2; i++)
                Assert.True(Call((IProtocolImportExportService s) => s.ImportClientPrescription(new ClientProtocolImportRequest { ClientID = 1, FilePath = path, IsPatient = true })).Success);
            // The expiry stored in the file is written onto client 1.
            Assert.Equal(new DateTime(2031, 1, 2), Call(s => s.GetClient(new GetClientRequest { ID = 1 })).Client.ScriptExpires);
            var programs = Call(s => s.GetClientProtocolsByID(new GetClientProtocolsByIDRequest { ID = 1 })).Protocols;
            Assert.Equal("Alpha 2", string.Join(",", programs.Select(p => p.ProtocolName + " " + p.Frequencies.Count)));
        }

        [Fact]
        public void PrescriptionFileErrorsFailTheExportOrImport()
        {
            var client = Client();
            // The export has no programs and fails, so no rx.ccpres file exists for the next two
            // imports.
            Assert.False(Call((IProtocolImportExportService s) => s.ExportClientPrescription(new ClientProtocolExportRequest { FilePath = Path.Combine(Root, "rx"), Client = client, CryptographyType = CryptographyType.ICare })).Success);
            // ClientID 0 fails; in the next call, a valid ID with a missing file fails too.
            Assert.False(Call((IProtocolImportExportService s) => s.ImportClientPrescription(new ClientProtocolImportRequest { ClientID = 0, FilePath = Path.Combine(Root, "rx.ccpres") })).Success);
            Assert.False(Call((IProtocolImportExportService s) => s.ImportClientPrescription(new ClientProtocolImportRequest { ClientID = 1, FilePath = Path.Combine(Root, "rx.ccpres") })).Success);
            var protocols = Export(Saved("Alpha"), CryptographyType.Custom);
            // A protocol-bank file placed under the prescription name is refused with a message
            // that begins with Unable to import outdated.
            File.Move(protocols, Path.Combine(Root, "rx.ccpres"));
            Assert.StartsWith("Unable to import outdated", Call((IProtocolImportExportService s) => s.ImportClientPrescription(new ClientProtocolImportRequest { ClientID = 1, FilePath = Path.Combine(Root, "rx.ccpres") })).FailureInformation);
        }

        [Fact]
        public void RuntimeFilesImportAsStandardOnceAndAgainWithoutFailing()
        {
            // Array elements are evaluated left to right, so Bank().Take(1) runs after Alpha and
            // Beta are saved and exports Alpha alone. The third path names a file that is never
            // written.
            var files = new[] { Export(Saved("Alpha", "Beta"), CryptographyType.Custom), Export(Bank().Take(1).ToList(), CryptographyType.Custom, "alpha"), Path.Combine(Root, "none.ccprot") };
            Fresh("fresh");
            // StandardImport marks the imported protocols as standard. The local function lets the
            // same three files be imported twice.
            ImportProtocolsResponse Import() => Call((IProtocolImportExportService s) => s.ImportProtocols(new ImportProtocolsRequest { StandardImport = true, RuntimeFiles = files.Select(f => new RuntimeFileImportInformation { FilePath = f }).ToList() }));
            var first = Import();
            // Only the first file is fully imported. The second file holds Alpha, already brought
            // in from the first, and the third file is missing.
            Assert.Equal(new[] { true, false, false }, first.RuntimeFiles.Select(f => f.FullyImported));
            Assert.All(Bank(), p => Assert.True(p.IsStandard && Pairs(p) == Pairs(Protocol(""))));
            var again = Import();
            Assert.True(again.Success);
            // The second run still succeeds overall and reports the duplicates, and the bank stays
            // at two protocols.
            Assert.Contains("Duplicate Standard Protocol.", again.ImportInformation);
            Assert.Equal(2, Bank().Count);
            // A null file list fails the call.
            Assert.False(Call((IProtocolImportExportService s) => s.ImportProtocols(new ImportProtocolsRequest { RuntimeFiles = null })).Success);
        }
    }
}
