using System;
using System.Runtime.Serialization;

namespace Fenlario.NET.Sdk.ToolsAndHelpers;

[Serializable]
/// <summary>
/// Fenlario-specific exception with a specific <see cref="ErrorType">type</see>.
/// <para>
/// By using the <see cref="Type"/> property, the SDK consumer can act accordingly
/// to the error at hand. 
/// </para>
/// </summary>
public sealed class FenlarioException : Exception, ISerializable
{
    /// <summary>
    /// Create a <see cref="FenlarioException"/> instance.
    /// </summary>
    /// <param name="message">Exception message describing the error.</param>
    /// <param name="type">Error type of exception.</param>
    public FenlarioException(string message, ErrorType type) : base(message) => Type = type;

    /// <summary>
    /// This serialization constructor requires the "type" entry written by GetObjectData.
    /// Deserialization throws if the entry is absent.
    /// </summary>
    private FenlarioException(SerializationInfo info, StreamingContext context) : base(info, context) 
        => Type = (ErrorType)info.GetValue("type", typeof(ErrorType))!;

    /// <summary>
    /// Specific error type of the exception.
    /// </summary>
    public ErrorType Type { get; }

    /// <inheritdoc />
    public override string ToString() => $"{Type}: {base.ToString()}";

    /// <summary>
    /// The key "type" must match the one read in the serialization constructor.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("type", Type, typeof(ErrorType));
    }
}
