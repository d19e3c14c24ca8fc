using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using Json.More;
using Json.Pointer;
using Json.Schema;
using static Fenlario.NET.Sdk.ToolsAndHelpers.ErrorType;

namespace CallControlSupport;

static class SchemaExtensions
{
    // location of the discriminator constant in the schema
    static readonly JsonPointer TypeNameConstPointer =
        JsonPointer.Parse("/properties/type_name/const");

    /// <summary>
    /// Hierarchical output keeps the nested results that ToErrorMessage walks.
    /// </summary>
    public static EvaluationOptions Options =
        new()
        {
            // we want to get nested child errors
            OutputFormat = OutputFormat.Hierarchical
        };

    /// <summary>
    ///     Extracts a std JsonElement from the schema <paramref name="a"/> based on the provided <paramref name="d"/> pointer
    /// </summary>
    /// <param name="d">A path to a location in the schema, where the keys are separated by a forward slash ("/")</param>
    /// <returns>An element if found, or null</returns>
    public static JsonElement? ResolveElement(this JsonSchema a, JsonPointer d)
    {
        var e = a.ToElement();

        // The pointer is split into single-segment pointers, and the stack pops them in original
        // order. This lets a $ref be followed before the next segment is applied. d needs at least
        // one segment, because Pop on an empty stack throws.
        var x = d.Segments.Select(segment => JsonPointer.Parse("/" + segment.ToString()));
        var s = new Stack<JsonPointer>(x.Reverse());

        do
        {
            var p = s.Pop();
            var v = p.Evaluate(e);

            // A missing segment ends the walk with null.
            if (v == null) return null;
            var j = v.Value;

            // follow a local ref, if exists
            if (p.ToString().EndsWith("$ref"))
                // indirect to another local element
            {
                // The $ref value must parse as a pointer into this same schema. A target that does
                // not exist throws instead of returning null.
                var g = JsonPointer.Parse(j.GetString()!);
                j = a.ResolvePointer(g);
            }

            e = j;
        } while (s.Count > 0);

        return e;
    }

    public static string? GetStringAt(this JsonSchema s, JsonPointer p)
    {
        // For example, p = /anyOf/0 reads /anyOf/0/properties/type_name/const.
        var x = s.ResolveElement(p.Combine(TypeNameConstPointer));

        return x is null ? null : x?.GetString();
    }

    public static JsonElement ResolvePointer(this JsonSchema j, JsonPointer p)
        => p.Evaluate(j.ToElement())!.Value; 

    public static void Validate(this JsonSchema a, JsonElement b)
    {
        var v = a.Evaluate(b, Options);
        // Only invalid results throw. The message embeds the full indented error tree.
        if (!v.IsValid)
            throw new FenlarioException($"Invalid GNP Mapping: {v.ToErrorMessage(a, b)}", SdkUsageError);
    }

    public static JsonElement ToElement(this JsonSchema a)
        => a.ToJsonDocument().RootElement;
}
