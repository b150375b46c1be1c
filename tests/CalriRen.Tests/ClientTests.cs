/*
 * Exercises the client service end to end: clients are saved, listed, fetched by ID or by patient
 * details, updated, given expiry and prescription dates and deleted, along with their notes and
 * devices. Each test builds ClientInformation values with NewClient, stores them through Save or
 * other service calls made via Call, and reads them back through the matching getters. The
 * constructor initialises the database before every test. Several tests rely on record IDs
 * starting at 1 and on lists coming back in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using Xunit;

namespace CalriRen.Tests
{
    public class ClientTests : TestRoot
    {
        /// <summary>
        /// xUnit builds a new instance per test, so this assertion runs before every Fact and makes
        /// each one fail early if the database cannot be initialised.
        /// </summary>
        public ClientTests() => Assert.True(Call(s => s.InitialiseDataBase(new InitialiseDataBaseRequest())).Success);

        /// <summary>
        /// The braces in the first name check that such text is stored and read back unchanged, as
        /// the assertion on "Ann {1}" shows.
        /// </summary>
        private static ClientInformation NewClient(string number, string last) =>
            new ClientInformation { PatientNumber = number, FirstName = "Ann {1}", LastName = last, City = "Leeds", Hours = 1, Minutes = 30 };

        private static SaveClientResponse Save(ClientInformation client) => Call(s => s.SaveClient(new SaveClientRequest { Client = client }));

        [Fact]
        public void ClientsAreSavedReadUpdatedExpiredAndDeleted()
        {
            var ann = NewClient("0001", "Smith");
            // One note and one device are attached before the first save, so the later GetClient
            // must return them with the client.
            ann.Notes.Add(new ClientNoteInformation { Note = "First visit", Edited = true });
            ann.Devices.Add(new ClientDeviceInformation { DeviceID = "D-100", DeviceName = "Unit {A}", Edited = true });
            Assert.True(Save(ann).Success);
            Assert.True(Save(NewClient("0002", "Jones")).Success);

            var list = Call(s => s.GetClients(new GetClientsRequest())).Clients;
            // The expected order, Smith then Jones, makes list[0] the first client saved, and its
            // ID drives the rest of this test.
            Assert.Equal(new[] { "Smith", "Jones" }, list.Select(c => c.LastName));
            var id = list[0].ID;

            var got = Call(s => s.GetClient(new GetClientRequest { ID = id })).Client;
            Assert.Equal("Ann {1}", got.FirstName);
            Assert.Equal("First visit", got.Notes.Single().Note);
            Assert.Equal("Unit {A}", got.Devices.Single().DeviceName);

            // DateCreated is today's short date string because the client was saved moments
            // earlier, and the lookup must return the second listed client.
            var byDetails = Call(s => s.GetClientByDetails(new GetClientByDetailsRequest { PatientNumber = "0002", LastName = "Jones", DateCreated = DateTime.Now.ToShortDateString() }));
            Assert.Equal(list[1].ID, byDetails.Client.ID);

            got.LastName = "Smyth";
            got.Notes.Clear();
            got.Devices.Clear();
            // Only the last name is asserted after this save, though the emptied note and device
            // lists are sent with it.
            Assert.True(Save(got).Success);
            Assert.Equal("Smyth", Call(s => s.GetClient(new GetClientRequest { ID = id })).Client.LastName);

            var expiry = new DateTime(2031, 5, 6);
            // Two routes set the expiry: SaveClientExpiration takes ClientID and SaveExpiration
            // takes ID. GetExpiration reads back each value, here 6 May 2031 and then one day
            // later.
            Assert.True(Call(s => s.SaveClientExpiration(new SaveClientExpirationRequest { ClientID = id, ExpirationDate = expiry })).Success);
            Assert.Equal(expiry, Call(s => s.GetExpiration(new GetExpirationRequest { ID = id })).ExpirationDate);
            Assert.True(Call(s => s.SaveExpiration(new SaveExpirationRequest { ID = id, ExpirationDate = expiry.AddDays(1) })).Success);
            Assert.Equal(expiry.AddDays(1), Call(s => s.GetExpiration(new GetExpirationRequest { ID = id })).ExpirationDate);
            // This call goes to a new CalriRenService directly rather than through Call, and the
            // date it saves comes back as the client's ScriptDate.
            Assert.True(new CalriRenService().SavePrescriptionDate(new SavePrescriptionDateRequest { ID = id, Date = expiry }).Success);
            Assert.Equal(expiry, Call(s => s.GetClient(new GetClientRequest { ID = id })).Client.ScriptDate);

            Assert.True(Call(s => s.DeleteClient(new DeleteClientRequest { ID = id })).Success);
            // After Ann is deleted only Jones remains, and Jones never had notes or devices, so
            // the empty lists show none of Ann's were left behind.
            Assert.Single(Call(s => s.GetClients(new GetClientsRequest())).Clients);
            Assert.Empty(Call(s => s.GetNotes(new GetNotesRequest())).Notes);
            Assert.Empty(Call(s => s.GetClientDevices(new GetClientDevicesRequest())).Devices);

            // ID 0 names no record, so both the expiry save and the delete report failure.
            Assert.False(Call(s => s.SaveExpiration(new SaveExpirationRequest { ID = 0 })).Success);
            Assert.False(Call(s => s.DeleteClient(new DeleteClientRequest { ID = 0 })).Success);
        }

        [Fact]
        public void PatientNumberMustBeUniqueAndNotBlankAndLastNameIsRequired()
        {
            Assert.True(Save(NewClient("0001", "Smith")).Success);
            // A duplicate patient number, a number made only of whitespace and an empty last name
            // each fail with a message containing the quoted text.
            Assert.Contains("already exists", Save(NewClient("0001", "Other")).FailureInformation);
            Assert.Contains("was blank", Save(NewClient(" ", "Other")).FailureInformation);
            Assert.Contains("Last Name", Save(NewClient("0003", "")).FailureInformation);

            var second = NewClient("0002", "Jones");
            Assert.True(Save(second).Success);
            var stored = Call(s => s.GetClients(new GetClientsRequest())).Clients.Single(c => c.LastName == "Jones");
            // Saving with Jones's ID but Smith's number 0001 fails, while keeping 0002 and
            // renaming succeeds, so the uniqueness check ignores the client's own record; the
            // count of 2 shows the save updated rather than inserted.
            Assert.False(Save(new ClientInformation { ID = stored.ID, PatientNumber = "0001", LastName = "Jones" }).Success);
            Assert.True(Save(new ClientInformation { ID = stored.ID, PatientNumber = "0002", LastName = "Jonas" }).Success);
            Assert.Equal(2, Call(s => s.GetClients(new GetClientsRequest())).Clients.Count);
        }

        [Fact]
        public void UpdatePatientClientReplacesTheClientAndItsPrograms()
        {
            // Both rounds send patient number 0009 with different IDs (1, then 2), and the second
            // round's data must end up on local record 1, replacing the first.
            for (var round = 0; round < 2; round++)
            {
                var prescription = new PrescriptionInformation { Client = NewClient("0009", "Patient" + round) };
                prescription.Client.ID = round + 1; // its ID in the practitioner's database, not the patient's
                prescription.Client.ScriptExpires = new DateTime(2030, 1, 1);
                prescription.Protocols.Add(ProtocolTests.ClientProgram(1, "Sleep" + round, 1));
                prescription.Protocols.Add(ProtocolTests.ClientProgram(1, "Calm" + round, 2));
                Assert.True(Call(s => s.UpdatePatientClient(new UpdatePatientClientRequest { Prescription = prescription })).Success);
            }

            var client = Call(s => s.GetClient(new GetClientRequest { ID = 1 })).Client;
            Assert.Equal("Patient1", client.LastName);
            var programs = Call(s => s.GetClientProtocolsByID(new GetClientProtocolsByIDRequest { ID = 1 })).Protocols;
            // Only the second round's programs remain, in the order they were added, so Sleep0 and
            // Calm0 were replaced rather than kept.
            Assert.Equal(new[] { "Sleep1", "Calm1" }, programs.Select(p => p.ProtocolName));
            Assert.All(programs, p => Assert.Equal(2, p.Frequencies.Count));
            // A request with no Prescription is rejected.
            Assert.False(Call(s => s.UpdatePatientClient(new UpdatePatientClientRequest())).Success);
        }

        [Fact]
        public void ClientDevicesAreSavedFoundUpdatedAndDeleted()
        {
            Assert.True(Save(NewClient("0001", "Smith")).Success);
            // ClientID 1 refers to Smith, the first client saved after initialisation.
            var devices = new List<ClientDeviceInformation>
            {
                new ClientDeviceInformation { ClientID = 1, DeviceID = "D-1", DeviceName = "Home" },
                new ClientDeviceInformation { ClientID = 1, DeviceID = "D-2", DeviceName = "Travel" }
            };
            Assert.True(Call(s => s.SaveClientDevices(new SaveClientDevicesRequest { Devices = devices })).Success);

            var byClient = Call(s => s.GetClientDevicesByClientID(new GetClientDevicesByClientIDRequest { ClientID = 1 })).Devices;
            // A client's devices come back in the order they were saved.
            Assert.Equal(new[] { "D-1", "D-2" }, byClient.Select(d => d.DeviceID));
            var second = Call(s => s.GetClientDeviceByDeviceID(new GetClientDeviceByDeviceIDRequest { DeviceID = "D-2" })).Device;
            Assert.Equal("Travel", second.DeviceName);

            second.DeviceName = "Spare {2}";
            // The collection initializer adds to the request's existing Devices list rather than
            // replacing it. Sending the device with its stored ID updates its name, which
            // GetClientDevice confirms.
            Assert.True(Call(s => s.SaveClientDevices(new SaveClientDevicesRequest { Devices = { second } })).Success);
            Assert.Equal("Spare {2}", Call(s => s.GetClientDevice(new GetClientDeviceRequest { ID = second.ID })).Device.DeviceName);

            // Deleting D-1 by its ID leaves D-2 as the only device.
            Assert.True(Call(s => s.DeleteClientDevice(new DeleteClientDeviceRequest { ID = byClient[0].ID })).Success);
            Assert.Equal("D-2", Call(s => s.GetClientDevices(new GetClientDevicesRequest())).Devices.Single().DeviceID);

            // Unknown keys fail: ID 0 on delete, and a device ID that was never saved on lookup.
            Assert.False(Call(s => s.DeleteClientDevice(new DeleteClientDeviceRequest { ID = 0 })).Success);
            Assert.False(Call(s => s.GetClientDeviceByDeviceID(new GetClientDeviceByDeviceIDRequest { DeviceID = "nope" })).Success);
        }

        [Fact]
        public void ClientNotesAreSavedAndReadPerClient()
        {
            Assert.True(Save(NewClient("0001", "Smith")).Success);
            Assert.True(Save(NewClient("0002", "Jones")).Success);
            // One note goes to client 1 and two to client 2, and only the last one has an explicit
            // DateCreated.
            var notes = new List<ClientNoteInformation>
            {
                new ClientNoteInformation { ClientID = 1, Note = "Likes {mornings}" },
                new ClientNoteInformation { ClientID = 2, Note = "Second" },
                new ClientNoteInformation { ClientID = 2, Note = "Third", DateCreated = new DateTime(2020, 2, 3) }
            };
            Assert.True(Call(s => s.SaveClientNotes(new SaveClientNoteRequest { Notes = notes })).Success);

            Assert.Equal(3, Call(s => s.GetNotes(new GetNotesRequest())).Notes.Count);
            var jones = Call(s => s.GetClientNotes(new GetClientNotesRequest { ClientID = 2 })).Notes;
            Assert.Equal(new[] { "Second", "Third" }, jones.Select(n => n.Note));
            // Only the date part of the given DateCreated is compared, so the stored time of day
            // does not matter.
            Assert.Equal(new DateTime(2020, 2, 3), jones[1].DateCreated.Value.Date);
            // Note ID 1 is the first note in the saved list.
            Assert.Equal("Likes {mornings}", Call(s => s.GetNote(new GetNoteRequest { ID = 1 })).Note.Note);

            // A request with no notes fails, as does reading a note ID that was never created.
            Assert.False(Call(s => s.SaveClientNotes(new SaveClientNoteRequest())).Success);
            Assert.False(Call(s => s.GetNote(new GetNoteRequest { ID = 99 })).Success);
        }
    }
}
