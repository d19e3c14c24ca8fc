/*
 * Parses length-prefixed GNP payloads, in which the first byte gives the count of data bytes that
 * follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace CallControlSupport
{
    internal static class ByteListParsers
    {
        public static Func<GnpPacket, List<T>> ToByteList<T>(Func<byte, T> converter)
        {
            // Example: payload {2, 5, 7, 9} yields converter(5) and converter(7); the trailing 9
            // is ignored.
            List<T> parse(GnpPacket packet)
            {
                ValidateLength(packet);

                // Skips the length byte and maps only the declared count of items.
                return packet.Payload
                    .Skip(1)
                    .Take(packet.Payload[0])
                    .Select(converter)
                    .ToList();
            }

            return parse;
        }

        public static void ValidateLength(GnpPacket x)
        {
            int packetPayloadLength = x.Payload[0];
            int responsePayloadLength = x.Payload.Length - 1;

            // Rejects a declared length of 0 and any declared length beyond the bytes present,
            // while extra bytes are allowed. Example: {3, 1, 2} throws with expected 3, actual 2.
            if (packetPayloadLength < 1 || responsePayloadLength < packetPayloadLength)
            {
                throw new FenlarioException(
                    $"Invalid response. Expected length: {packetPayloadLength}, actual: {responsePayloadLength}",
                    ErrorType.DeviceError);
            }
        }
    }
}
