using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Json.Schema;

namespace CallControlSupport;

/// <summary>
/// Provides Extensions to <see cref="EvaluationResults"/> that is suitable to produce Errors
/// when combined with a <see cref="JsonElement"/> (The configuration) and a <see cref="JsonSchema"/> (the schema)
/// </summary>
static class ValidationResultsExtensions
{
    #region internals

    /// <summary>
    /// Prefixes string <paramref name="header"/> and follows by the elements of <paramref name="lines" /> appending an indent for each level deep
    /// </summary>
    static string JoinIndented(string? header, IEnumerable<string?> lines, int level)
    {
        // Blank entries are removed before counting, so only non-blank lines decide the layout.
        var nonEmpty = lines.WhereNotEmpty();
        var indent = new string(' ', level * 2);

        // A single entry stays on the header's line. With level 1 and entries a and b, the output
        // is the header, then a and b each on a new line indented two spaces.
        return nonEmpty.Count() switch
        {
            0 => header ?? "",
            1 => $"{header} {nonEmpty.First()}",
            _ => string.Join("\n" + indent, nonEmpty.Prepend(header)!)
        };
    }

    #endregion

    #region outwards extensions

    /// <summary>
    /// The errors of this result alone, joined: the message the older validation results carried.
    /// </summary>
    public static string Message(this EvaluationResults results) => string.Join(", ", results.Errors?.Values ?? []);

    /// <summary>
    /// Prints all ValidationResult s in Schema message quotes
    /// </summary>
    /// <param name="schema">the schema</param>
    /// <returns></returns>
    public static IEnumerable<string> DescribeNegation(this EvaluationResults results, JsonSchema schema) =>
        results.Flatten().Select(r => $"[not {schema.GetStringAt(r.InstanceLocation)}] {r.Message()}");

    /// <summary>
    /// Prints all ValidationResult s in Schema message quotes
    /// </summary>
    /// <param name="typeName">the type name</param>
    /// <returns></returns>
    public static IEnumerable<string> DescribeTypeName(this EvaluationResults results, string typeName, JsonSchema schema)
    {
        // Only nested results that map to a schema branch whose type_name const equals typeName
        // contribute messages.
        var messages = results.Details.Where(r => schema.GetStringAt(r.InstanceLocation) == typeName)
            .SelectMany(r => r.Flatten())
            .Select(r => r.Message());

        // An empty selection means no branch declares this type_name, so that fact becomes the
        // only message.
        return messages.Any() ? messages : new[] { $"type_name \"{typeName}\" not found in the schema" };
    }

    /// <summary>
    /// Extract a string representation of a Validation Result, also extracting a typename (discriminator) value from the json element
    /// </summary>
    /// <param name="instance"></param>
    /// <returns></returns>
    public static string ToErrorMessage(this EvaluationResults results, JsonSchema schema,
        JsonElement instance, int level = 0)
    {
        // result of prior evaluation is valid, nothing to construct here
        if (results.IsValid)
            return "";

        // If this is not a failure group, recurse into the children one level deeper and join
        // their non-empty messages.
        if (!results.IsNestedFailureGroup())
            return JoinIndented("",
                results.Details.Select(detail =>
                    ToErrorMessage(detail, schema, instance, level + 1))!.WhereNotEmpty(), level + 1);

        // When the instance has a type_name, only the matching schema branch is reported. Without
        // one, every nested failure is listed as a negation.
        var typeName = TypeNameExtensions.GetTypeName(instance, results.InstanceLocation);
        // For example, location /0 with type_name foo gives "[/0,type_name:foo]".
        var location = results.DescribeLocation(typeName);
        var descriptions = typeName != null ? results.DescribeTypeName(typeName, schema) : results.DescribeNegation(schema);

        // The result's own message comes first, followed by each detail as a dash bullet.
        var lines = new[] { results.Message() }.Concat(descriptions.Select(m => $"- {m}"));

        return JoinIndented(location, lines!, level + 1);
    }


    /// <summary>
    /// This walks in pre-order: the result first, then its descendants depth-first. Entries without
    /// a message are dropped.
    /// </summary>
    public static IEnumerable<EvaluationResults> Flatten(this EvaluationResults results) =>
        new[] { results }.Concat(results.Details.SelectMany(r => r.Flatten())).WhereNotEmpty();

    /// <summary>
    /// A result with no nested results also qualifies, because All returns true on an empty
    /// sequence.
    /// </summary>
    public static bool IsNestedFailureGroup(this EvaluationResults results) =>
        results.InstanceLocation.IsNotAdditionalProperties() && results.Details.All(r => r.InstanceLocation.IsAdditionalProperties());

    static string DescribeLocation(this EvaluationResults results, string? typeName) =>
        $"[{string.Join(",", new[] { results.InstanceLocation.ToString(), typeName is not null ? "type_name:" + typeName : "" }.WhereNotEmpty())}]";

    #endregion
}
