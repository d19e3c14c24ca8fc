/*
 * Reads and writes strings in GNP payloads as UTF-8, either with a leading length byte or ended by
 * a zero byte.
 */
using System;
using System.Linq;
using System.Text;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace CallControlSupport
{
    internal static class StringCodec
    {
        public static string ReadString(GnpPacket packet)
        {
            var body = packet.Payload;
            var responseLength = body[0];

            var bodyLength = body.Length - 1;
            // A declared length of 0 is accepted and gives an empty string; only a shortfall of
            // bytes is rejected.
            if (bodyLength < responseLength)
            {
                throw new FenlarioException(
                    $"Invalid response. Expected length: {responseLength}, actual: {bodyLength}",
                    ErrorType.DeviceError);
            }

            // Example: {3, 'a', 'b', 'c', 0} yields "abc"; bytes past the declared length are
            // dropped.
            var textBytes = body.Skip(1).Take(responseLength).ToArray();

            var text = Encoding.UTF8.GetString(textBytes);
            return text;
        }

        public static string ReadZeroTerminated(GnpPacket packet)
        {
            // Stops at the first zero byte; if there is none, the whole payload is decoded.
            var textBytes = packet.Payload
                .TakeWhile(x => x != 0)
                .ToArray();
            var text = Encoding.UTF8.GetString(textBytes);
            return text;
        }

        public static byte[] ToLengthPrefixed(string value)
        {
            var utf = Encoding.UTF8.GetBytes(value);
            var bytes = new byte[utf.Length + 1];
            // The limit counts the length byte, so at most 55 UTF-8 bytes of text fit; checking
            // before the cast keeps the length within one byte.
            if (bytes.Length > 56)
            {
                throw new FenlarioException("UTF-8 representation out of bounds (56)", ErrorType.SdkUsageError);
            }

            bytes[0] = (byte) utf.Length;
            utf.CopyTo(bytes, 1);
            return bytes;
        }

        public static byte[] ToZeroTerminated(string value)
        {
            // Appends the terminator only when it is missing, so an empty string becomes a single
            // zero byte.
            if (value.Length == 0 || value[value.Length - 1] != '\0')
            {
                value += '\0';
            }

            var utf = Encoding.UTF8.GetBytes(value);
            // The limit is in UTF-8 bytes including the terminator, so multi-byte characters
            // reduce how many characters fit.
            if (utf.Length > 57)
            {
                throw new FenlarioException("Provided string must be less than 57 charaters long",
                    ErrorType.SdkUsageError);
            }

            return utf;
        }
    }
}
