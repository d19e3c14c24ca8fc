using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using static Fenlario.NET.Sdk.ToolsAndHelpers.ErrorType;
using JV = System.Json.JsonValue;

namespace CallControlSupport;

/// <summary>
/// commonly used extension methods applied on top of exiting .NET classes
/// </summary>
static class JsonExtensions
{
    #region System.Json

    /// <summary>
    /// An empty expected list always throws, because nothing can match.
    /// </summary>
    public static void EnsureJsonType(this JV json, params System.Json.JsonType[] expected)
    {
        if (!expected.Contains(json.JsonType))
            throw new FenlarioException(
                $"Wrong JSON value type. Any of {string.Join(", ", expected)} expected, got {json.JsonType}",
                SdkUsageError);
    }

    /// <summary>
    ///     Converts from JsonElement to JsonValue
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static JV ToJsonValue(this JsonElement value)
    {
        // This converts by reparsing the element's raw JSON text.
        return JV.Parse(value.GetRawText());
    }

    public static JsonElement ToJsonElement(this JV value)
    {
        // The document is not disposed, because disposing it would invalidate the returned
        // RootElement.
        return JsonDocument.Parse(value.ToString()).RootElement;
    }

    #endregion System.Json
}

/// <summary>
/// Parsing accepts trailing commas and comments. Output is indented and contains no comments.
/// </summary>
static class JsonCanonicalizer
{
    public static readonly JsonSerializerOptions SerializerOptions = new()
    {
        // Enable pretty-printing with two-space indentation
        WriteIndented = true,

        // Cater for what might be an occasional typo in the config file,
        // since this app is entirely self-contained.
        AllowTrailingCommas = true,

        // Skip comments
        ReadCommentHandling = JsonCommentHandling.Skip
    };

    /// <summary>
    /// JsonDocument options used when parsing both schema and instance
    /// </summary>
    public static readonly JsonDocumentOptions ParseOptions = new()
    {
        // couple with a different custom serializer options than the one for export 
        AllowTrailingCommas = true,
        CommentHandling = JsonCommentHandling.Skip
    };

    /// <returns>As pretty-printed JSON as possible.</returns>
    public static async Task<string> CanonicalizeAsync(Stream input)
    {
        // do *not* use a StreamReader with input.ReadToEnd() and the JsonNode class.
        // It will change whitespaces.
        var generic = await JsonDocument.ParseAsync(input, options: ParseOptions);
        // Serializing the parsed document rewrites all whitespace with two-space indentation.
        // Comments were already dropped during parsing.
        return JsonSerializer.Serialize(generic, SerializerOptions);
    }

    public static async Task<string> CanonicalizeFileAsync(string path)
    {
        // CanonicalizeAsync reads from the reader's underlying file stream directly.
        using var reader = new StreamReader(path);

        return await CanonicalizeAsync(reader.BaseStream);
    }
}
