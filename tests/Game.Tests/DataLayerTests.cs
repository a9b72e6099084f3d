using DorvaDex.Data;
using Xunit;

public class DataLayerTests
{
    [Fact]
    public void ServerReplyResultMessagesAndCredentials()
    {
        ServiceBasicData ok = new ServiceBasicData(new JSONObject("{\"time\":\"1700000000\",\"version\":\"1.2\"}"));
        Assert.True(ok.Result);
        Assert.Equal("1.2", ok.Version);
        Assert.Equal(string.Empty, ok.ResultMessage);

        ServiceBasicData failed = new ServiceBasicData(new JSONObject("{\"result\":false,\"result_message\":[\"Not enough gold\",\"not_enough_gold\"]}"));
        Assert.False(failed.Result);
        Assert.Equal("Not enough gold", failed.ResultMessage);
        Assert.Equal("abc", new ServiceBasicData(new JSONObject("{\"result_message\":[\"a\",\"b\",\"c\"]}")).ResultMessage);

        ServiceBasicData refused = new ServiceBasicData(new JSONObject("{\"result\":false,\"invalid_credentials\":1,\"version\":\"1.2\"}"));
        Assert.False(refused.Result);
        Assert.Equal("INVALID CREDENTIALS", refused.Version);
    }
}
