using System.IO;
using CalriRen.Services.Contracts;
using CalriRen.Services.Implementation;
using Xunit;

namespace CalriRen.Tests
{
    public class DatabaseTests : TestRoot
    {
        [Fact]
        public void InitialiseDataBaseCreatesThenFindsThePractitionerDatabase()
        {
            var first = Call(s => s.InitialiseDataBase(new InitialiseDataBaseRequest()));
            Assert.True(first.Initialised && first.New);
            var second = Call(s => s.InitialiseDataBase(new InitialiseDataBaseRequest()));
            Assert.True(second.Initialised);
            Assert.False(second.New);
            Assert.Equal(6, Call(s => s.GetDatabaseDetails(new GetDatabaseDetailsRequest())).DatabaseDetails.Version);
        }

        [Fact]
        public void InitialiseClientDataBaseCreatesTheClientDatabaseOnEveryStart()
        {
            Assert.True(Call(s => s.InitialiseClientDataBase(new InitialiseClientDataBaseRequest())).New);
            Assert.True(Call(s => s.InitialiseClientDataBase(new InitialiseClientDataBaseRequest())).New);
        }
    }
}
