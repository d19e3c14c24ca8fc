/*
 * Decodes the GNP byte layout into a packet: destination, source, sequence number, a byte holding
 * the type in its top two bits and the length in its low six, command, subcommand, then payload.
 */
using System;
using System.Collections.Generic;

namespace CallControlSupport
{
    internal static class PacketParser
    {
        public const int HeaderLength = 6;

        public const int FrameHeaderSize = 6;

        private static readonly byte _payloadLengthMask = 63;

        public static SourceKind GetMessageType(int value) => (SourceKind)(value >> 6);

        /// <summary>
        /// The length includes the six header bytes; for example, 0x48 gives type 1 and length 8,
        /// which means two payload bytes.
        /// </summary>
        public static int GetPayloadLength(int value) => value & _payloadLengthMask;

        public static GnpPacket ParsePacket(List<byte> data)
        {
            var destination = (ReportFlags)data[0];
            var source = (ReportFlags)data[1];
            int sequenceNumber = data[2];
            var type = GetMessageType(data[3]);
            byte command = data[4];
            int length = GetPayloadLength(data[3]);
            // A subcommand is read only when the length reaches past the command byte.
            byte subcommand = length > 5 ? data[5] : (byte)0;
            // A length of six or less yields an empty payload.
            byte[] payload = HeaderLength <= length
                ? data.GetRange(HeaderLength, length - HeaderLength).ToArray()
                : Array.Empty<byte>();
            return new GnpPacket(destination, source, type, command, subcommand, payload, sequenceNumber);
        }
    }
}
