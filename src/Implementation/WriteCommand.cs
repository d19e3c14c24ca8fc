/*
 * Describes a write command by its index and channel bytes and an encoder; GnpChannel.Post puts
 * Index, Channel and the encoded bytes into the packet it sends.
 */
using System;
using App.CallControl;
using CallControlSupport;

namespace Implementation
{
    internal class WriteCommand<T0> : IEncoder<T0>, IByteValues
    {
        private readonly byte index;
        private readonly byte channel;
        private readonly Func<T0, byte[]> encoder;

        public WriteCommand(byte index, byte channel, Func<T0, byte[]> encoder)
        {
            this.index = index;
            this.channel = channel;
            this.encoder = encoder;
        }

        /// <summary>
        /// Enum arguments are cast to byte before being stored.
        /// </summary>
        public WriteCommand(ReportKind index, ResponseCode channel, Func<T0, byte[]> encoder) : this((byte) index, (byte) channel, encoder)
        {
        }

        public byte Index => index;

        public byte Channel => channel;

        public Func<T0, byte[]> Encoder => encoder;
    }
}
