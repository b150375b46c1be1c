/*
 * Checks three things: ICalriRenService answers a ping through the hosted service, a JSON
 * ProfileInformation without Office is rejected, and GetCultureCode gives "en-US" when four
 * threads ask at once right after its lookup table is cleared.
 */
using System;
using System.Linq;
using System.Threading;
using CalriRen.Services.Contracts;
using CODE.Framework.Core.Utilities;
using Xunit;

namespace CalriRen.Tests
{
    public class ServiceTests : TestRoot
    {
        [Fact]
        public void PingServiceAnswersThroughTheHostedService()
        {
            Assert.True(Call(s => s.PingService(new BaseRequest())).Success);
        }

        [Fact]
        public void ProfileSentAsJsonMustCarryItsRequiredMembers()
        {
            var json = JsonHelper.SerializeToRestJson(new ProfileInformation { ID = 1, Office = "Main" });
            Assert.Equal("Main", JsonHelper.DeserializeFromRestJson<ProfileInformation>(json).Office);
            // The Replace removes the member together with its comma, so the JSON stays
            // well-formed and the throw comes from the missing member.
            Assert.ThrowsAny<Exception>(() => JsonHelper.DeserializeFromRestJson<ProfileInformation>(json.Replace("\"Office\":\"Main\",", "")));
        }

        [Fact]
        public void CultureCodesAreRightWhenThreadsAskWhileTheTableIsEmpty()
        {
            // The race shows only sometimes, so it is run 200 times.
            for (var round = 0; round < 200; round++)
            {
                ContractUtilities.CulturesLookup.Clear();
                // The barrier releases all four threads together right after Clear, so each finds
                // the table empty.
                using var start = new Barrier(4);
                var codes = new string[4];
                var errors = new Exception[4];
                var threads = Enumerable.Range(0, 4).Select(i => new Thread(() =>
                {
                    start.SignalAndWait();
                    // Exceptions are stored rather than thrown, because a failure on a worker
                    // thread would not fail the test.
                    try { codes[i] = ContractUtilities.GetCultureCode(Cultures.English_UnitedStates); } catch (Exception ex) { errors[i] = ex; }
                })).ToList();
                threads.ForEach(t => t.Start());
                threads.ForEach(t => t.Join());
                Assert.All(errors, Assert.Null);
                Assert.All(codes, c => Assert.Equal("en-US", c));
            }
        }
    }
}
