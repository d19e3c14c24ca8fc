namespace Fenlario.NET.Sdk.ToolsAndHelpers
{
    /// <summary>
    /// The category carried by FenlarioException. Missing helpers and unsupported OSes use
    /// InitError, and a bad event DTO uses UnexpectedError.
    /// </summary>
    public enum ErrorType
    {
        SdkUsageError,
        FeatureNotSupported,
        DeviceError,
        UnexpectedError,
        InitError
    }
}
