/*
 * Exercises the protocol service end to end: protocol-bank saves and deletes, single and batch
 * frequency-pair saves, client programs with their pairs, and the static validation and naming
 * helpers on Utilities. Every service request goes through the inherited Call helper with a
 * lambda. The constructor initialises the database, so each fact starts after a successful
 * initialisation. Pair and ClientProgram build records that save successfully, and the facts then
 * edit or break them to reach each failure path.
 */
using System.Collections.Generic;
using System.Linq;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using Xunit;

namespace CalriRen.Tests
{
    public class ProtocolTests : TestRoot
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so this assertion runs before every fact. A
        /// failed initialisation stops the fact here rather than in a later assertion.
        /// </summary>
        public ProtocolTests() => Assert.True(Call(s => s.InitialiseDataBase(new InitialiseDataBaseRequest())).Success);

        /// <summary>
        /// Frequency1 grows with the sequence, so Pair(5) carries 52.5, the value checked after a
        /// round trip. ProtocolID stays -1 when no owner is passed, as in the SaveProtocol helper
        /// below.
        /// </summary>
        private static FrequencyPairInformation Pair(int seq, int protocolID = -1) =>
            new FrequencyPairInformation { ProtocolID = protocolID, Sequence = seq, Frequency1 = 10.5m * seq, Frequency2 = 20, Current = 100, Duration = 5, Waveshape = WaveShape.Pulse, Polarity = Polarity.Alternating, Edited = true };

        /// <summary>
        /// Gives each program two client pairs with sequences 1 and 2, both marked Edited, under
        /// the given client ID.
        /// </summary>
        internal static ClientProtocolInformation ClientProgram(int clientID, string name, int seq) => new ClientProtocolInformation
        {
            ClientID = clientID, ProtocolName = name, Sequence = seq, Edited = true,
            Frequencies = Enumerable.Range(1, 2).Select(i => new ClientFrequencyPairInformation { ClientID = clientID, Sequence = i, Frequency1 = 1.5m, Frequency2 = 2, Current = 50, Duration = 3, Waveshape = WaveShape.Mild, Edited = true }).ToList()
        };

        /// <summary>
        /// Saves a new protocol with pairs 1 and 2 and returns the raw response, so callers can
        /// check either Success or FailureInformation.
        /// </summary>
        private static SaveProtocolResponse SaveProtocol(string name, bool standard = false) => Call(s => s.SaveProtocol(new SaveProtocolRequest
        {
            Protocol = new ProtocolInformation { ProtocolName = name, ProtocolFullName = name + " full", IsStandard = standard, FrequencyPairs = { Pair(1), Pair(2) } }
        }));

        [Fact]
        public void ProtocolBankSavesListsEditsAndDeletesProtocols()
        {
            // Codes are handed out in save order: Relax gets 0001, the braced name 0002 and the
            // standard protocol 0003, as asserted below.
            var first = SaveProtocol("Relax");
            Assert.True(first.Success);
            Assert.True(SaveProtocol("Sleep {deep}").Success);
            Assert.True(SaveProtocol("Std", true).Success);
            // A second save under an existing name is refused with a message instead of creating a
            // duplicate.
            Assert.Contains("Name already exists", SaveProtocol("Relax").FailureInformation);

            var relax = Call(s => s.GetProtocol(new GetProtocolRequest { ID = first.Id })).Protocol;
            Assert.Equal("0001", relax.ProtocolCode);
            Assert.Equal(new[] { 1, 2 }, relax.FrequencyPairs.Select(p => p.Sequence).OrderBy(x => x));
            var list = Call(s => s.GetProtocolsList(new GetProtocolsListRequest())).Protocols;
            Assert.Equal(new[] { "0001", "0002", "0003" }, list.Select(p => p.ProtocolCode));
            Assert.Equal("Sleep {deep}", list[1].ProtocolName);
            Assert.All(Call(s => s.GetProtocolsListWithFrequencies(new GetProtocolsListWithFrequenciesRequest())).Protocols, p => Assert.Equal(2, p.FrequencyPairs.Count));
            Assert.Equal("Std", Call(s => s.GetStandardProtocols(new GetStandardProtocolsRequest { IncludeFrequencyPairs = true })).Protocols.Single().ProtocolName);
            // The created date is passed as text in the current culture's short date form.
            Assert.Equal(relax.ID, Call(s => s.GetProtocolByDetails(new GetProtocolByDetailsRequest { ProtocolCode = "0001", ProtocolName = "Relax", DateCreated = relax.DateCreated.ToShortDateString() })).Protocol.ID);

            // One stored pair is flagged Deleted and a third is added, so the saved protocol
            // should hold 2 - 1 + 1 = 2 pairs.
            relax.ProtocolName = "Rest";
            relax.FrequencyPairs[0].Deleted = true;
            relax.FrequencyPairs.Add(Pair(3));
            Assert.True(Call(s => s.SaveProtocol(new SaveProtocolRequest { Protocol = relax })).Success);
            var edited = Call(s => s.GetProtocol(new GetProtocolRequest { ID = relax.ID })).Protocol;
            Assert.Equal("Rest", edited.ProtocolName);
            Assert.Equal(2, edited.FrequencyPairs.Count);

            Assert.True(Call(s => s.DeleteProtocol(new DeleteProtocolRequest { ID = relax.ID })).Success);
            // The batch names Std and Sleep, in that order. Std is still listed afterwards with
            // its two pairs, so the test expects the batch delete to leave the standard protocol
            // in place.
            Assert.True(Call(s => s.DeleteProtocols(new DeleteProtocolsRequest { Protocols = list.Skip(1).Reverse().ToList() })).Success);
            Assert.Equal("Std", Call(s => s.GetProtocolsList(new GetProtocolsListRequest())).Protocols.Single().ProtocolName);
            Assert.Equal(2, Call(s => s.GetFrequencyPairs(new GetFrequencyPairsRequest())).FrequencyPairs.Count);
            // ClearProtocols does remove the standard protocol. A delete by ID 0 is reported as a
            // failure.
            Assert.True(Call(s => s.ClearProtocols(new ClearProtocolsRequest())).Success);
            Assert.Empty(Call(s => s.GetProtocolsList(new GetProtocolsListRequest())).Protocols);
            Assert.False(Call(s => s.DeleteProtocol(new DeleteProtocolRequest { ID = 0 })).Success);
        }

        [Fact]
        public void FrequencyPairsAreSavedReadAndDeletedByProtocol()
        {
            // The new protocol already has pairs 1 and 2, so the pairs saved here take sequences 3
            // to 5.
            var id = SaveProtocol("Relax").Id;
            Assert.True(Call(s => s.SaveFrequencyPair(new SaveFrequencyPairRequest { FrequencyPair = Pair(3, id) })).Success);
            var braced = Pair(4, id);
            // Braces in Ctop must be stored and read back unchanged.
            braced.Ctop = "Top {1}";
            Assert.True(Call(s => s.SaveFrequencyPairs(new SaveFrequencyPairsRequest { FrequencyPairs = { braced, Pair(5, id) } })).Success);
            var pairs = Call(s => s.GetFrequencyPairsByProtocolID(new GetFrequencyPairsByProtocolIDRequest { ProtocolID = id })).FrequencyPairs;
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, pairs.Select(p => p.Sequence));
            Assert.Equal("Top {1}", pairs[3].Ctop);
            Assert.Equal(52.5m, pairs[4].Frequency1);
            // The single-pair lookup by protocol returns sequence 1, the first of the five.
            Assert.Equal(1, Call(s => s.GetFrequencyPairByProtocolID(new GetFrequencyPairByProtocolIDRequest { ProtocolID = id })).FrequencyPair.Sequence);

            // Saving a stored pair updates it in place; a Current of 720 is accepted and read back
            // by its ID.
            pairs[4].Current = 720;
            Assert.True(Call(s => s.SaveFrequencyPair(new SaveFrequencyPairRequest { FrequencyPair = pairs[4] })).Success);
            Assert.Equal(720, Call(s => s.GetFrequencyPair(new GetFrequencyPairRequest { ID = pairs[4].ID })).FrequencyPair.Current);
            pairs[4].Current = 5;
            // A Current of 5 fails the lower bound of 10, and the message is prefixed with the
            // pair's sequence.
            Assert.Equal("SEQ: 5 (Current is fewer than 10).", Call(s => s.SaveFrequencyPairs(new SaveFrequencyPairsRequest { FrequencyPairs = { pairs[4] } })).FailureInformation);
            // A blank pair next to a valid one makes the whole batch fail.
            Assert.False(Call(s => s.SaveFrequencyPairs(new SaveFrequencyPairsRequest { FrequencyPairs = { new FrequencyPairInformation { ProtocolID = id, Sequence = 6 }, pairs[3] } })).Success);

            Assert.True(Call(s => s.DeleteFrequencyPair(new DeleteFrequencyPairRequest { ID = pairs[0].ID })).Success);
            // GetFrequencyPairs spans all protocols. Only one protocol exists here, so 5 - 1 = 4
            // pairs remain after the single delete.
            Assert.Equal(4, Call(s => s.GetFrequencyPairs(new GetFrequencyPairsRequest())).FrequencyPairs.Count);
            Assert.True(Call(s => s.DeleteFrequencyPairsByProtocolID(new DeleteFrequencyPairsByProtocolIDRequest { ID = id })).Success);
            Assert.Empty(Call(s => s.GetFrequencyPairs(new GetFrequencyPairsRequest())).FrequencyPairs);
            // Deleting by ID 0 is a failure, not a silent success.
            Assert.False(Call(s => s.DeleteFrequencyPair(new DeleteFrequencyPairRequest { ID = 0 })).Success);
        }

        [Fact]
        public void ClientProgramsAndTheirPairsAreSavedReadImportedAndCleared()
        {
            // The first client saved is used as ID 1 in every request below.
            Assert.True(Call(s => s.SaveClient(new SaveClientRequest { Client = { PatientNumber = "0001", LastName = "Smith" } })).Success);
            var programs = new List<ClientProtocolInformation> { ClientProgram(1, "Relax", 1), ClientProgram(1, "Sleep", 2) };
            // Braces in a client pair's Ctop must survive the batch save; the stored copy is
            // checked below.
            programs[0].Frequencies[0].Ctop = "Top {1}";
            Assert.True(Call(s => s.SaveClientProtocols(new SaveClientProtocolsRequest { ClientID = 1, Protocols = programs })).Success);

            var saved = Call(s => s.GetClientProtocolsByID(new GetClientProtocolsByIDRequest { ID = 1 })).Protocols;
            Assert.Equal(new[] { "Relax", "Sleep" }, saved.Select(p => p.ProtocolName));
            Assert.Equal(2, saved[1].Frequencies.Count);
            Assert.Equal("Sleep", Call(s => s.GetClientProtocol(new GetClientProtocolRequest { ID = saved[1].ID })).Protocol.ProtocolName);

            var pair = saved[0].Frequencies[0];
            pair.Duration = 9;
            Assert.True(Call(s => s.SaveClientFrequencyPair(new SaveClientFrequencyPairRequest { FrequencyPair = pair })).Success);
            var stored = Call(s => s.GetClientFrequencyPair(new GetClientFrequencyPairRequest { ID = pair.ID })).FrequencyPair;
            // The new Duration is saved while the Ctop from the batch save is kept.
            Assert.Equal((9, "Top {1}"), (stored.Duration, stored.Ctop));
            // A pair with ClientID -1 fails the batch save. In the next request, a blank pair
            // beside a valid one fails the batch as well.
            pair.ClientID = -1;
            Assert.False(Call(s => s.SaveClientFrequencyPairs(new SaveClientFrequencyPairsRequest { FrequencyPairs = { pair } })).Success);
            Assert.False(Call(s => s.SaveClientFrequencyPairs(new SaveClientFrequencyPairsRequest { FrequencyPairs = { new ClientFrequencyPairInformation { ClientID = 1, ProtocolID = saved[1].ID }, saved[1].Frequencies[1] } })).Success);
            Assert.True(Call(s => s.DeleteClientFrequencyPair(new DeleteClientFrequencyPairRequest { ID = pair.ID })).Success);
            Assert.Single(Call(s => s.GetClientFrequencyPairsByProtocolID(new GetClientFrequencyPairsByProtocolIDRequest { ProtocolID = saved[0].ID })).FrequencyPairs);

            // Editing a pair inside a program and saving the program stores the pair's new
            // Duration.
            saved[1].Frequencies[0].Duration = 7;
            saved[1].Frequencies[0].Edited = true;
            Assert.True(Call(s => s.SaveClientProtocol(new SaveClientProtocolRequest { Protocol = saved[1] })).Success);
            Assert.Equal(7, Call(s => s.GetClientFrequencyPair(new GetClientFrequencyPairRequest { ID = saved[1].Frequencies[0].ID })).FrequencyPair.Duration);

            saved[0].ProtocolName = "Calm";
            saved[0].Edited = true;
            Assert.True(Call(s => s.SaveClientProtocol(new SaveClientProtocolRequest { Protocol = saved[0] })).Success);
            // After Relax is renamed Calm and Sleep is deleted, Calm is the only client program
            // left.
            Assert.True(Call(s => s.DeleteClientProtocol(new DeleteClientProtocolRequest { ID = saved[1].ID })).Success);
            Assert.Equal("Calm", Call(s => s.GetClientProtocols(new GetClientProtocolsRequest())).Protocols.Single().ProtocolName);
            // Sleep's ID no longer exists, so saving it again as an edit fails.
            saved[1].Edited = true;
            Assert.False(Call(s => s.SaveClientProtocols(new SaveClientProtocolsRequest { ClientID = 1, Protocols = { saved[1] } })).Success);

            // Import adds to the client's existing programs: one left plus two imported gives 3.
            Assert.True(Call(s => s.ImportProtocols(new SaveClientProtocolsRequest { ClientID = 1, Protocols = { ClientProgram(1, "Focus", 2), ClientProgram(1, "Wake", 3) } })).Success);
            Assert.Equal(3, Call(s => s.GetClientProtocolsByID(new GetClientProtocolsByIDRequest { ID = 1 })).Protocols.Count);
            // An import with no programs fails.
            Assert.False(Call(s => s.ImportProtocols(new SaveClientProtocolsRequest { ClientID = 1 })).Success);

            Assert.True(Call(s => s.ClearClientProtocols(new ClearClientProtocolsRequest { ClientID = 1 })).Success);
            Assert.Empty(Call(s => s.GetClientProtocols(new GetClientProtocolsRequest())).Protocols);
            // Clearing without a ClientID fails.
            Assert.False(Call(s => s.ClearClientProtocols(new ClearClientProtocolsRequest())).Success);
        }

        [Fact]
        public void PairRulesSequenceCheckAndProtocolNameRules()
        {
            // ValidFrequencyPair returns a pair whose Key is the verdict and whose Value is the
            // message.
            Assert.True(Utilities.ValidFrequencyPair(Pair(1)).Key);
            Assert.Equal("SEQ: 2 (Frequency1 is greater than 999).", Utilities.ValidFrequencyPair(new FrequencyPairInformation { Sequence = 2, Frequency1 = 1000, Frequency2 = 1, Current = 10, Duration = 1 }).Value);
            // The message names Duration only, so Frequency2 at 999 and Current at 720 are not
            // reported.
            Assert.Equal("SEQ: 3 (Duration is greater than 999).", Utilities.ValidFrequencyPair(new FrequencyPairInformation { Sequence = 3, Frequency1 = 1, Frequency2 = 999, Current = 720, Duration = 1000 }).Value);
            // A client pair with its IDs and sequence left unset is rejected.
            Assert.False(Utilities.ValidClientFrequencyPair(new ClientFrequencyPairInformation { Frequency1 = 1, Frequency2 = 1, Current = 10, Duration = 1 }).Key);

            // Order in the list doesn't matter, so 2,1 passes. The run 2,3 is rejected although it
            // is consecutive, so the run is expected to begin at 1.
            Assert.Equal(string.Empty, Utilities.SequenceCheck(new List<FrequencyPairInformation> { Pair(2), Pair(1) }));
            Assert.Equal("Frequency Pairs out of sequence", Utilities.SequenceCheck(new List<FrequencyPairInformation> { Pair(2), Pair(3) }));
            // A null list yields a message instead of throwing.
            Assert.Equal("No associated Client Frequency Pairs", Utilities.SequenceCheck((List<ClientFrequencyPairInformation>)null));

            // Angle brackets and whitespace-only names are both invalid.
            Assert.False(Utilities.ValidProtocolName("Bad <name>"));
            Assert.False(Utilities.ValidProtocolName(" "));
            // ValidProtocol reports an empty code together with the name, and an empty name
            // together with the code.
            Assert.Equal("Protocol Code was empty (Name: X).", Utilities.ValidProtocol(new ProtocolInformation { ProtocolName = "X" }).Value);
            Assert.Equal("Protocol (Code: 0007) Name was empty.", Utilities.ValidProtocol(new ProtocolInformation { ProtocolCode = "0007" }).Value);

            // With Relax#1 in the bank, the next free suffix for Relax is 2.
            Assert.True(SaveProtocol("Relax#1").Success);
            Assert.Equal("Relax#2", Utilities.UniqueProtocolName("Relax"));
            // Step2 comes back as Step#3: the trailing 2 is dropped and the suffix is one above
            // it.
            Assert.Equal("Step#3", Utilities.UniqueProtocolName("Step2"));
            // Long names are cut to 13 characters before the suffix, so the result here is 15
            // characters long.
            Assert.Equal("ABCDEFGHIJKLM#1", Utilities.UniqueProtocolName("ABCDEFGHIJKLMNOP"));
            // Names in the passed client list count too, compared without regard to case, so
            // relax#2 there pushes the result to Relax#3.
            Assert.Equal("Relax#3", Utilities.UniqueProtocolName("Relax", new List<ClientProtocolInformation> { new ClientProtocolInformation { ProtocolName = "relax#2" } }));
        }
    }
}
