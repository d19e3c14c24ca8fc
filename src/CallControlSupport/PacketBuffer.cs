using System.Collections.Generic;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace CallControlSupport
{
    /// <summary>
    /// Collects report bytes until the length field in header byte 3 says a packet is complete.
    /// </summary>
    internal class PacketBuffer
    {
        private readonly List<byte> _bytes = new List<byte>();

        private static readonly int _headerLength = 6;

        /// <summary>
        /// 63 is the largest value the 6-bit length field can hold.
        /// </summary>
        private static readonly int _maxPacketLength = (1 << 6) - 1;

        private bool HasHeader() => _bytes.Count >= _headerLength;

        private int GetExpectedPacketLength()
        {
            if (!HasHeader())
            {
                throw new FenlarioException(
                    "Unable to get expected packet length without a full header",
                    ErrorType.UnexpectedError);
            }

            // The low 6 bits of byte 3 give the length, which ReadPacket treats as the whole
            // packet including the 6 header bytes.
            return PacketParser.GetPayloadLength(_bytes[3]);
        }


        public void AppendData(List<byte> value)
        {
            if (HasHeader())
            {
                // A masked length never exceeds 63, so this branch is never taken.
                if (this.GetExpectedPacketLength() > _maxPacketLength)
                {
                    // This is an error as we must find an acceptable 
                    // header before starting to keep track of the received bytes.
                    _bytes.Clear();
                }
            }

            _bytes.AddRange(value);
        }

        /**
         * Determines if the buffer holds a complete GNP packet.
         */
        public bool HasCompletePacket()
        {
            if (!HasHeader())
            {
                return false;
            }

            var packetLength = GetExpectedPacketLength();
            var currentBytesBuffered = _bytes.Count;
            // Extra bytes past the length are counted as complete but dropped by ReadPacket,
            // because it clears the whole buffer.
            return currentBytesBuffered >= packetLength;
        }

        /**
         * Returns a complete GNP packet.
         * Will only return one package.
         * Set will be cleared when returning package.
         **/
        public GnpPacket ReadPacket()
        {
            if (!this.HasCompletePacket())
            {
                throw new FenlarioException(
                    "Trying to get packet but buffer is not complete",
                    ErrorType.UnexpectedError);
            }

            var packet = PacketParser.ParsePacket(_bytes);
            _bytes.Clear();
            return packet;
        }
    }
}
