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
    /// Prefixes string <paramref name="x"/> and follows by the elements of <paramref name="d" /> appending an indent for each level deep
    /// </summary>
    static string JoinIndented(string? x, IEnumerable<string?> d, int l)
    {
        // Blank entries are removed before counting, so only non-blank lines decide the layout.
        var e = d.WhereNotEmpty();
        var g = new string(' ', l * 2);

        // A single entry stays on x's line. With l = 1 and entries a and b, the output is x, then
        // a and b each on a new line indented two spaces.
        return e.Count() switch
        {
            0 => x ?? "",
            1 => $"{x} {e.First()}",
            _ => string.Join("\n" + g, e.Prepend(x)!)
        };
    }

    #endregion

    #region outwards extensions

    /// <summary>
    /// The errors of this result alone, joined: the message the older validation results carried.
    /// </summary>
    public static string Message(this EvaluationResults v) => string.Join(", ", v.Errors?.Values ?? []);

    /// <summary>
    /// Prints all ValidationResult s in Schema message quotes
    /// </summary>
    /// <param name="e">the schema</param>
    /// <returns></returns>
    public static IEnumerable<string> DescribeNegation(this EvaluationResults v, JsonSchema e) =>
        v.Flatten().Select(r => $"[not {e.GetStringAt(r.InstanceLocation)}] {r.Message()}");

    /// <summary>
    /// Prints all ValidationResult s in Schema message quotes
    /// </summary>
    /// <param name="t">the type name</param>
    /// <returns></returns>
    public static IEnumerable<string> DescribeTypeName(this EvaluationResults v, string t, JsonSchema d)
    {
        // Only nested results that map to a schema branch whose type_name const equals t
        // contribute messages.
        var m = v.Details.Where(a => d.GetStringAt(a.InstanceLocation) == t)
            .SelectMany(a => a.Flatten())
            .Select(a => a.Message());

        // An empty selection means no branch declares this type_name, so that fact becomes the
        // only message.
        return m.Any() ? m : new[] { $"type_name \"{t}\" not found in the schema" };
    }

    /// <summary>
    /// Extract a string representation of a Validation Result, also extracting a typename (discriminator) value from the json element
    /// </summary>
    /// <param name="j"></param>
    /// <returns></returns>
    public static string ToErrorMessage(this EvaluationResults v, JsonSchema d,
        JsonElement j, int l = 0)
    {
        // result of prior evaluation is valid, nothing to construct here
        if (v.IsValid)
            return "";

        // If this is not a failure group, recurse into the children one level deeper and join
        // their non-empty messages.
        if (!v.IsNestedFailureGroup())
            return JoinIndented("",
                v.Details.Select(v =>
                    ToErrorMessage(v, d, j, l + 1))!.WhereNotEmpty(), l + 1);

        // When the instance has a type_name, only the matching schema branch is reported. Without
        // one, every nested failure is listed as a negation.
        var i = TypeNameExtensions.GetTypeName(j, v.InstanceLocation);
        // For example, location /0 with type_name foo gives "[/0,type_name:foo]".
        var t = v.DescribeLocation(i);
        var r = i != null ? v.DescribeTypeName(i, d) : v.DescribeNegation(d);

        // The result's own message comes first, followed by each detail as a dash bullet.
        var by = new[] { v.Message() }.Concat(r.Select(m => $"- {m}"));

        return JoinIndented(t, by!, l + 1);
    }


    /// <summary>
    /// This walks in pre-order: the result first, then its descendants depth-first. Entries without
    /// a message are dropped.
    /// </summary>
    public static IEnumerable<EvaluationResults> Flatten(this EvaluationResults v) =>
        new[] { v }.Concat(v.Details.SelectMany(r => r.Flatten())).WhereNotEmpty();

    /// <summary>
    /// A result with no nested results also qualifies, because All returns true on an empty
    /// sequence.
    /// </summary>
    public static bool IsNestedFailureGroup(this EvaluationResults v) =>
        v.InstanceLocation.IsNotAdditionalProperties() && v.Details.All(r => r.InstanceLocation.IsAdditionalProperties());

    static string DescribeLocation(this EvaluationResults v, string? x) =>
        $"[{string.Join(",", new[] { v.InstanceLocation.ToString(), x is not null ? "type_name:" + x : "" }.WhereNotEmpty())}]";

    #endregion
}
