/*
 * Shorthand for posting LogEvent objects to an ILogEventStream with common defaults.
 */
using System;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;

namespace CallControlSupport
{
    internal static class LogExtensions

    {
        /// <summary>
        /// The level defaults to Info.
        /// </summary>
        public static void LogMessage(this ILogEventStream reporter, string message,
            LogLevel level = LogLevel.Info,
            StackLayer layer = StackLayer.NetLib)
        {
            reporter.Post(new LogEvent(message, level, layer));
        }

        /// <summary>
        /// Posts the exception's ToString output, which includes its type, message and stack trace,
        /// always at Error level.
        /// </summary>
        public static void LogException(this ILogEventStream reporter, Exception e,
            StackLayer layer = StackLayer.NetLib)
        {
            reporter.Post(new LogEvent(e.ToString(), LogLevel.Error, layer));
        }
    }
}
