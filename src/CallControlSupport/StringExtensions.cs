/*
 * IsNotBlank is false for null, empty or whitespace-only strings, true otherwise.
 */
namespace CallControlSupport;

static class StringExtensions
{
    public static bool IsNotBlank(this string? s) => !string.IsNullOrWhiteSpace(s);
}
