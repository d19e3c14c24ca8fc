using System.Text.Json;
using Json.Pointer;

namespace CallControlSupport;

/// <summary>
/// Provides Extensions to a <see cref="JsonElement"/> (The configuration) to read its type name (discriminator)
/// </summary>
static class TypeNameExtensions
{
    /// <summary>
    /// Extract a JsonElement const value using the corresponding @see JsonPointer
    /// with "/type_name" appended to it
    /// </summary>
    /// <param name="json">assumed to be valid according to the schema</param>
    /// <param name="pointer">location of the element holding the type_name</param>
    /// <returns>null if not found or a string containing the type_name</returns>
    public static string? GetTypeName(this JsonElement json, JsonPointer pointer)
    {
        // The discriminator is read from the direct child "type_name" of the element at pointer.
        var elem = pointer.Combine(TypeNamePointer).Evaluate(json);

        // A missing member or a non-string value, such as a number, yields null instead of
        // throwing.
        return elem is not { ValueKind: JsonValueKind.String } ? null : elem?.GetString();
    }

    static readonly JsonPointer TypeNamePointer = JsonPointer.Parse("/type_name");
}
