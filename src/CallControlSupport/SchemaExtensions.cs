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
    ///     Extracts a std JsonElement from the schema <paramref name="schema"/> based on the provided <paramref name="pointer"/> pointer
    /// </summary>
    /// <param name="pointer">A path to a location in the schema, where the keys are separated by a forward slash ("/")</param>
    /// <returns>An element if found, or null</returns>
    public static JsonElement? ResolveElement(this JsonSchema schema, JsonPointer pointer)
    {
        var element = schema.ToElement();

        // The pointer is split into single-segment pointers, and the stack pops them in original
        // order. This lets a $ref be followed before the next segment is applied. The pointer needs
        // at least one segment, because Pop on an empty stack throws.
        var segments = pointer.Segments.Select(segment => JsonPointer.Parse("/" + segment.ToString()));
        var stack = new Stack<JsonPointer>(segments.Reverse());

        do
        {
            var step = stack.Pop();
            var found = step.Evaluate(element);

            // A missing segment ends the walk with null.
            if (found == null) return null;
            var value = found.Value;

            // follow a local ref, if exists
            if (step.ToString().EndsWith("$ref"))
                // indirect to another local element
            {
                // The $ref value must parse as a pointer into this same schema. A target that does
                // not exist throws instead of returning null.
                var target = JsonPointer.Parse(value.GetString()!);
                value = schema.ResolvePointer(target);
            }

            element = value;
        } while (stack.Count > 0);

        return element;
    }

    public static string? GetStringAt(this JsonSchema schema, JsonPointer pointer)
    {
        // For example, pointer = /anyOf/0 reads /anyOf/0/properties/type_name/const.
        var element = schema.ResolveElement(pointer.Combine(TypeNameConstPointer));

        return element is null ? null : element?.GetString();
    }

    public static JsonElement ResolvePointer(this JsonSchema schema, JsonPointer pointer)
        => pointer.Evaluate(schema.ToElement())!.Value; 

    public static void Validate(this JsonSchema schema, JsonElement instance)
    {
        var results = schema.Evaluate(instance, Options);
        // Only invalid results throw. The message embeds the full indented error tree.
        if (!results.IsValid)
            throw new FenlarioException($"Invalid GNP Mapping: {results.ToErrorMessage(schema, instance)}", SdkUsageError);
    }

    public static JsonElement ToElement(this JsonSchema schema)
        => schema.ToJsonDocument().RootElement;
}
