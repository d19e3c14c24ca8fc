using System.Security.Cryptography;
using System.Text;

namespace Fenlario.NET.Sdk.Comm.Helpers
{
    /// <summary>
    /// Name-based GUIDs (RFC 4122 version 5, SHA-1), so one namespace and name always give one id.
    /// </summary>
    internal static class GuidFactory
    {
        public static readonly Guid SoftphoneNamespace = new Guid("78ce09ad-31e9-4435-87f0-b50bef2fac8c");

        public static Guid FromName(Guid namespaceId, string name)
        {
            var input = namespaceId.ToByteArray(bigEndian: true).Concat(Encoding.UTF8.GetBytes(name)).ToArray();
            var bytes = SHA1.HashData(input).Take(16).ToArray();
            // Version 5 in the high nibble of byte 6, the RFC 4122 variant in the top bits of byte 8.
            bytes[6] = (byte)((bytes[6] & 0x0F) | 0x50);
            bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);
            return new Guid(bytes, bigEndian: true);
        }
    }
}
