/*
 * Immutable log record of a message, level and stack layer, with ToString rendering all three.
 */
using Fenlario.NET.Sdk.Core.Types;

#pragma warning disable 1591

namespace Fenlario.NET.Sdk.Core
{
    public sealed class LogEvent
    {
        private readonly string _message;
        private readonly LogLevel _level;
        private readonly StackLayer _layer;

        /// <summary>
        /// Unlike LogExtensions.LogMessage, which defaults to Info, this constructor defaults the
        /// level to Error.
        /// </summary>
        internal LogEvent(string message, LogLevel level = LogLevel.Error, StackLayer layer = StackLayer.NetLib)
        {
            _message = message;
            _level = level;
            _layer = layer;
        }

        public string Message
        {
            get { return _message; }
        }

        public LogLevel Level
        {
            get { return _level; }
        }

        public StackLayer Layer
        {
            get { return _layer; }
        }

        public override string ToString()
        {
            return $"LogEvent:\nMessage: {Message}, Level: {Level}, Layer: {Layer}";
        }
    }
}
