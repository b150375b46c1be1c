/*
 * Static helpers locate, create, check, back up, archive and migrate the SQLite database files the
 * services use, and read or write the stored schema version through the service client. Every path
 * is a root plus two fixed folder segments: GetDatabasePath and the connection-string builders use
 * NetworkRootPath in multi-user mode and RootPath otherwise, while the Local variants always use
 * RootPath. The Initialise methods assign DataBaseType, which keeps only its first value, and many
 * later helpers pick the practitioner or client file from it; until one runs, the type is
 * Practitioner. Table checks and script-driven creation go through GetExistingTableNames and
 * CreateTables. Several methods log failures and return false, while the path and connection
 * helpers throw instead.
 */
using CODE.Framework.Core.Utilities;
using CODE.Framework.Services.Client;
using CalriRen.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;

namespace CalriRen.Services.Implementation
{
    public static class DatabaseUtilities
    {
        #region Constants
        /// <summary>
        /// Base folder for local data. GetDatabasePath uses it unless MultiUser is set, and
        /// GetLocalDatabasePath and GetLocalAppDataPath always use it. It is a mutable static
        /// field, so assigning it moves every derived path except a client connection string that
        /// is already cached.
        /// </summary>
        public static string RootPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// Root used instead of RootPath when MultiUser is true. It stays empty until
        /// LoadMultiUserDatabase assigns it, and that method substitutes RootPath for a blank root.
        /// </summary>
        public static string NetworkRootPath = "";
#pragma warning disable IDE1006 // Naming Styles | These are constants that other UI's require.
        public const string DistributorName = "Bluefield Supply";
        public const string AppName = "CalriRen";
#pragma warning restore IDE1006 // Naming Styles
        /// <summary>
        /// Earlier data location: the user's Personal (Documents) folder plus AppName.
        /// CopyFilesToAppDataAppRoot copies from it and WriteDeprecationNoticeToOldAppRoot writes
        /// into it.
        /// </summary>
        public static readonly string OldAppRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), AppName);
        /// <summary>
        /// Cache for ClientConnectionString. It is filled on the first read and never cleared in
        /// this class, so later changes to MultiUser or the roots do not reach it.
        /// </summary>
        private static string _clientConnectionString = null;
        private static bool _multiUser = false;
        /// <summary>
        /// Set-once flag for the DataBaseType setter: once the first assignment has happened, later
        /// assignments are ignored.
        /// </summary>
        private static bool _dbTypeSet = false;
        private static DataBaseType _dataBaseType = DataBaseType.Practitioner;
        /// <summary>
        /// Stays -1 until GetVersion or IncrementDatabaseVersion gets a successful service
        /// response. GetVersion returns this cached value even after a failed call.
        /// </summary>
        private static int _version = -1;
        /// <summary>
        /// Script file names. CreateTables resolves them against the executing assembly's folder,
        /// and each Initialise method passes its own script.
        /// </summary>
        private const string _sqliteDataFile = "SQLite.sqlite";
        private const string _sqliteClientDataFile = "SQLiteClient.sqlite";
        private const string _sqliteNetworkDataFile = "SQLiteNetwork.sqlite";
        private const string DeprecatedAppRootNoticeFileName = "DEPRECATION_NOTICE.txt";
        /// <summary>
        /// Matches the seven table names checked in InitialiseNetworkDataBase. IsNetworkDB rejects
        /// any file whose table count differs.
        /// </summary>
        private const int ExpectedNetworkDBTableCount = 7;
        /// <summary>
        /// Tables expected only in a local database. IsNetworkDB treats the presence of any of them
        /// as a sign the file is not a pure network database. Lookups ignore case.
        /// </summary>
        private static readonly HashSet<string> localDatabaseTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Profile", "DatabaseDetails", "Downloads", "Usage"
        };

        /// <summary>
        /// Base file names without folder or extension. The path helpers add the folder and the .db
        /// extension.
        /// </summary>
        public static string DataBaseName => "CCDataBase-Practitioner";
        public static string ClientDataBaseName => "CCDataBase-Client";
        /// <summary>
        /// Can be set directly or through LoadMultiUserDatabase; only the latter also updates
        /// NetworkRootPath and rebuilds logging.
        /// </summary>
        public static bool MultiUser { get => _multiUser; set => _multiUser = value; }
        /// <summary>
        /// Only the first assignment takes effect. InitialiseDataBase sets Practitioner and
        /// InitialiseClientDataBase sets Client, so whichever runs first fixes the type for the
        /// process, and the getter returns Practitioner before any assignment.
        /// </summary>
        public static DataBaseType DataBaseType { get => _dataBaseType; private set { if (!_dbTypeSet) { _dataBaseType = value; _dbTypeSet = true; } } }

        /// <summary>
        /// Rebuilt on every read, so it follows the current MultiUser and root values. Example:
        /// with MultiUser false it yields Data
        /// Source=&lt;RootPath&gt;\&lt;DistributorName&gt;\&lt;AppName&gt;\CCDataBase-Practitioner.db;Version=3.
        /// </summary>
        public static string ConnectionString => string.IsNullOrWhiteSpace(DataBaseName) ? null : CreateConnectionString(DataBaseName);
        public static string ClientConnectionString
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ClientDataBaseName))
                    return null;

                // Built on first use and reused afterwards. Unlike ConnectionString, it keeps the
                // path that was current at that first read.
                if (string.IsNullOrWhiteSpace(_clientConnectionString))
                {
                    _clientConnectionString = CreateConnectionString(ClientDataBaseName);
                }

                return _clientConnectionString;
            }
        }

        public const int MaxProtocolNameCharacters = 15;
        public const int MaxProtocolLine2Characters = 15;
        #endregion
        #region Database Details.
        /// <summary>
        /// Asks the service for the database details of the given connection string (an empty
        /// string is sent as is) and caches the returned version. Any failure, including a null or
        /// unsuccessful response, is logged. The method then returns the last cached value, which
        /// is -1 if no read has ever succeeded.
        /// </summary>
        public static int GetVersion(string connectionString = "")
        {
            try
            {

                GetDatabaseDetailsResponse response = null;
                GetDatabaseDetailsRequest request = new GetDatabaseDetailsRequest { ConnectionString = connectionString };
                // ServiceClient.Call runs the lambda against a service proxy, and response is
                // captured from inside it, so it is still null afterwards if the lambda did not
                // run.
                ServiceClient.Call<ICalriRenService>(s =>

                {
                    response = s.GetDatabaseDetails(request);
                });
                // A missing details object and a false Success flag are both treated as failure;
                // the exception thrown here is caught below and only logged.
                if (response?.DatabaseDetails is null || !response.Success)
                {
                    throw new Exception("Failed to retrieve DB Version.");
                }

                _version = response.DatabaseDetails.Version;

            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
            }

            return _version;
        }
        /// <summary>
        /// Moves the stored version forward by exactly one. Example: with current 3, version 4
        /// saves 4 and returns true, while version 5 or 3 makes no save call and returns false. If
        /// the very first version read fails, currentVersion is -1, so only 0 would match, and the
        /// version &gt; 0 guard rejects that too.
        /// </summary>
        public static bool IncrementDatabaseVersion(int version)
        {
            try
            {
                int currentVersion = GetVersion(ConnectionString);
                LoggingMediator.Log($"\r\n\r\nAttempting to increment Database Version | from: {currentVersion} to: {version}.", LogEventType.Information);
                if ((version > 0) && (version == currentVersion + 1))
                {
                    SaveDatabaseDetailsResponse response = null;
                    SaveDatabaseDetailsRequest request = new SaveDatabaseDetailsRequest
                    {
                        Version = version
                    };
                    // The save request carries only the new version and no connection string,
                    // unlike the read in GetVersion.
                    ServiceClient.Call<ICalriRenService>(s => { response = s.SaveDatabaseDetails(request); });
                    if (response?.DatabaseDetails is null || !response.Success)
                    {
                        throw new Exception("Failed to update DB Version.");
                    }

                    _version = response.DatabaseDetails.Version;

                    LoggingMediator.Log($"\r\nDatabase Version Incremented. Version is now {_version}.", LogEventType.Information);
                    _version = version;
                    return true;
                }
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
            }

            return false;
        }
        #endregion
        #region Paths
        /// <summary>
        /// Always rooted at RootPath. Example: CCDataBase-Client gives
        /// &lt;RootPath&gt;\&lt;DistributorName&gt;\&lt;AppName&gt;\CCDataBase-Client.db.
        /// </summary>
        public static string GetLocalDatabasePath(string dbName) => AppendDatabaseExtension(Path.Combine(RootPath, DistributorName, AppName, dbName));
        /// <summary>
        /// Same layout as GetLocalDatabasePath but rooted by GetAppDataPath, so it points at the
        /// network folder in multi-user mode. A blank name is returned unchanged instead of
        /// throwing. Path.Combine returns a rooted second argument unchanged, so a full path passes
        /// through and only has its extension set to .db.
        /// </summary>
        public static string GetDatabasePath(string dbName) => string.IsNullOrWhiteSpace(dbName) ? dbName : AppendDatabaseExtension(Path.Combine(GetAppDataPath(), dbName));
        /// <summary>
        /// Looks in a given directory for the file of the current DataBaseType. A blank or missing
        /// directory throws; an existing directory without the file returns false with filePath
        /// null.
        /// </summary>
        public static bool TryGetDatabasePathUsingDirectory(string directoryPath, out string filePath)
        {
            filePath = null;
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentNullException(nameof(directoryPath), "Expecting a non-empty directory path.");
            }

            if (!Directory.Exists(directoryPath))
            {
                throw new DirectoryNotFoundException("Provided directory must exist.");
            }

            string file = Path.Combine(directoryPath, DataBaseType == DataBaseType.Practitioner ? DataBaseName : ClientDataBaseName);
            file = AppendDatabaseExtension(file);

            if (!File.Exists(file))
            {
                return false;
            }

            filePath = file;
            return true;
        }
        /// <summary>
        /// Uses NetworkRootPath when MultiUser is true and RootPath otherwise; GetLocalAppDataPath
        /// ignores MultiUser.
        /// </summary>
        public static string GetAppDataPath() => Path.Combine((MultiUser ? NetworkRootPath : RootPath), DistributorName, AppName);
        public static string GetLocalAppDataPath() => Path.Combine(RootPath, DistributorName, AppName);
        #endregion
        #region Database

        /// <summary>
        /// Sets the type to Practitioner, which only counts as the first assignment, then makes
        /// sure the practitioner file exists with its tables. created is true only when a new file
        /// was made and filled by the script. An existing file that passes the table check returns
        /// true with created false. Any exception is logged and gives false.
        /// </summary>
        public static bool InitialiseDataBase(out bool created, int looped = 0)
        {
            DataBaseType = DataBaseType.Practitioner;
            created = false;

            try
            {
                if (looped > 4)
                {
                    throw new Exception("Exceeded maximum DataBase initialisation attempts (5).");
                }

                // DatabaseExists and ConnectionString both go through GetDatabasePath, so in
                // multi-user mode this checks the network file.
                if (DatabaseExists(DataBaseName))
                {
                    var names = GetExistingTableNames(ConnectionString);
                    // A file that fails the table check is moved into the local Archive folder.
                    // The recursive call then finds no file and takes the creation branch.
                    if (!names.ListContains("Profile", "Client", "ClientDevice", "ClientNote", "Protocol", "FrequencyPair", "ClientFrequencyPair", "ClientProtocol", "Downloads", "Usage"))
                    {
                        ArchiveDataBase(GetDatabasePath(DataBaseName));
                        return InitialiseDataBase(out created, looped++);
                    }
                }
                else
                {
                    // CreateDataBase first runs DatabaseFolderCleanup and then creates an empty
                    // file; it throws if the file already exists.
                    if (CreateDataBase(DataBaseName))
                    {
                        // CreateTables returns true only if the script raised the table count, so
                        // the new empty file must gain tables here.
                        if (!CreateTables(_sqliteDataFile, ConnectionString))
                        {
                            throw new Exception("Unable to create tables, following DataBase creation!");
                        }
                        created = true;
                    }
                    else
                    {
                        throw new Exception("DataBase creation failed");
                    }

                    List<string> tableNames = GetExistingTableNames(ConnectionString);
                    if (!(tableNames.ListContains("Profile", "Client", "ClientNote", "ClientDevice", "Protocol", "FrequencyPair", "ClientProtocol", "ClientFrequencyPair", "Usage", "Downloads")))
                    {
                        throw new Exception("Database was found, however, tables are missing.");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
            }
            return false;
        }

        /// <summary>
        /// Client counterpart of InitialiseDataBase. It sets the type to Client, which is ignored
        /// if a type was already set, and keeps an existing client file that passes the table
        /// check. Otherwise it builds the file from the client script. created is true only on that
        /// build, and any exception is logged and gives false.
        /// </summary>
        public static bool InitialiseClientDataBase(out bool created)
        {
            DataBaseType = DataBaseType.Client;
            created = false;

            try
            {
                if (DatabaseExists(ClientDataBaseName))
                {
                    if (GetExistingTableNames(ClientConnectionString).ListContains("Profile", "Client", "ClientNote", "ClientDevice", "Protocol", "FrequencyPair", "ClientProtocol", "ClientFrequencyPair", "Usage", "Downloads"))
                    {
                        return true;
                    }
                    // An existing client file that lacks any of the tables is deleted and created again.
                    DeleteDataBase(GetDatabasePath(ClientDataBaseName));
                }

                // After the delete above the file is gone, so CreateDataBase does not reach its
                // already-exists exception.
                if (CreateDataBase(ClientDataBaseName))
                {
                    if (!CreateTables(_sqliteClientDataFile, ClientConnectionString))
                    {
                        throw new Exception("Unable to create tables, following DataBase creation!");
                    }
                    created = true;
                }
                else
                {
                    throw new Exception("DataBase creation failed");
                }

                List<string> tableNames = GetExistingTableNames(ClientConnectionString);
                if (!(tableNames.ListContains("Profile", "Client", "ClientNote", "ClientDevice", "Protocol", "FrequencyPair", "ClientProtocol", "ClientFrequencyPair", "Usage", "Downloads")))
                {
                    throw new Exception("Database was found, however, tables are missing.");
                }
                return true;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
            }
            return false;
        }

        /// <summary>
        /// Creates the practitioner-named file under the current app data path and runs the network
        /// script on it. It does not set DataBaseType and, unlike CreateDataBase, does not run
        /// DatabaseFolderCleanup. An existing file returns false without logging, as does any
        /// logged failure.
        /// </summary>
        public static bool InitialiseNetworkDataBase(out bool created)
        {
            created = false;
            try
            {
                // GetDatabasePath follows MultiUser, so the file lands in the network folder only
                // if multi-user mode was loaded before this call.
                if (!DatabaseExists(DataBaseName))
                {
                    string file = GetDatabasePath(DataBaseName);
                    FileUtilities.MakeFilePathwayAvailable(file);
                    // CreateFile writes an empty file; its tables come from the network script in
                    // the next step.
                    SQLiteConnection.CreateFile(file);

                    if (DatabaseExists(DataBaseName))
                    {
                        if (!CreateTables(_sqliteNetworkDataFile, ConnectionString))
                        {
                            throw new Exception("Unable to create tables, following Network DataBase creation!");
                        }
                        created = true;
                    }
                    else
                    {
                        throw new Exception("Network DataBase creation failed");
                    }

                    List<string> tableNames = GetExistingTableNames(ConnectionString);
                    // Only the seven shared tables are required here; Profile, Usage and Downloads
                    // belong to local files.
                    if (!(tableNames.ListContains("Client", "ClientNote", "ClientDevice", "Protocol", "FrequencyPair", "ClientProtocol", "ClientFrequencyPair")))
                    {
                        throw new Exception("Network Database was found, however, tables are missing.");
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
            }
            return false;
        }

        /// <summary>
        /// Moves a database file into an Archive folder under the local app data path, even when
        /// the source sits in the network folder. The new name is
        /// &lt;name&gt;-&lt;yyyyMMddTHHmmss&gt;.db from the local clock, e.g.
        /// ...\CCDataBase-Practitioner.db becomes
        /// ...\Archive\CCDataBase-Practitioner-&lt;timestamp&gt;.db. A blank path is ignored.
        /// </summary>
        public static void ArchiveDataBase(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return;

            string file = GetLocalDatabasePath(DataBaseType == DataBaseType.Practitioner ? DataBaseName : ClientDataBaseName);
            string connectionString = $"Data Source={file};Version=3";

            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }

            string fileName = Path.GetFileNameWithoutExtension(filePath);
            string newFilePath = Path.Combine(GetLocalAppDataPath(), "Archive");
            if (!Directory.Exists(newFilePath))
            {
                _ = Directory.CreateDirectory(newFilePath);
            }

            // File.Move exceptions, such as a locked source or an existing target from a second
            // archive of the same name within one second, reach the caller.
            File.Move(filePath, AppendDatabaseExtension(Path.Combine(newFilePath, $"{fileName}-{DateTime.Now:yyyyMMddTHHmmss}")));
        }

        /// <summary>
        /// Copies the current type's file from GetAppDataPath to
        /// backup_&lt;name&gt;_&lt;yyyyMMddTHHmmss&gt;.db. If the copy fails, for example because
        /// the source is missing or a target with the same timestamp exists, backupPath is reset to
        /// empty, the error is logged as information and false is returned.
        /// </summary>
        public static bool BackupCurrentDataBase(out string backupPath)
        {
            backupPath = string.Empty;
            string file = GetDatabasePath(DataBaseType == DataBaseType.Practitioner ? DataBaseName : ClientDataBaseName);
            string connectionString = $"Data Source={file};Version=3";

            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }

            string fileName = Path.GetFileNameWithoutExtension(file);
            // The database in use (the network one in multi-user mode) is copied beside itself,
            // where RestoreBackupDatabase puts it back.
            backupPath = AppendDatabaseExtension(Path.Combine(GetAppDataPath(), $"backup_{fileName}_{DateTime.Now:yyyyMMddTHHmmss}"));

            try
            {
                File.Copy(file, backupPath);
            }
            catch (Exception ex)
            {
                backupPath = string.Empty;
                LoggingMediator.Log("Failed to backup existing database. Error: " + ex.Message, LogEventType.Information);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Puts a backup made by BackupCurrentDataBase in place of the current type's file. The
        /// current file is archived first, then the backup is copied in and deleted. A blank or
        /// missing backup path returns false without logging.
        /// </summary>
        public static bool RestoreBackupDatabase(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return false;
            }

            try
            {
                string file = GetDatabasePath(DataBaseType == DataBaseType.Practitioner ? DataBaseName : ClientDataBaseName);

                if (File.Exists(file))
                {
                    // ArchiveDataBase moves the current file to the local Archive folder, so the
                    // copy below writes to a free target and needs no overwrite. If the copy then
                    // fails, the archived file stays in Archive and the catch returns false.
                    ArchiveDataBase(file);
                }

                File.Copy(filePath, file);
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("Failed to restore backup database. Error: " + ex.Message, LogEventType.Information);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a new, unopened connection for the current type's file; the caller opens and
        /// disposes it. If the file is missing, the name and connection string are logged and a
        /// generic exception is thrown.
        /// </summary>
        public static SQLiteConnection ConnectToDataBase()
        {
            string database = DataBaseType == DataBaseType.Practitioner ? DataBaseName : ClientDataBaseName;
            string connectionString = DataBaseType == DataBaseType.Practitioner ? ConnectionString : ClientConnectionString;

            if (DatabaseExists(database))
            {
                return new SQLiteConnection(connectionString);
            }

            LoggingMediator.Log("Unable to find DataBase! Has it been initialised? " +
                                $"Details:\nName: {database}\nConnection String: {connectionString}", LogEventType.Information);

            throw new Exception("Unable to communicate with the database.");
        }

        /// <summary>
        /// The name taken from the connection string is the full path without .db. Example: Data
        /// Source=C:\d\x.db;Version=3 gives C:\d\x. DatabaseExists passes that through
        /// GetDatabasePath, where Path.Combine keeps the rooted path and the extension is added
        /// back, so the check lands on C:\d\x.db.
        /// </summary>
        public static SQLiteConnection ConnectToDataBase(string connectionString)
        {
            string database = GetDBNameFromConnectionString(connectionString);
            if (DatabaseExists(database))
            {
                return new SQLiteConnection(connectionString);
            }

            LoggingMediator.Log($"Unable to find DataBase! Has it been initialised? Details:\nName: {database}\nConnection String: {connectionString}", LogEventType.Information);
            throw new Exception("Unable to communicate with the database.");
        }

        /// <summary>
        /// Connects to a file under the local root regardless of MultiUser. With no argument it
        /// builds the local connection string for the current type. A given string is reduced to
        /// its path and checked through GetLocalDatabasePath, which leaves a rooted path as it is.
        /// The connection comes back unopened, and a missing file throws after logging the caller's
        /// original argument.
        /// </summary>
        public static SQLiteConnection ConnectToLocalDatabase(string connectionString = "")
        {
            // If no connection string is given, we can use the local database details
            string conString = connectionString;
            if (string.IsNullOrWhiteSpace(conString))
            {
                conString = CreateLocalConnectionString(DataBaseType == DataBaseType.Practitioner ? DataBaseName : ClientDataBaseName);
            }

            string dataBaseLocation = GetDBNameFromConnectionString(conString);
            if (dataBaseLocation.IsNullOrWhiteSpace())
            {
                LoggingMediator.Log("Provided Local Database string is empty.", LogEventType.Information);
                throw new Exception("Unable to connect to local database.");
            }

            string file = GetLocalDatabasePath(dataBaseLocation);
            if (File.Exists(file))
            {
                return new SQLiteConnection(conString);
            }

            LoggingMediator.Log("Unable to find DataBase! Has it been initialised? " +
                                $"Details:\nName: {dataBaseLocation}\nConnection String: {connectionString}", LogEventType.Information);

            throw new Exception("Unable to communicate with the database.");
        }

        /// <summary>
        /// Creates an empty file under GetDatabasePath for a non-blank name and returns true. A
        /// blank name returns false and an existing file throws. DatabaseFolderCleanup runs before
        /// the existence check, so its archiving and deleting happen even when this call then
        /// throws.
        /// </summary>
        public static bool CreateDataBase(string dataBaseName = "")
        {
            if (!string.IsNullOrWhiteSpace(dataBaseName))
            {
                // First clear up any extra files created by the application in its folder.
                DatabaseFolderCleanup();

                string file = GetDatabasePath(dataBaseName);
                // file is already a full .db path; DatabaseExists sends it through GetDatabasePath
                // again, which returns the rooted path unchanged.
                if (!DatabaseExists(file))
                {
                    // It is necessary to create the directory if it does not already exist.
                    FileUtilities.MakeFilePathwayAvailable(file);
                    SQLiteConnection.CreateFile(file);
                    return true;
                }
                else
                {
                    throw new Exception("Database already exists");
                }
            }

            return false;
        }

        /// <summary>
        /// Accepts a bare name or a full path. Both resolve through GetDatabasePath, so bare names
        /// are looked up in the current app data folder. Blank input throws rather than returning
        /// false.
        /// </summary>
        public static bool DatabaseExists(string dataBaseName)
        {
            if (dataBaseName.IsNullOrWhiteSpace())
                throw new Exception("Provided Database string is NULL or WhiteSpace");

            string file = GetDatabasePath(dataBaseName);
            return File.Exists(file);
        }

        /// <summary>
        /// Example: CCDataBase-Client with MultiUser false gives Data
        /// Source=&lt;RootPath&gt;\&lt;DistributorName&gt;\&lt;AppName&gt;\CCDataBase-Client.db;Version=3.
        /// Version=3 selects the SQLite 3 format in System.Data.SQLite, and
        /// GetDBNameFromConnectionString strips exactly this prefix and suffix.
        /// </summary>
        public static string CreateConnectionString(string dbName)
        {
            if (dbName.IsNullOrWhiteSpace())
                throw new Exception("Provided Database name string is NULL or WhiteSpace");

            return "Data Source=" + GetDatabasePath(dbName) + ";Version=3";
        }
        public static string CreateLocalConnectionString(string dbName) => "Data Source=" + GetLocalDatabasePath(dbName) + ";Version=3";

        /// <summary>
        /// Builds a connection string for a file elsewhere on disk. It throws for a blank path or a
        /// file that does not exist. Before the path goes into the string, AppendDatabaseExtension
        /// swaps any other extension for .db, e.g. x.sqlite becomes x.db.
        /// </summary>
        public static string CreateAlternateConnectionString(string filepath)
        {
            if (string.IsNullOrWhiteSpace(filepath))
            {
                throw new ArgumentNullException("Provided file path was empty. A valid path is required");
            }

            if (!File.Exists(filepath))
            {
                throw new FileNotFoundException("A valid file path is required for creating a connection string.", filepath);
            }

            return "Data Source=" + AppendDatabaseExtension(filepath) + ";Version=3";
        }

        /// <summary>
        /// Reverses CreateConnectionString by text replacement, e.g. Data
        /// Source=C:\d\CCDataBase-Client.db;Version=3 becomes C:\d\CCDataBase-Client. A plain path
        /// also works, since text without the markers passes through. Each Replace removes every
        /// occurrence, so other semicolons are dropped too. Only the first casing of .db found is
        /// stripped, wherever it occurs. A null argument throws NullReferenceException.
        /// </summary>
        public static string GetDBNameFromConnectionString(string connectionString)
        {
            string db = connectionString.Replace("Data Source=", "").Replace(";Version=3", "").Replace(";", "");
            if (db.Contains(".db"))
            {
                db = db.Replace(".db", "");
            }
            else if (db.Contains(".DB"))
            {
                db = db.Replace(".DB", "");
            }
            else if (db.Contains(".Db"))
            {
                db = db.Replace(".Db", "");
            }

            return db;
        }

        /// <summary>
        /// A path works as well as a connection string; InitialiseClientDataBase passes
        /// GetDatabasePath output. The name is extracted, resolved back through GetDatabasePath and
        /// the file deleted. The result is true whenever the file is absent afterwards, including
        /// when it never existed.
        /// </summary>
        public static bool DeleteDataBase(string connectionString)
        {
            if (connectionString.IsNullOrWhiteSpace())
                return false;

            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }

            string dataBaseName = GetDBNameFromConnectionString(connectionString);
            if (dataBaseName.IsNullOrWhiteSpace())
            {
                return false;
            }

            string dataBasePath = GetDatabasePath(dataBaseName);

            // Forcing a collection and waiting for finalizers lets undisposed SQLite connections
            // or commands release their file handles. Without that, File.Delete can fail with a
            // sharing error.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (File.Exists(dataBasePath))
            {
                File.Delete(dataBasePath);
            }

            return !File.Exists(dataBasePath);
        }

        /// <summary>
        /// Scans only the top level of the local app data folder, so the Archive subfolder is
        /// untouched and MultiUser has no effect. Files with a .db extension in any casing are
        /// either passed to ArchiveDataBase or left in place, depending on their name and the
        /// current DataBaseType, and any exception is rethrown. CreateDataBase calls this before
        /// each creation, so an error here also stops the creation.
        /// </summary>
        public static void DatabaseFolderCleanup()
        {
            string appDataRoot = GetLocalAppDataPath();
            if (!Directory.Exists(appDataRoot))
                return;

            try
            {
                var dbFiles = Directory.GetFiles(appDataRoot);
                foreach (var dbFile in dbFiles)
                {
                    string extension = Path.GetExtension(dbFile).ToLower();
                    string name = Path.GetFileName(dbFile);
                    if (extension == ".db")
                    {
                        if (DataBaseType == DataBaseType.Client && !name.Contains(DataBaseName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Archive the database.
                            ArchiveDataBase(dbFile);
                        }
                        else if (DataBaseType == DataBaseType.Practitioner && !name.Contains(ClientDataBaseName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            ArchiveDataBase(dbFile);
                        }
                    } // If it isn't a database, it is probably a file used for debugging. Delete it.
                    else
                    {
                        // Every non-.db file in this folder is deleted. That includes files copied
                        // here by CopyFilesToAppDataAppRoot, since both methods use
                        // GetLocalAppDataPath.
                        File.Delete(dbFile);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Probes a folder by creating it if needed and writing one byte to a uniquely named temp
        /// file. FileOptions.DeleteOnClose removes the file when the stream closes.
        /// UnauthorizedAccessException and IOException are logged and give false; other exceptions,
        /// such as an invalid path rejected by GetFullPath, reach the caller.
        /// </summary>
        public static bool HasWriteAccess(string root)
        {
            try
            {
                // Try to get free space info or ensure directory is accessible
                var rootPath = Path.GetFullPath(root);

                // Check basic accessibility
                Directory.CreateDirectory(rootPath);

                // Attempt to create a temporary file to verify write access
                var testFile = Path.Combine(rootPath, $"write_test_{Guid.NewGuid()}.tmp");

                using (var fs = File.Create(testFile, 1, FileOptions.DeleteOnClose))
                {
                    // Write a byte to actually test write permissions
                    fs.WriteByte(0);
                }

                return true;
            }
            catch (UnauthorizedAccessException ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
                return false;
            }
            catch (IOException ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
                return false;
            }
        }

        /// <summary>
        /// Copies each top-level file of OldAppRootPath into the local app data folder, overwriting
        /// what is there, and records each destination in copiedFiles. Subfolders are not copied. A
        /// missing old folder returns false with an empty message; other failures return false with
        /// a message describing them.
        /// </summary>
        public static bool CopyFilesToAppDataAppRoot(out string message, out List<string> copiedFiles)
        {
            copiedFiles = new List<string>();
            message = string.Empty;

            if (!Directory.Exists(OldAppRootPath))
            {
                // Old root not found, so no calriren version 1 database exists.
                return false;
            }

            string appDataRoot = GetLocalAppDataPath();

            // Ensure destination root exists
            try
            {
                Directory.CreateDirectory(appDataRoot);
            }
            catch (Exception ex)
            {
                message = "Failed to create destination directory: " + ex.Message;
                return false;
            }

            // Get all files from old root
            var files = Directory.GetFiles(OldAppRootPath);

            // The first copy or verification failure stops the loop and returns at once. Files
            // already copied, including the one that failed verification, stay on disk and in
            // copiedFiles. Only an unexpected exception reaches the outer catch, which deletes the
            // listed copies.
            try
            {
                foreach (var sourceFile in files)
                {
                    // Skip deprecation notice files from previous runs.
                    var fileName = Path.GetFileName(sourceFile);
                    // The prefix match covers DeprecatedAppRootNoticeFileName, so a notice written
                    // by WriteDeprecationNoticeToOldAppRoot is not carried into the new folder.
                    if (fileName.StartsWith("DEPRECATION_NOTICE", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    var destFile = Path.Combine(appDataRoot, fileName);

                    try
                    {
                        // Always overwrite
                        File.Copy(sourceFile, destFile, overwrite: true);
                        copiedFiles.Add(destFile);

                        // Verify the copy
                        var sourceInfo = new FileInfo(sourceFile);
                        var destInfo = new FileInfo(destFile);

                        // Verification compares only existence and byte length. Example: a
                        // 4096-byte source that arrives as 0 bytes fails, and both sizes go into
                        // the message.
                        if (!destInfo.Exists || destInfo.Length != sourceInfo.Length)
                        {
                            message = $"File copy verification failed for '{fileName}'. " +
                                      $"Source size: {sourceInfo.Length}, Destination size: {destInfo.Length}";
                            return false;
                        }
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        message = $"Access denied copying '{fileName}': {ex.Message}. Ensure CalriRen has write access.";
                        return false;
                    }
                    catch (IOException ex)
                    {
                        message = $"IO error copying '{fileName}': {ex.Message}";
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                message = "Unexpected error during file copy: " + ex.Message;

                // Cleanup: try to delete any partially copied files
                DeleteFiles(copiedFiles);

                return false;
            }
        }

        /// <summary>
        /// Deletes each listed file, ignoring errors on single files. It returns true only if every
        /// entry existed and was deleted. Example: with three paths where one is already missing,
        /// deleted ends at 2, so the result is false even though nothing is left. A null or empty
        /// list throws instead.
        /// </summary>
        public static bool DeleteFiles(List<string> files)
        {
            if (files is null)
            {
                throw new ArgumentNullException(nameof(files));
            }

            if (files.Count == 0)
            {
                throw new ArgumentException("Provided input was empty. Need one or more files to delete.", nameof(files));
            }

            short deleted = 0;
            foreach (var file in files)
            {
                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                        deleted++;
                    }
                }
                catch
                {
                    //Do nothing.
                }
            }

            return deleted == files.Count;
        }

        /// <summary>
        /// Writes a plain-text notice into OldAppRootPath naming the new and old folders and the
        /// local migration time, overwriting any earlier notice. Access and IO errors are logged as
        /// information and give false. That includes a missing old folder, because
        /// DirectoryNotFoundException is an IOException. Other exceptions are not caught.
        /// </summary>
        public static bool WriteDeprecationNoticeToOldAppRoot()
        {
            string noticeContent = "----------------------------\r\n" +
                                    "-- CALRIREN 3.0 NOTICE --\r\n" +
                                    "----------------------------\r\n" +
                                    "\r\n" +
                                    "Your application data has been moved to a new location:\r\n" +
                                    GetLocalAppDataPath() + "\r\n" +
                                    "\r\n" +
                                    "The old application data folder is now deprecated and will no longer be used.\r\n" +
                                    "Location: " + OldAppRootPath + "\r\n" +
                                    "\r\n" +
                                    "You can safely delete this folder if you wish to reclaim disk space.\r\n" +
                                    "\r\n" +
                                    "Migration completed: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            var noticePath = Path.Combine(OldAppRootPath, DeprecatedAppRootNoticeFileName);

            string errorMessage = string.Empty;
            try
            {
                File.WriteAllText(noticePath, noticeContent);
                LoggingMediator.Log("Successfully written deprecation notice in old root: " +
                                     $"'{noticePath}'." + "\r\n",
                                     LogEventType.Information);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Silently fail - not critical
                errorMessage = $"Failed to write deprecation notice (access denied):{Environment.NewLine}{ex.Message}";
            }
            catch (IOException ex)
            {
                // Silently fail - not critical
                errorMessage = $"Failed to write deprecation notice (IO error): {ex.Message}";
            }

            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                LoggingMediator.Log("\r\n" + "Database Migration to AppData:" + "\r\n" + errorMessage + "\r\n", LogEventType.Information);
                return false;
            }

            return true;
        }
        #endregion
        #region SQL Methods
        /// <summary>
        /// Runs a schema script from the executing assembly's folder against an existing database
        /// file. Example: SQLite.sqlite with the assembly in C:\app gives C:\app\SQLite.sqlite. If
        /// the script throws, the error is logged and DeleteDataBase removes the database file
        /// before the final count.
        /// </summary>
        public static bool CreateTables(string filePath, string connectionString)
        {
            string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location ?? "";
            assemblyPath = Path.GetDirectoryName(assemblyPath);

            filePath = Path.Combine(assemblyPath, filePath);

            // Check if we have what we need.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new Exception("Create Tables: Provided filepath was null or whitespace." + Environment.NewLine);
            }

            if (!File.Exists(filePath))
            {
                throw new Exception("Create Tables: File not found:" + filePath + "." + Environment.NewLine);
            }

            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new Exception("Create Tables: No connection string found. Have you created a database?" + Environment.NewLine);
            }

            // The check appends .db to the path taken from the connection string, so the string
            // must name the .db file by its full path. A relative path would be resolved against
            // the current directory.
            if (!File.Exists($"{GetDBNameFromConnectionString(connectionString)}.db"))
            {
                throw new Exception("Create Tables: Database not found. Connection string:" + connectionString + Environment.NewLine);
            }

            // Check for existing table numbers.
            List<string> existingTableNames = GetExistingTableNames(connectionString);

            // No we have what we need. Lets go fishing.
            try
            {
                // Turn that into an actual executable script.
                string script = File.ReadAllText(filePath);

                // The whole script runs as one command, so all its statements execute in this
                // single call. The using blocks dispose the command and connection again after the
                // explicit close.
                using (SQLiteConnection connection = new SQLiteConnection(connectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand(script, connection))
                    {
                        connection.Open();
                        command.ExecuteNonQuery();
                        connection.Close();
                        command.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
                DeleteDataBase(connectionString);
            }

            // Example: 0 tables before and 10 after gives true; a script that adds no table gives
            // false.
            return existingTableNames.Count < GetExistingTableNames(connectionString).Count;
        }

        /// <summary>
        /// Uses a dbconnection to check the connection parameter is open.
        /// <para>
        /// Returns: a boolean. True indicates that it is open, and false indicates it is not open.
        /// </para>
        /// </summary>
        /// <param name="connection"></param>
        /// <returns>Boolean</returns>
        public static bool ConnectionIsValid(this SQLiteConnection connection)
        {
            // Either throws or returns true: a null or closed connection raises an exception
            // rather than producing false.
            if (connection is null)
                throw new Exception("Provided Command has a NULL connection.");

            if (connection.State != ConnectionState.Open)
                throw new Exception("Provided Command connection is not open.");

            return true;
        }

        /// <summary>
        /// Opens its own connection and lists user tables from sqlite_master, skipping SQLite's
        /// internal sqlite_ tables such as sqlite_sequence. A new empty file gives an empty list,
        /// and the order is whatever sqlite_master returns.
        /// </summary>
        public static List<string> GetExistingTableNames(string connectionString)
        {
            List<string> tableNames = null;
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                using (SQLiteCommand command = new SQLiteCommand())
                {
                    connection.Open();
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'";
                    command.Connection = connection;
                    SQLiteDataReader reader = command.ExecuteReader();

                    tableNames = new List<string>();
                    while (reader.Read())
                    {
                        string table = reader.GetString(0);
                        if (!string.IsNullOrWhiteSpace(table))
                        {
                            tableNames.Add(table);
                        }
                    }
                    reader.Close();

                    command.Dispose();
                    connection.Close();
                }
            }
            return tableNames;
        }

        /// <summary>
        /// Splits a line-based script into one CREATE TABLE string per table. A statement starts on
        /// a line containing CREATE TABLE in any case, with [dbo]. removed. It then collects the
        /// following trimmed non-blank lines with no separator between them. It ends on the first
        /// later line holding an odd number of ) characters.
        /// </summary>
        public static List<string> GetSQLCreateTableStatements(string filePath)
        {
            if (filePath.IsNullOrWhiteSpace())
                throw new Exception("Provided filepath was NULL or WhiteSpace.");

            List<string> statements = new List<string>();
            string[] lines = File.ReadAllLines(filePath);
            bool statementIsBuilding = false;
            string statement = string.Empty;
            foreach (string line in lines)
            {
                string preparedLine = line.Trim();
                string upperCaseLine = preparedLine.ToUpper();
                // Example: the lines 'CREATE TABLE [dbo].[X](', '[ID] INTEGER PRIMARY KEY,' and
                // '[Name] TEXT)' yield 'CREATE TABLE [X]([ID] INTEGER PRIMARY KEY
                // AUTOINCREMENT,[Name] TEXT)'.
                if (statementIsBuilding && preparedLine.Contains(")") && preparedLine.Count(x => x == ')') % 2 != 0)
                {
                    statementIsBuilding = false;
                    statement += preparedLine;
                    statements.Add(statement);
                }
                else if (!statementIsBuilding && upperCaseLine.Contains("CREATE TABLE"))
                {
                    statementIsBuilding = true;
                    statement = preparedLine.Replace("[dbo].", string.Empty);
                }
                else if (!string.IsNullOrWhiteSpace(preparedLine))
                {
                    if (preparedLine.Contains("PRIMARY KEY") && !preparedLine.Contains("AUTOINCREMENT"))
                    {
                        // Only the exact text KEY, is replaced, so a PRIMARY KEY line without a
                        // trailing comma stays unchanged.
                        preparedLine = preparedLine.Replace("KEY,", "KEY AUTOINCREMENT,");
                    }
                    statement += preparedLine;
                }
            }
            return statements;
        }

        /// <summary>
        /// Counts rows in six tables over one open connection and command, and hands the counts
        /// back through the out parameters. The result is true only when each count is above zero;
        /// e.g. 1 profile and 0 clients gives false. A missing table makes GetTableCount throw, and
        /// that exception is not caught here.
        /// </summary>
        public static bool DatabaseHasData(string connectionString, out int profiles, out int clients, out int clientDevices, out int frequencies, out int notes, out int protocols)
        {
            profiles = 0;
            clients = 0;
            clientDevices = 0;
            frequencies = 0;
            notes = 0;
            protocols = 0;

            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    connection.Open();

                    profiles = GetTableCount(command, "Profile");
                    clients = GetTableCount(command, "Client");
                    clientDevices = GetTableCount(command, "ClientDevice");
                    frequencies = GetTableCount(command, "FrequencyPair");
                    notes = GetTableCount(command, "ClientNote");
                    protocols = GetTableCount(command, "Protocol");

                    command.Dispose();
                    connection.Close();
                }
            }
            return profiles > 0 && clients > 0 && clientDevices > 0 && frequencies > 0 && notes > 0 && protocols > 0;
        }

        /// <summary>
        /// Extension on a command whose connection is already open. It overwrites CommandText on
        /// each call, so one command can be reused for table after table. The table name is
        /// bracket-quoted with ] doubled, e.g. A]B becomes [A]]B].
        /// </summary>
        public static int GetTableCount(this SQLiteCommand command, string table)
        {
            if (command is null || command.Connection is null || command.Connection.State != ConnectionState.Open)
                throw new Exception("Command was NULL or not OPEN.");

            if (table.IsNullOrWhiteSpace())
                throw new Exception("Input Table was NULL or WhiteSpace");

            int returnValue;
            try
            {
                command.CommandText = "SELECT COUNT(*) FROM [" + table.Replace("]", "]]") + "]";
                SQLiteDataReader reader = command.ExecuteReader();
                reader.Read();
                returnValue = reader.GetInt32(0);
                reader.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }
        #endregion
        #region Utilities
        /// <summary>
        /// Case-insensitive test of the last extension: x.DB gives true, while x.db3 or x gives
        /// false. Blank input throws.
        /// </summary>
        public static bool PathHasDatabaseExtension(string input)
        {
            if (input.IsNullOrWhiteSpace())
                throw new Exception("Provided input string is NULL or WhiteSpace.");

            if (Path.GetExtension(input).ToLower() != ".db")
                return false;

            return true;

        }

        /// <summary>
        /// Adds .db when missing. Path.ChangeExtension replaces any existing extension, so
        /// CCDataBase-Client becomes CCDataBase-Client.db and name.sqlite becomes name.db. Blank
        /// input throws, so callers such as GetDatabasePath test for blank first.
        /// </summary>
        public static string AppendDatabaseExtension(string databaseName)
        {
            if (databaseName.IsNullOrWhiteSpace())
                throw new Exception("Provided Database name is NULL or WhiteSpace.");

            if (!PathHasDatabaseExtension(databaseName))
                databaseName = Path.ChangeExtension(databaseName, ".db");
            return databaseName;
        }

        /// <summary>
        /// True when ./ occurs anywhere in the string, so ../data and a/./b both count.
        /// </summary>
        public static bool StringHasLocalPath(string input)
        {
            if (input.IsNullOrWhiteSpace())
                throw new Exception("Provided string input wass NULL or WhiteSpace.");

            if (input.Contains("./", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: data.db becomes ./data.db, while a string already containing ./ comes back
        /// unchanged.
        /// </summary>
        public static string PrependLocalPath(string input)
        {
            if (input.IsNullOrWhiteSpace())
                throw new Exception("Provided string input wass NULL or WhiteSpace.");

            if (!StringHasLocalPath(input))
                input = "./" + input;

            return input;
        }

        #endregion
        #region DEBUG Methods
        /// <summary>
        /// Debug helper that fills the practitioner database with generated rows. It always uses
        /// ConnectionString, whatever the DataBaseType. When DatabaseHasData reports every table
        /// populated, nothing runs and an empty string is returned. Otherwise each of the six
        /// tables is filled only if it has no rows, and the returned text lists what was inserted.
        /// </summary>
        internal static string PopulateDatabaseTestData()
        {
            // Exceptions from DatabaseHasData, such as a missing table, propagate out of this
            // method.
            if (!DatabaseHasData(ConnectionString, out int profiles, out int clients, out int clientDevices, out int frequencies, out int notes, out int protocols))
            {
                using (SQLiteConnection connection = new SQLiteConnection(ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand(connection))
                    {
                        connection.Open();
                        string returnString = string.Empty;

                        // Generate the test data.
                        if (profiles < 1)
                        {
                            Random rand = new Random();
                            ProfileInformation profile = new ProfileInformation
                            {
                                LicenseNumber = "1234",
                                ComPort = rand.Next(1, 7),
                                Office = "Office #" + rand.Next(1, 10).ToString(),
                                Address1 = rand.Next(1, 10).ToString() + " Test St",
                                City = "Spring",
                                State = "TX",
                                ZipCode = "77373",
                                Country = "United States",
                                Comments = "Some comments",
                                Phone1 = "9000123111",
                                CellPhone = "0324857123",
                                Doctor1 = "Dr. House"
                            };

                            ProfileExtensions.InsertProfileRecords(connection, profile, out int returnCount);
                            returnString += $"{Environment.NewLine}  - Profile table. " +
                                            $"Inserted {returnCount} record{(returnCount == 1 ? "" : "s")} for testing.";
                        }

                        if (clients < 1)
                        {
                            List<ClientInformation> clientInformation = new List<ClientInformation>();
                            Random rand = new Random();
                            // Creates 100 clients whose patient numbers and names run from 1 to
                            // 100; the doctor and country are picked from fixed lists by Random.
                            for (int index = 0; index < 100; index++)
                            {
                                // Create doctor name.
                                string doctorName = "Dr. ";
                                switch (rand.Next(0, 6))
                                {
                                    case 0: doctorName += "Nick"; break;
                                    case 1: doctorName += "Jones"; break;
                                    case 2: doctorName += "Quinn"; break;
                                    case 3: doctorName += "Crane"; break;
                                    case 4: doctorName += "McCoy"; break;
                                    case 5: doctorName += "Dorian"; break;
                                    default: doctorName += "House"; break;
                                }

                                // Create Country
                                string country = string.Empty;
                                switch (rand.Next(1, 5))
                                {
                                    case 1: country = "United States"; break;
                                    case 2: country = "Australia"; break;
                                    case 3: country = "Austria"; break;
                                    case 4: country = "England"; break;
                                    default: country = "Antarctica"; break;
                                }

                                // Create Clients
                                clientInformation.Add(new ClientInformation
                                {
                                    PatientNumber = (index + 1).ToString(),
                                    FirstName = "Mr " + (index + 1).ToString(),
                                    LastName = "Client " + (index + 1).ToString(),
                                    Address = $"{rand.Next(1, 50)} Testing Street",
                                    City = "Testtown",
                                    State = "TX",
                                    ZipCode = "1234567",
                                    Country = country,
                                    HomePhone = "61123123123",
                                    WorkPhone = "61123123123",
                                    CellPhone = "110972364172",
                                    DoctorName = doctorName
                                });
                            }

                            ClientExtensions.InsertClientRecords(connection, clientInformation, out int returnCount, false);
                            returnString += $"{Environment.NewLine}  - Client table. " +
                                            $"Inserted {returnCount} record{(returnCount == 1 ? "" : "s")} for testing.";
                        }

                        if (clientDevices < 1)
                        {
                            List<ClientDeviceInformation> cds = new List<ClientDeviceInformation>();
                            Random rand = new Random();
                            int deviceCount = 0;
                            // Each client ID from 1 to 100 gets one or two devices, since
                            // rand.Next(0, 2) returns 0 or 1. deviceCount numbers the device names
                            // across all clients, giving 100 to 200 rows.
                            for (int index = 0; index < 100; index++)
                            {
                                // Create Clients
                                int value = rand.Next(0, 2) + 1;
                                for (int id = 0; id < value; id++)
                                {
                                    cds.Add(new ClientDeviceInformation
                                    {
                                        DeviceID = $"DV{rand.Next(1111, 9999)}",
                                        ClientID = index + 1,
                                        DeviceName = $"Client Device #{deviceCount}"
                                    });

                                    deviceCount++;
                                }
                            }

                            ClientDeviceExtensions.InsertClientDeviceRecords(connection, cds, out int returnCount);
                            returnString += $"{Environment.NewLine}  - ClientDevice table. " +
                                            $"Inserted {returnCount} record{(returnCount == 1 ? "" : "s")} for testing.";
                        }

                        if (notes < 1)
                        {
                            List<ClientNoteInformation> cns = new List<ClientNoteInformation>();
                            Random rand = new Random();
                            // 100 notes, each attached to a random ClientID from 1 to 100, since
                            // the upper bound of Random.Next is exclusive.
                            for (int index = 0; index < 100; index++)
                            {
                                cns.Add(new ClientNoteInformation
                                {
                                    ClientID = rand.Next(1, 101),
                                    Note = "This is test note #" + (index + 1).ToString() + "."
                                });
                            }

                            ClientNoteExtensions.InsertClientNoteRecords(connection, cns, out int returnCount, false);
                            returnString += $"{Environment.NewLine}  - ClientNote table. " +
                                            $"Inserted {returnCount} record{(returnCount == 1 ? "" : "s")} for testing.";
                        }

                        if (protocols < 1)
                        {
                            List<ProtocolInformation> protocolInformations = new List<ProtocolInformation>();
                            Random rand = new Random();
                            // 50 protocols, each with a five-digit code made of digits 1 to 4.
                            // IsStandard is true when rand.Next(1, 3) returns 2, about half the
                            // time.
                            for (int idx = 0; idx < 50; idx++)
                            {
                                protocolInformations.Add(
                                    new ProtocolInformation
                                    {
                                        ProtocolCode =
                                            $"{rand.Next(1, 5)}{rand.Next(1, 5)}{rand.Next(1, 5)}{rand.Next(1, 5)}{rand.Next(1, 5)}",
                                        ProtocolName = $"Protocol {idx + 1}",
                                        IsStandard = rand.Next(1, 3) % 2 == 0
                                    });
                            }

                            ProtocolExtensions.InsertProtocolRecords(connection, protocolInformations, out int returnCount, false);
                            returnString += $"{Environment.NewLine}  - Protocol table. " +
                                            $"Inserted {returnCount} record{(returnCount == 1 ? "" : "s")} for testing.";
                        }

                        // Runs after the protocol block, so the protocols are read back with their
                        // stored IDs. Each gets 5 to 9 pairs with Sequence numbered from 1, and
                        // random integers are cast to WaveShape (0 to 3) and Polarity (0 to 2).
                        if (frequencies < 1)
                        {
                            List<FrequencyPairInformation> frequencyPairs = new List<FrequencyPairInformation>();
                            var protocolRecords = ProtocolExtensions.GetProtocolRecords(connection);
                            Random rand = new Random();
                            foreach (var protocol in protocolRecords.Protocols)
                            {
                                var value = rand.Next(5, 10);
                                for (int idx = 0; idx < value; idx++)
                                {
                                    frequencyPairs.Add
                                        (new FrequencyPairInformation
                                        {
                                            ProtocolID = protocol.ID,
                                            Sequence = idx + 1,
                                            Current = 100,
                                            Waveshape = (WaveShape)rand.Next(0, 4),
                                            Frequency1 = rand.Next(15, 300),
                                            Frequency2 = rand.Next(15, 100),
                                            Duration = rand.Next(1, 31),
                                            Polarity = (Polarity)rand.Next(0, 3)
                                        });
                                }
                            }

                            FrequencyPairExtensions.InsertFrequencyPairRecords(connection, frequencyPairs, out int returnCount, false);
                            returnString += $"{Environment.NewLine}  - FrequencyPair table. " +
                                            $"Inserted {returnCount} record{(returnCount == 1 ? "" : "s")} for testing.";
                        }

                        connection.Close();
                        return $"Database updated with test data. Data has been added in the following tables:{returnString}";
                    }
                }
            }
            return string.Empty;
        }
        #endregion
        #region Logging

        /// <summary>
        /// Formats a script's name, version, creator and creation value as indented lines for a log
        /// message; a null script throws NullReferenceException.
        /// </summary>
        public static string RuntimeScriptLogInformation(RuntimeScriptInformation script)
        {
            return $"\n  - Name: {script.Name}\n  - Version: {script.Version}\n  - Creator: {script.Creator}\n  - Created: {script.Created}";
        }

        /// <summary>
        /// Makes sure a DatabaseDetails table exists. Without an argument it uses the practitioner
        /// file under the local root rather than GetDatabasePath. When the table is missing, it
        /// creates it with the single row ID 1, Version 0 and SQLite's current date; a failure in
        /// that step is logged and gives false.
        /// </summary>
        internal static bool CheckDatabaseDetailsExists(string connectionString = "")
        {
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                connectionString = CreateLocalConnectionString(DataBaseName);
            }

            // This read runs outside the try, so an error opening the file here reaches the
            // caller.
            List<string> existingTableNames = GetExistingTableNames(connectionString);

            if (Utilities.ListContains(existingTableNames, "DatabaseDetails"))
            {
                return true;
            }

            try
            {
                // ConnectToLocalDatabase resolves the path under RootPath and throws if the file
                // is missing; the catch below handles that exception.
                using (SQLiteConnection connection = ConnectToLocalDatabase(connectionString))
                {
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        connection.Open();
                        // Table and row are created in one command. ID is an INTEGER PRIMARY KEY,
                        // so in SQLite it is the rowid.
                        command.CommandText = $"CREATE TABLE [DatabaseDetails](\r\n	[ID] INTEGER PRIMARY KEY,\r\n	[Version] INTEGER NOT NULL,\r\n	[DateCreated] TEXT NOT NULL);\r\n\r" +
                                            "\ninsert into DatabaseDetails(ID, Version, DateCreated) values(1, 0, DATE('now'));";
                        command.ExecuteNonQuery();
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingMediator.Log("\r\nFailed to create database details table, and insert record.", ex, LogEventType.Error);
                return false;
            }

            return true;
        }
        #endregion
        /// <summary>
        /// Switches between single-user and multi-user storage. When both the mode and the root
        /// already match, nothing happens. Otherwise the mode is stored, a blank root becomes
        /// RootPath, and logging is rebuilt, with network logging added only in multi-user mode.
        /// Example: from the initial state, true with an empty root sets MultiUser and sets
        /// NetworkRootPath to RootPath. ConnectionString follows at once, but an already cached
        /// ClientConnectionString keeps its old path.
        /// </summary>
        public static void LoadMultiUserDatabase(bool multiuser, string newRoot = "")
        {
            // A change of the mode or of the root reloads the database and logging location.
            if (multiuser != MultiUser || newRoot != NetworkRootPath)
            {
                MultiUser = multiuser;
                NetworkRootPath = string.IsNullOrWhiteSpace(newRoot) ? RootPath : newRoot;
                LoggingMediator.ClearLoggers();
                Utilities.RegisterLogging();
                LoggingMediator.Log($"\r\n{DateTime.Now:yyyy/MM/dd HH:mm:ss tt}: Multi-User Logging Changed.", LogEventType.Information);
                if (MultiUser)
                {
                    Utilities.RegisterNetworkLogging();
                }
            }
        }

        /// <summary>
        /// Opens the given file, with its extension set to .db, and classifies it by its tables. A
        /// table count other than seven gives (false, false). Exactly seven gives true first, and
        /// the second value is true only if none of Profile, DatabaseDetails, Downloads or Usage is
        /// among them, ignoring case. Example: the seven shared tables give (true, true), and six
        /// of them plus Profile give (true, false).
        /// </summary>
        public static DatabaseValidationResult IsNetworkDB(string databaseFile)
        {
            string conString = $"Data Source={AppendDatabaseExtension(databaseFile)};Version=3";
            var names = GetExistingTableNames(conString);

            // Network DB is expected to have exactly 7 tables.
            if (names.Count != ExpectedNetworkDBTableCount)
            {
                return new DatabaseValidationResult(false, false);
            }

            bool hasLocalTables = names.Any(table => localDatabaseTables.Contains(table));

            return new DatabaseValidationResult(true, !hasLocalTables);
        }

        public static bool CheckTableColumnExists(string tableName, string columnName)
        {
            string connectionString = DataBaseType == DataBaseType.Practitioner ? ConnectionString : ClientConnectionString;
            bool returnValue = false;
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                using (SQLiteCommand command = new SQLiteCommand())
                {
                    connection.Open();
                    command.CommandText = $"SELECT 1 FROM PRAGMA_TABLE_INFO(@TableName) WHERE name=@ColumnName;";
                    command.Parameters.Add(new SQLiteParameter("TableName", DbType.String) { Value = tableName });
                    command.Parameters.Add(new SQLiteParameter("ColumnName", DbType.String) { Value = columnName });
                    command.Connection = connection;
                    returnValue = Convert.ToInt32(command.ExecuteScalar()) > 0;
                    command.Dispose();
                    connection.Close();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Adds one column to a table in the current type's database inside a transaction, then
        /// re-reads the schema through CheckTableColumnExists for the result. DbType values map to
        /// SQLite type names, and unmapped types fall back to TEXT. defaultValue goes into the SQL
        /// text as given, so a text default needs its own quotes, e.g. 'none'. SQLite refuses to
        /// add a NOT NULL column without a non-null default, so allowNull false needs defaultValue.
        /// </summary>
        public static bool UpdateTableWithNewColumn(string tableName, string columnName, DbType newType, bool allowNull, string defaultValue = "")
        {
            string connectionString = DataBaseType == DataBaseType.Practitioner ? ConnectionString : ClientConnectionString;
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                using (SQLiteCommand command = new SQLiteCommand())
                {
                    connection.Open();
                    string typeString = string.Empty;
                    switch (newType)
                    {
                        case DbType.Boolean: typeString = "BIT"; break;
                        case DbType.Date:
                        case DbType.DateTime: typeString = "TEXT"; break;
                        case DbType.Currency:
                        case DbType.Decimal:
                        case DbType.Double: typeString = "REAL"; break;
                        case DbType.Int16:
                        case DbType.Int32:
                        case DbType.Int64: typeString = "INTEGER"; break;
                        case DbType.String: typeString = "TEXT"; break;
                        default: typeString = "TEXT"; break;
                    }

                    string quotedTable = "[" + (tableName ?? string.Empty).Replace("]", "]]") + "]";
                    string quotedColumn = "[" + (columnName ?? string.Empty).Replace("]", "]]") + "]";
                    // Example: table Client, column Email, DbType.String, allowNull true and no
                    // default give BEGIN TRANSACTION; ALTER TABLE [Client] ADD [Email] TEXT NULL ;
                    // COMMIT. With Int32, allowNull false and default 0, the column part becomes
                    // INTEGER NOT NULL DEFAULT 0.
                    command.CommandText = $"BEGIN TRANSACTION; ALTER TABLE {quotedTable} ADD {quotedColumn} {typeString}{(allowNull ? string.Empty : " NOT")} NULL {(string.IsNullOrWhiteSpace(defaultValue) ? string.Empty : "DEFAULT " + defaultValue)}; COMMIT";
                    command.Connection = connection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                    connection.Close();
                }
            }
            return CheckTableColumnExists(tableName, columnName);
        }

        /// <summary>
        /// Tells the service that the move to the app data folder is complete. The result is the
        /// response's Success flag; a null response or any exception is logged and gives false.
        /// </summary>
        public static bool UpdateHasCompletedAppDataMigration()
        {
            bool hasUpdated = false;

            try
            {
                SaveHasMigratedToAppDataResponse response = null;
                SaveHasMigratedToAppDataRequest request = new SaveHasMigratedToAppDataRequest();
                ServiceClient.Call<ICalriRenService>(s => { response = s.SaveHasMigratedToAppData(request); });
                if (response is null)
                {
                    throw new Exception("Failed to save confirmation that the database has been migrated to AppData.");
                }

                hasUpdated = response.Success;
            }
            catch (Exception ex)
            {
                LoggingMediator.Log(ex, LogEventType.Error);
            }
            return hasUpdated;
        }
    }
}
