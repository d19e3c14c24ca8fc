/*
 * Frames JSON on streams behind a 4-byte little-endian length prefix, and reads single text lines
 * from stderr.
 */
using System.IO;
using System.Text;

namespace Fenlario.NET.Sdk.Comm
{
    internal static class InputOutputReader
    {
        public static string ReadLengthPrefixedJsonFromStream(Stream readStream)
        {
            // The first byte is the lowest, so the bytes 05 00 00 00 give a length of 5.
            var length = readStream.ReadByte() + readStream.ReadByte() * 256 + readStream.ReadByte() * 65536 +
                         readStream.ReadByte() * 16777216;

            byte[] buffer = new byte[length];

            for (var i = 0; i < length; i++) buffer[i] = (byte)readStream.ReadByte();

            return Encoding.UTF8.GetString(buffer);
        }

        public static void WriteLengthPrefixedJsonToStream(string json, Stream writeStream)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            byte[] header = new byte[4];

            // The header is written low byte first to match the reader, so a 300-byte body gives
            // the header 2C 01 00 00.
            header[0] = (byte)(bytes.Length & 0xFF);
            header[1] = (byte)((bytes.Length >> 8) & 0xFF);
            header[2] = (byte)((bytes.Length >> 16) & 0xFF);
            header[3] = (byte)((bytes.Length >> 24) & 0xFF);

            writeStream.Write(header, 0, header.Length);
            writeStream.Write(bytes, 0, bytes.Length);
            // Flush sends the header and body right away instead of leaving them in a buffer.
            writeStream.Flush();
        }

        public static string ReadErrorFromStdErrStream(StreamReader readStream)
        {
            // ReadLine returns null once the stream has ended.
            return readStream.ReadLine();
        }
    }
}
