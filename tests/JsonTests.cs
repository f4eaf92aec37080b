using Xunit;

namespace Cloud.Public.Tests
{
    public class JsonTests
    {
        [Fact]
        public void Smoke()
        {
            var o = JsonHelper.JsonToDbObject("{\"a\":1,\"b\":\"x\"}");
            Assert.Equal(1, o.GetInt32("a"));
            Assert.Equal("x", ConfigHelper.GetValue("Probe"));
        }
    }
}
