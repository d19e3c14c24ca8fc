namespace Fenlario.NET.Sdk.Core.Types;

/// <summary>
/// In cases of potential multi layers ( dotnet lib being wrapped in something else ), you can see which layer the log statement comes from.
/// </summary>
public enum StackLayer
{
    /// <summary>
    /// The native fenlario-console
    /// </summary>
    NativeConsole,

    /// <summary>
    /// Internal log statements in the Fenlario.NET.Sdk
    /// </summary>
    NetLib
}
