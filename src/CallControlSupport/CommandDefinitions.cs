/*
 * Defines the GNP commands as descriptors that pair a report kind and a response code with a reply
 * parser, a value encoder or both. Read descriptors turn a reply packet into a value. The write
 * descriptor turns a value into payload bytes, and the read-write descriptor does both for the
 * line state.
 */
using System.Collections.Generic;
using App.CallControl;
using Implementation;
using Fenlario.NET.Sdk.Core.Types;

namespace CallControlSupport
{
    internal static class CommandDefinitions
    {
        internal static readonly IEncoder<int[]> ConfigWrite =
            new WriteCommand<int[]>(ReportKind.Configuration, ResponseCode.Text, a => new byte[] { 0x05, 0x00 });

        internal static readonly IProjection<List<ErrorCode>> SupportedLineStates =
            new ReadCommand<List<ErrorCode>>(ReportKind.Read, ResponseCode.SupportedFeatures, ByteListParsers.ToByteList(a => (ErrorCode)a));

        public static readonly IProjection<DeviceType> DeviceTypeCommand =
            new ReadCommand<DeviceType>(ReportKind.Read, ResponseCode.Type, a =>
            {
                // The check guarantees a length byte of at least 1 with that many bytes after it,
                // so payload[1] exists.
                ByteListParsers.ValidateLength(a);
                var payload = a.Payload;
                return (DeviceType)payload[1];
            });

        public static readonly IProjection<string> ProductNameCommand =
            new ReadCommand<string>(ReportKind.Read, ResponseCode.StringValue, StringCodec.ReadString);

        public static readonly IProjection<int> ProductIdCommand =
            new ReadCommand<int>(ReportKind.Read, ResponseCode.IntValue, IntCodec.ReadUInt16);

        /// <summary>
        /// Reads the first payload byte as the state and writes a state as one byte; unlike
        /// DeviceTypeCommand, it reads no length prefix.
        /// </summary>
        internal static readonly IReadWriteCommand<ErrorCode, ErrorCode>
            LineStateCommand = new ReadWriteCommand<ErrorCode, ErrorCode>(ReportKind.ReadWrite, ResponseCode.Flag, a => (ErrorCode)a.Payload[0], a => new[] { (byte)a });

        /// <summary>
        /// Uses the same kind and code as DeviceTypeCommand, but takes the packet's Source field
        /// instead of reading the payload.
        /// </summary>
        public static readonly IProjection<ReportFlags> AddressCommand =
            new ReadCommand<ReportFlags>(ReportKind.Read, ResponseCode.Type, a => a.Source);

        public static readonly IProjection<string> SerialNumberCommand =
            new ReadCommand<string>(ReportKind.Read, ResponseCode.Text, StringCodec.ReadString);
    }
}
