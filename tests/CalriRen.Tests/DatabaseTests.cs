/*
 * Checks database setup and maintenance through the service and DatabaseUtilities. It covers
 * creating and archiving local, client and network databases, version details, upgrade scripts
 * read from a RuntimeScripts folder, standard protocol files, profile and preference settings,
 * test data generation and restoring a backup. Tests that need tables call Init first. Script
 * writes numbered JSON upgrade files, and StandardFile writes a SQL text file whose name starts
 * with its version. Results are read back through further service calls and from files on disk,
 * notably the Archive folder under the local app data path.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using Xunit;

namespace CalriRen.Tests
{
    /// <summary>
    /// Database creation, details, runtime scripts, standard protocols, preferences, backup/restore.
    /// DatabaseUtilities keeps its database type (set once) and the client connection string (built
    /// once) in statics; each test starts as the practitioner app and restores them afterwards.
    /// </summary>
    public class DatabaseTests : TestRoot, IDisposable
    {
        /// <summary>
        /// Private statics are looked up by name and kept in this order: database type, its set
        /// flag, then the cached client connection string. AppType and Dispose index into this
        /// array. GetField returns null for a name that does not exist, and SetValue would then
        /// throw.
        /// </summary>
        static readonly FieldInfo[] Statics = new[] { "_dataBaseType", "_dbTypeSet", "_clientConnectionString" }
            .Select(n => typeof(DatabaseUtilities).GetField(n, BindingFlags.NonPublic | BindingFlags.Static)).ToArray();
        /// <summary>
        /// Field initializers run before the constructor body, so these are the values in place
        /// before AppType overwrites them.
        /// </summary>
        readonly object[] saved = Statics.Select(f => f.GetValue(null)).ToArray();
        /// <summary>
        /// Upgrade scripts are written beside the test binaries, and the folder is deleted after
        /// each test so no script carries into the next one.
        /// </summary>
        static readonly string Scripts = Path.Combine(AppContext.BaseDirectory, "RuntimeScripts");

        public DatabaseTests() => AppType(DataBaseType.Practitioner);

        /// <summary>
        /// Marking the type as set pins it for the test. Nulling the cached connection string stops
        /// a string built under the previous type from being reused.
        /// </summary>
        static void AppType(DataBaseType type)
        {
            Statics[0].SetValue(null, type);
            Statics[1].SetValue(null, true);
            Statics[2].SetValue(null, null);
        }

        /// <summary>
        /// Besides the reflected statics, this resets the multi-user switch and the network root
        /// path that the multi-user tests change.
        /// </summary>
        void IDisposable.Dispose()
        {
            for (int i = 0; i < Statics.Length; i++) Statics[i].SetValue(null, saved[i]);
            DatabaseUtilities.MultiUser = false;
            DatabaseUtilities.NetworkRootPath = "";
            if (Directory.Exists(Scripts)) Directory.Delete(Scripts, true);
            // Dispose() here binds to the inherited public method, not to this explicit interface
            // implementation, so TestRoot's own cleanup runs last.
            Dispose();
        }

        static void Init() => Assert.True(Call(s => s.InitialiseDataBase(new InitialiseDataBaseRequest())).Initialised);

        static int Version() => Call(s => s.GetDatabaseDetails(new GetDatabaseDetailsRequest())).DatabaseDetails.Version;

        /// <summary>
        /// The script text goes into the JSON unescaped, so it must contain no double quotes or
        /// backslashes.
        /// </summary>
        static void Script(int version, string script, string guard = "")
        {
            Directory.CreateDirectory(Scripts);
            File.WriteAllText(Path.Combine(Scripts, $"{version}.json"), $"{{\"Version\":{version},\"Name\":\"v{version}\",\"Script\":\"{script}\",\"Guard\":\"{guard}\"}}");
        }

        [Fact]
        public void GetWriteAccessReportsWhetherTheDataFolderIsWritable()
        {
            Assert.True(Call(s => s.GetWriteAccess(new WriteAccessRequest())).HasWriteAccess);
            // RootPath is pointed at an ordinary file, which cannot serve as a folder, so write
            // access is reported false.
            File.WriteAllText(Path.Combine(Root, "file"), "");
            DatabaseUtilities.RootPath = Path.Combine(Root, "file");
            Assert.False(Call(s => s.GetWriteAccess(new WriteAccessRequest())).HasWriteAccess);
        }

        [Fact]
        public void InitialiseDataBaseCreatesThenFindsThePractitionerDatabase()
        {
            var first = Call(s => s.InitialiseDataBase(new InitialiseDataBaseRequest()));
            // The first call creates the practitioner database and flags it New, and the second
            // finds it and does not.
            Assert.True(first.Initialised && first.New);
            var second = Call(s => s.InitialiseDataBase(new InitialiseDataBaseRequest()));
            Assert.True(second.Initialised);
            Assert.False(second.New);
        }

        [Fact]
        public void InitialiseDataBaseArchivesADatabaseWithMissingTablesAndCreatesANewOne()
        {
            string file = DatabaseUtilities.GetDatabasePath(DatabaseUtilities.DataBaseName);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // An empty file at the database path lacks the expected tables, so initialising moves
            // it into Archive and builds a new database.
            File.WriteAllText(file, "");
            Assert.True(Call(s => s.InitialiseDataBase(new InitialiseDataBaseRequest())).New);
            Assert.Single(Directory.GetFiles(Path.Combine(DatabaseUtilities.GetLocalAppDataPath(), "Archive")));
        }

        [Fact]
        public void InitialiseClientDataBaseCreatesTheClientDatabaseOnceAndRestoresItsBackup()
        {
            // Acting as the client app, the first initialise creates the database, and the COM
            // port saved afterwards must survive the second initialise.
            AppType(DataBaseType.Client);
            Assert.True(Call(s => s.InitialiseClientDataBase(new InitialiseClientDataBaseRequest())).New);
            Assert.True(Call(s => s.SaveComPortPreference(new SaveComPortPreferenceRequest { Port = 4 })).Success);
            var second = Call(s => s.InitialiseClientDataBase(new InitialiseClientDataBaseRequest()));
            Assert.True(second.Initialised && !second.New);
            Assert.Equal(4, Call(s => s.GetComPortPreference(new GetComPortPreferenceRequest())).Port);
            // The backup is taken while the port is 4. Port 6 is then saved, and restoring brings
            // back 4.
            Assert.True(DatabaseUtilities.BackupCurrentDataBase(out string backup));
            Call(s => s.SaveComPortPreference(new SaveComPortPreferenceRequest { Port = 6 }));
            Assert.True(DatabaseUtilities.RestoreBackupDatabase(backup));
            Assert.Equal(4, Call(s => s.GetComPortPreference(new GetComPortPreferenceRequest())).Port);
        }

        [Fact]
        public void InitialiseNetworkDatabaseCreatesTheSharedTablesInTheFolderOnce()
        {
            string folder = Path.Combine(Root, "net");
            var response = Call(s => s.InitialiseNetworkDatabase(new InitialiseNetworkDatabaseRequest { FilePath = folder }));
            Assert.True(response.Success && response.Initialised);
            // The database lands in folder/DistributorName/AppName/DataBaseName and is checked
            // both for structure and for being a network database.
            var check = DatabaseUtilities.IsNetworkDB(Path.Combine(folder, DatabaseUtilities.DistributorName, DatabaseUtilities.AppName, DatabaseUtilities.DataBaseName));
            Assert.True(check.IsValidStructure && check.IsNetworkDatabase);
            // A second initialise on the same folder fails, and neither call switches the app into
            // multi-user mode.
            Assert.False(Call(s => s.InitialiseNetworkDatabase(new InitialiseNetworkDatabaseRequest { FilePath = folder })).Success);
            Assert.False(DatabaseUtilities.MultiUser);
        }

        [Fact]
        public void InitialiseNetworkDatabaseThatThrowsFallsBackToTheLocalDatabase()
        {
            string folder = Path.Combine(Root, "net"), logs = Path.Combine(folder, DatabaseUtilities.DistributorName, DatabaseUtilities.AppName, "CalriRen Logs");
            Directory.CreateDirectory(Path.GetDirectoryName(logs));
            // A plain file sits where the log folder would be created, so initialising throws,
            // reports failure and leaves multi-user off.
            File.WriteAllText(logs, "");
            Assert.False(Call(s => s.InitialiseNetworkDatabase(new InitialiseNetworkDatabaseRequest { FilePath = folder })).Success);
            Assert.False(DatabaseUtilities.MultiUser);
        }

        [Fact]
        public void DatabaseDetailsStartAtVersionSixAndSaveANewVersion()
        {
            Init();
            var details = Call(s => s.GetDatabaseDetails(new GetDatabaseDetailsRequest())).DatabaseDetails;
            Assert.Equal(6, details.Version);
            // Created is compared with today, allowing one day of slack either way.
            Assert.InRange((DateTime.Today - details.Created.Date).TotalDays, -1, 1);
            Assert.Equal(7, Call(s => s.SaveDatabaseDetails(new SaveDatabaseDetailsRequest { Version = 7 })).DatabaseDetails.Version);
            // A negative version is refused.
            Assert.False(Call(s => s.SaveDatabaseDetails(new SaveDatabaseDetailsRequest { Version = -1 })).Success);
        }

        [Fact]
        public void RuntimeScriptsRunTheNextScriptAndRaiseTheVersion()
        {
            Init();
            // With no scripts folder the run succeeds and the version stays 6.
            Assert.True(Call(s => s.RuntimeScripts(new RuntimeScriptsRequest())).Success);
            Assert.Equal(6, Version());
            // Script 7 is the next version after 6, so it runs, adds the column and raises the
            // version to 7.
            Script(7, "ALTER TABLE Client ADD COLUMN Extra TEXT");
            Assert.True(Call(s => s.RuntimeScripts(new RuntimeScriptsRequest())).Success);
            Assert.Equal(7, Version());
            Assert.True(DatabaseUtilities.CheckTableColumnExists("Client", "Extra"));
        }

        [Fact]
        public void RuntimeScriptsSkipAGuardedScriptAndStopAtOneOutOfSequence()
        {
            Init();
            // The guard counts tables named Client and gives 1 here. The run still succeeds and
            // the version moves to 7.
            Script(7, "DROP TABLE Client", "SELECT COUNT(*) FROM sqlite_master WHERE name = 'Client'");
            Assert.True(Call(s => s.RuntimeScripts(new RuntimeScriptsRequest())).Success);
            Assert.Equal(7, Version());
            // Version 9 skips 8, so the run fails and the version stays at 7. 7.json is still
            // present but is not run again.
            Script(9, "DROP TABLE Client");
            Assert.False(Call(s => s.RuntimeScripts(new RuntimeScriptsRequest())).Success);
            Assert.Equal(7, Version());
        }

        [Fact]
        public void StandardProtocolUpdateAppliesTheLatestFileOnce()
        {
            Init();
            Assert.Equal(0, Call(s => s.GetStandardProtocolVersion(new GetStandardProtocolVersionRequest())).Version);
            // Braces in the user protocol's name and Ctop check that the standard update leaves
            // that protocol exactly as saved.
            var userPair = new FrequencyPairInformation { Ctop = "{x}", Sequence = 1, Frequency1 = 1, Frequency2 = 2, Current = 50, Duration = 3, Edited = true };
            Assert.True(Call(s => s.SaveProtocol(new SaveProtocolRequest { Protocol = new ProtocolInformation { ProtocolName = "Mine {1}", FrequencyPairs = { userPair } } })).Success);
            var request = StandardFile();
            var response = Call(s => s.StandardProtocolUpdate(request));
            Assert.True(response.Success && response.Updated);
            var mine = Call(s => s.GetProtocolsListWithFrequencies(new GetProtocolsListWithFrequenciesRequest())).Protocols.Single(p => !p.IsStandard);
            Assert.Equal(("Mine {1}", "{x}"), (mine.ProtocolName, mine.FrequencyPairs.Single().Ctop));
            // The version becomes 2, the number that starts the file name.
            Assert.Equal(2, Call(s => s.GetStandardProtocolVersion(new GetStandardProtocolVersionRequest())).Version);
            // There is exactly one standard protocol with exactly one pair, and its Freq1 comes
            // back as the decimal 10.5.
            var pair = Assert.Single(Assert.Single(Call(s => s.GetStandardProtocols(new GetStandardProtocolsRequest { IncludeFrequencyPairs = true })).Protocols).FrequencyPairs);
            Assert.Equal(10.5m, pair.Frequency1);
            // Applying the same file again changes nothing, because the stored version already
            // equals the file's.
            Assert.False(Call(s => s.StandardProtocolUpdate(request)).Updated);
        }

        StandardProtocolUpdateRequest StandardFile()
        {
            // The file holds plain SQL statements despite its .sqlite extension, and the leading 2
            // in its name is the version the update records.
            string file = Path.Combine(Root, "2_2024-05-01.sqlite");
            File.WriteAllText(file, "INSERT INTO Protocol (ID, Code, Name, FullName, IsStandard, ClonedFromID, DateCreated, DateModified) VALUES (1, '10001', 'Std', 'Standard', 1, 0, '2024-05-01', '2024-05-01');\n" +
                "INSERT INTO FrequencyPair (ProtocolID, Ctop, Sequence, Waveshape, Freq1, Freq2, Current, Duration, Polarity, DateCreated, DateModified) VALUES (1, '', 1, 'Gentle', 10.5, 20, 100, 5, 'Positive', '2024-05-01', '2024-05-01');");
            return new StandardProtocolUpdateRequest { SqliteFiles = { file } };
        }

        [Fact]
        public void StandardProtocolUpdateOnTheNetworkDatabaseAppliesOnce()
        {
            Init();
            // This switches to multi-user with a new network database, so later calls work on the
            // network file.
            var save = new SaveMultiUserPreferenceRequest { IsMultiUser = true, NetworkDataBaseLocation = Path.Combine(Root, "net"), NewDatabase = true };
            Assert.True(Call(s => s.SaveMultiUserPreference(save)).Success);
            string bad = Path.Combine(Root, "1_2024-05-01.sqlite");
            // The statement targets a table that does not exist, so the update fails.
            File.WriteAllText(bad, "INSERT INTO Nowhere VALUES (1);");
            Assert.False(Call(s => s.StandardProtocolUpdate(new StandardProtocolUpdateRequest { SqliteFiles = { bad } })).Success);
            // After the failure, the database in use still has no Profile table.
            Assert.DoesNotContain("Profile", DatabaseUtilities.GetExistingTableNames(DatabaseUtilities.ConnectionString));
            var request = StandardFile();
            // The valid file then applies once on the network database, but not a second time.
            Assert.True(Call(s => s.StandardProtocolUpdate(request)).Updated);
            Assert.False(Call(s => s.StandardProtocolUpdate(request)).Updated);
        }

        [Fact]
        public void StandardProtocolUpdateRestoresTheBackupWhenTheFileFails()
        {
            Init();
            string file = Path.Combine(Root, "1_2024-05-01.sqlite");
            File.WriteAllText(file, "INSERT INTO Nowhere VALUES (1);");
            var response = Call(s => s.StandardProtocolUpdate(new StandardProtocolUpdateRequest { SqliteFiles = { file } }));
            Assert.False(response.Success);
            // The failed file leaves the standard version at 0.
            Assert.Equal(0, Call(s => s.GetStandardProtocolVersion(new GetStandardProtocolVersionRequest())).Version);
            // Exactly one file ends up in Archive.
            Assert.Single(Directory.GetFiles(Path.Combine(DatabaseUtilities.GetLocalAppDataPath(), "Archive")));
        }

        [Fact]
        public void StandardProtocolVersionSavesAndRejectsANegativeVersion()
        {
            Init();
            Assert.True(Call(s => s.SaveStandardProtocolVersion(new SaveStandardProtocolVersionRequest { NewVersion = 3 })).Success);
            Assert.Equal(3, Call(s => s.GetStandardProtocolVersion(new GetStandardProtocolVersionRequest())).Version);
            Assert.False(Call(s => s.SaveStandardProtocolVersion(new SaveStandardProtocolVersionRequest { NewVersion = -1 })).Success);
        }

        [Fact]
        public void ProfileIsInsertedThenUpdated()
        {
            Init();
            // Before any save, the profile comes back with ComPort 0.
            Assert.Equal(0, Call(s => s.GetProfile(new GetProfileRequest())).Profile.ComPort);
            var profile = new ProfileInformation { Office = "Main {1}", ComPort = 2 };
            Assert.True(Call(s => s.SaveProfile(new SaveProfileRequest { Profile = profile })).Success);
            profile = Call(s => s.GetProfile(new GetProfileRequest())).Profile;
            Assert.Equal(("Main {1}", 2), (profile.Office, profile.ComPort));
            // The second save starts from the profile that was read back, and the next read
            // returns its City change.
            profile.City = "Spring";
            Assert.True(Call(s => s.SaveProfile(new SaveProfileRequest { Profile = profile })).Success);
            Assert.Equal("Spring", Call(s => s.GetProfile(new GetProfileRequest())).Profile.City);
        }

        [Fact]
        public void ComPortPreferenceIsSavedIntoABlankProfile()
        {
            Init();
            // The save returns the stored port, 5, on a database that has no saved profile yet.
            Assert.Equal(5, Call(s => s.SaveComPortPreference(new SaveComPortPreferenceRequest { Port = 5 })).Port);
            Assert.Equal(5, Call(s => s.GetComPortPreference(new GetComPortPreferenceRequest())).Port);
            // A negative port is refused.
            Assert.False(Call(s => s.SaveComPortPreference(new SaveComPortPreferenceRequest { Port = -1 })).Success);
        }

        [Fact]
        public void MultiUserPreferenceWithANewNetworkDatabaseIsKept()
        {
            Init();
            // A new database starts out not multi-user.
            Assert.False(Call(s => s.GetMultiUserPreference(new GetMultiUserPreferenceRequest())).IsMultiUser);
            string folder = Path.Combine(Root, "net");
            Assert.True(Call(s => s.SaveMultiUserPreference(new SaveMultiUserPreferenceRequest { IsMultiUser = true, NetworkDataBaseLocation = folder, NewDatabase = true })).Success);
            var response = Call(s => s.GetMultiUserPreference(new GetMultiUserPreferenceRequest()));
            Assert.True(response.IsMultiUser && !response.NetworkLocationReset);
            Assert.Equal(folder, response.NetworkDataBaseLocation);
            // The database path now resolves inside the network folder.
            Assert.StartsWith(folder, DatabaseUtilities.GetDatabasePath(DatabaseUtilities.DataBaseName));
            Assert.True(Call(s => s.SaveMultiUserPreference(new SaveMultiUserPreferenceRequest { IsMultiUser = false, NetworkDataBaseLocation = folder })).Success);
            // Turning multi-user off makes the database path match the local one again.
            Assert.Equal(DatabaseUtilities.GetLocalDatabasePath(DatabaseUtilities.DataBaseName), DatabaseUtilities.GetDatabasePath(DatabaseUtilities.DataBaseName));
        }

        [Fact]
        public void MultiUserPreferenceRejectsAMissingNetworkDatabase()
        {
            Init();
            // The folder exists but holds no database and NewDatabase is not set, so the save
            // fails. With no location at all it fails as well.
            var request = new SaveMultiUserPreferenceRequest { IsMultiUser = true, NetworkDataBaseLocation = Directory.CreateDirectory(Path.Combine(Root, "net")).FullName };
            Assert.False(Call(s => s.SaveMultiUserPreference(request)).Success);
            Assert.False(Call(s => s.SaveMultiUserPreference(new SaveMultiUserPreferenceRequest { IsMultiUser = true })).Success);
        }

        [Fact]
        public void GenerateTestDataFillsTheEmptyTables()
        {
            Init();
            var response = Call(s => s.GenerateTestData(new GenerateTestDataRequest()));
            Assert.True(response.Success);
            // Generation reports 100 client records, produces 50 protocols, and gives devices to
            // every client ID from 1 to 100.
            Assert.Contains("Client table. Inserted 100 records", response.GeneratedMessage);
            Assert.Equal(50, Call(s => s.GetProtocolsList(new GetProtocolsListRequest())).Protocols.Count);
            Assert.Equal(Enumerable.Range(1, 100), Call(s => s.GetClientDevices(new GetClientDevicesRequest())).Devices.Select(d => d.ClientID).Distinct().OrderBy(id => id));
        }

        [Fact]
        public void RestoreAsThePractitionerAppDoesArchivesTheCurrentDatabase()
        {
            Init();
            // The backup is a copy of the local database, taken before the standard version is set
            // to 4.
            string db = DatabaseUtilities.GetLocalDatabasePath(DatabaseUtilities.DataBaseName), backup = Path.Combine(Root, "backup-Local.db");
            File.Copy(db, backup, true);
            Call(s => s.SaveStandardProtocolVersion(new SaveStandardProtocolVersionRequest { NewVersion = 4 }));
            // IsNetworkDB reports the copy as a local database, not a network one.
            Assert.False(DatabaseUtilities.IsNetworkDB(backup).IsNetworkDatabase);
            DatabaseUtilities.DatabaseFolderCleanup();
            // After DatabaseFolderCleanup, the copy is placed in the local folder under the name
            // DataBaseName + ".db".
            File.Copy(backup, DatabaseUtilities.GetLocalDatabasePath(DatabaseUtilities.DataBaseName + ".db"));
            // RuntimeScripts picks the copy up. The migration flag is set, the version reads 0
            // again as it was when copied, and one file is archived.
            Assert.True(Call(s => s.RuntimeScripts(new RuntimeScriptsRequest())).Success);
            Assert.True(DatabaseUtilities.UpdateHasCompletedAppDataMigration());
            Assert.Equal(0, Call(s => s.GetStandardProtocolVersion(new GetStandardProtocolVersionRequest())).Version);
            Assert.Single(Directory.GetFiles(Path.Combine(DatabaseUtilities.GetLocalAppDataPath(), "Archive")));
        }
    }
}
