/*
 * Hosts three service implementations in-process and points database and logs at an emptied temp
 * folder. It then makes one ServiceClient.Call that initialises the database, saves a client and a
 * two-pair protocol, and prints what GetClients and GetProtocolsList return. Registrations and
 * RootPath come first so the calls in the lambda reach these local hosts and the temp database.
 */
using System;
using System.IO;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using CODE.Framework.Services.Client;

// Host the three services in-process, as both apps do at start.
ServiceGardenLocal.AddServiceHost(typeof(CalriRenService), typeof(ICalriRenService));
ServiceGardenLocal.AddServiceHost(typeof(ReportService), typeof(IReportService));
ServiceGardenLocal.AddServiceHost(typeof(ProtocolImportExportService), typeof(IProtocolImportExportService));

// A fresh data folder (database and logs) under the temp folder, never the user's own.
DatabaseUtilities.RootPath = Path.Combine(Path.GetTempPath(), "calriren-example");
// The recursive delete removes data left by an earlier run; the Exists check matters because
// Directory.Delete throws on a missing folder.
if (Directory.Exists(DatabaseUtilities.RootPath)) Directory.Delete(DatabaseUtilities.RootPath, true);

ServiceClient.Call<ICalriRenService>(s =>
{
    Console.WriteLine($"Database initialised: {s.InitialiseDataBase(new InitialiseDataBaseRequest()).Success}");

    // The nested initializer sets properties on the Client object the request already holds
    // instead of assigning a new one.
    var client = new SaveClientRequest { Client = { PatientNumber = "0001", FirstName = "Ann", LastName = "Smith", City = "Leeds" } };
    Console.WriteLine($"Client saved: {s.SaveClient(client).Success}");

    var protocol = new SaveProtocolRequest { Protocol = { ProtocolName = "Relax", ProtocolFullName = "Relaxation" } };
    // Two pairs: seq 1 gives Frequency1 2.5, seq 2 gives 5.0, and the other values are the same
    // for both.
    for (var seq = 1; seq <= 2; seq++)
        protocol.Protocol.FrequencyPairs.Add(new FrequencyPairInformation { Sequence = seq, Frequency1 = 2.5m * seq, Frequency2 = 10, Current = 100, Duration = 5, Edited = true });
    Console.WriteLine($"Protocol saved: {s.SaveProtocol(protocol).Success}");

    foreach (var c in s.GetClients(new GetClientsRequest()).Clients)
        Console.WriteLine($"Client {c.ID}: #{c.PatientNumber} {c.FirstName} {c.LastName}");
    foreach (var p in s.GetProtocolsList(new GetProtocolsListRequest()).Protocols)
    {
        Console.WriteLine($"Protocol {p.ProtocolCode} {p.ProtocolName} ({p.ProtocolFullName}), {Utilities.HourMinuteFormat(Utilities.GetProtocolDuration(p))}");
        foreach (var fp in p.FrequencyPairs)
            Console.WriteLine($"  pair {fp.Sequence}: frequencies {fp.Frequency1}/{fp.Frequency2}, current {fp.Current}, {fp.Duration} min, {fp.Waveshape}, {fp.Polarity}");
    }
});
