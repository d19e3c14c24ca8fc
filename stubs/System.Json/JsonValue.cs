// Stand-in for System.Json, which no package registry serves. It holds only the members that
// Fenlario.NET.Sdk calls (JsonValue.Parse, JsonValue.JsonType, ToString and the JsonType enum)
// and hands the parsing on to System.Text.Json.
using System.Text.Json;

namespace System.Json;

public enum JsonType
{
    String,
    Number,
    Object,
    Array,
    Boolean
}

public class JsonValue
{
    private readonly JsonElement element;

    private JsonValue(JsonElement element) => this.element = element;

    public JsonType JsonType => element.ValueKind switch
    {
        JsonValueKind.String => JsonType.String,
        JsonValueKind.Number => JsonType.Number,
        JsonValueKind.Object => JsonType.Object,
        JsonValueKind.Array => JsonType.Array,
        _ => JsonType.Boolean
    };

    /// <summary>
    /// The JSON literal null gives null, as it does in System.Json.
    /// </summary>
    public static JsonValue? Parse(string jsonString)
    {
        using var document = JsonDocument.Parse(jsonString);
        var root = document.RootElement;
        return root.ValueKind == JsonValueKind.Null ? null : new JsonValue(root.Clone());
    }

    public override string ToString() => element.GetRawText();
}
