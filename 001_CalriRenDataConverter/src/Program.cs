/*
 * Takes a DBC file path and a SQLite database file path from the command line, stops with a
 * message if either is missing, then runs the converter on the DBC file, importing clients and
 * protocols but not the profile.
 */
using System.IO;
using CalriRen.DataConverter;

namespace CalriRen.DataConverter
{
    class Program
    {
        static void Main(string[] args)
        {
            DataConverter converter = new DataConverter();

            // Both paths are required and must exist; otherwise nothing is converted.
            if (args.Length < 2) { System.Console.WriteLine("Data Converter requires 2 arguments: DBC file Path and SQL Lite Database file path!"); return; }
            var dbcPath = args[0];
            if(!File.Exists(dbcPath)) { System.Console.WriteLine("DBC file not found!"); return; }

            var sqlDatabasePath = args[1];

            if (!File.Exists(sqlDatabasePath)) { System.Console.WriteLine("Sql Lite database file not found!"); return; }

            converter.ConvertData(new DataConverterParameters()
            {
                foxProDatbaseLocation = dbcPath,
                importClients = true,
                importProfile = false,
                importProtocols = true
            });

            System.Console.WriteLine("Done");
            // Waits for a key press so the output stays readable before the console closes.
            System.Console.ReadKey();
        }
    }
}
