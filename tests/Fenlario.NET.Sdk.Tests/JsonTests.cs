/*
 * Checks two JSON helpers: converting a System.Text.Json element to a System.Json value, and
 * SingleOrArrayConverter writing an array of arrays as nested JSON arrays.
 */
using System.Text.Json;
using CallControlSupport;
using Fenlario.NET.Sdk.Comm;
using Newtonsoft.Json;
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

    [Fact]
    public void ArrayOfObjectsIsWrittenAsAnArrayOfObjects()
    {
        var text = new StringWriter();
        // Newtonsoft's writer defaults to no indentation, so the expected text has no whitespace.
        new SingleOrArrayConverter<int[]>().WriteJson(new JsonTextWriter(text), new[] { new[] { 1 }, new[] { 2, 3 } }, Newtonsoft.Json.JsonSerializer.CreateDefault());

        Assert.Equal("[[1],[2,3]]", text.ToString());
    }
}
