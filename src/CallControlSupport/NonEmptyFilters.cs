using System.Collections.Generic;
using System.Linq;
using Json.Schema;

namespace CallControlSupport;

static class NonEmptyFilters
{
    /// <summary>
    /// Null, empty and whitespace-only strings are dropped. The ! marks the remaining items as
    /// non-null.
    /// </summary>
    public static IEnumerable<string> WhereNotEmpty(this IEnumerable<string?> items) => items.Where(item => item.IsNotBlank())!;

    /// <summary>
    /// Only results whose errors contain visible text are kept.
    /// </summary>
    public static IEnumerable<EvaluationResults> WhereNotEmpty(this IEnumerable<EvaluationResults> results) =>
        results.Where(result => result.Message().IsNotBlank());
}
