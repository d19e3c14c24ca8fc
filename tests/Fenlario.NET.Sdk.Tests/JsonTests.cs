using System.Text.Json;
using CallControlSupport;
using Xunit;

namespace Fenlario.NET.Sdk.Tests;

public class JsonTests
{
    [Fact]
    public void JsonElementOfAnyKindBecomesAJsonValue()
    {
        Assert.Equal(System.Json.JsonType.String, JsonDocument.Parse("\"abc\"").RootElement.ToJsonValue().JsonType);
        Assert.Equal("true", JsonDocument.Parse("true").RootElement.ToJsonValue().ToString());
    }
}
