/*
 * Converts integers to and from the byte forms used in GNP payloads.
 */
using System;

namespace CallControlSupport
{
    internal static class IntCodec
    {
        public static int ReadUInt16(GnpPacket packet)
        {
            var payload = packet.Payload;
            // Uses the platform byte order; on little-endian hardware, the payload {0x34, 0x12}
            // yields 4660.
            return BitConverter.ToUInt16(payload, 0);
        }

        public static byte[] EncodeByte(int value)
        {
            // The cast keeps only the low 8 bits in an unchecked context, so 300 becomes 44.
            return new[] { (byte)value };
        }

        public static byte[] EncodeInt16(int value)
        {
            return BitConverter.GetBytes((short)value);
        }
    }
}
