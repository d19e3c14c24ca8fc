using Json.Pointer;

namespace CallControlSupport;

/// <summary>
/// Classification is a plain prefix test on the pointer text. It depends on the schema keeping
/// mapping entries under additionalProperties.
/// </summary>
static class JsonPointerExtensions
{
    /// <summary>
    /// Returns a boolean indicating if the InstanceLocation is at root level
    /// </summary>
    public static bool IsNotAdditionalProperties(this JsonPointer pointer) => !pointer.IsAdditionalProperties();

    /// <summary>
    ///     Returns a boolean indicating if the InstanceLocation is below additionalProperties
    ///     This is strictly tied to the validation schema and might need to be changed
    ///     if the schema is changed
    /// </summary>
    public static bool IsAdditionalProperties(this JsonPointer pointer) => pointer.ToString().StartsWith("#/additionalProperties");
}
