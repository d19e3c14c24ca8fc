/*
 * Encodes a packet as its six header bytes followed by its payload, the inverse of ParsePacket.
 */
using System.Collections.Generic;

namespace CallControlSupport
{
    internal static class PacketSerializer
    {
        /// <summary>
        /// For example, type 1 with a 2-byte payload gives 64 + 8 = 72 (0x48); a payload longer
        /// than 57 bytes carries into the type bits.
        /// </summary>
        private static int EncodeTypeAndLength(SourceKind type, int payloadLength)
            => ((int)type << 6) + (payloadLength + PacketParser.HeaderLength);

        public static byte[] Serialize(GnpPacket packet)
        {
            var header = new byte[]
            {
                (byte)packet.Destination,
                (byte)packet.Source,
                (byte)packet.SequenceNumber,
                (byte)EncodeTypeAndLength(packet.Type, packet.Payload.Length),
                packet.Command,
                packet.Subcommand
            };
            var bytes = new List<byte>(header.Length + packet.Payload.Length);
            bytes.AddRange(header);
            bytes.AddRange(packet.Payload);
            return bytes.ToArray();
        }
    }
}
