namespace Fenlario.NET.Sdk.Core.Types
{
    /// <summary>
    /// A severity attribute for the severity of the log.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Critical or unexpected behaviour in the SDK.
        /// </summary>
        Error,

        /// <summary>
        /// Unexpected, but the SDK can recover, or wrong usage of the SDK.
        /// </summary>
        Warning,

        /// <summary>
        /// Statements for confirming the SDK works as expected
        /// </summary>
        Info,

        /// <summary>
        /// Statements typically used for debugging, as verbose for regular release.
        /// </summary>
        Debug
    }
}
