using CalriRen.Services.Contracts;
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
    }
}
