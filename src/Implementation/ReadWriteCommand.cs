/*
 * Describes a command that can both read and write. It carries index and channel bytes, a
 * projection from reply packets and an encoder for outgoing values. Every constructor ends in the
 * byte constructor.
 */
using System;
using App.CallControl;
using CallControlSupport;

namespace Implementation
{
    internal class ReadWriteCommand<T0, T1> : IReadWriteCommand<T0, T1>, IProjection<T0>, IByteValues, IEncoder<T1>
    {
        private readonly byte index;
        private readonly byte channel;
        private readonly Func<GnpPacket, T0> projection;
        private readonly Func<T1, byte[]> encoder;

        public ReadWriteCommand(byte index, byte channel, Func<GnpPacket, T0> projection, Func<T1, byte[]> encoder)
        {
            this.index = index;
            this.channel = channel;
            this.projection = projection;
            this.encoder = encoder;
        }

        public ReadWriteCommand(ReportKind index, ResponseCode channel, Func<GnpPacket, T0> projection, Func<T1, byte[]> encoder) : this((byte) index, (byte) channel, projection, encoder)
        {
        }

        /// <summary>
        /// Extends an existing read command with an encoder, reusing its index, channel and
        /// projection.
        /// </summary>
        public ReadWriteCommand(IProjection<T0> read, Func<T1, byte[]> encoder) : this(read.Index,
            read.Channel, read.Projection, encoder)
        {
        }

        /// <summary>
        /// Adds a projection to an existing write command, reusing its index, channel and encoder.
        /// </summary>
        public ReadWriteCommand(IEncoder<T1> write, Func<GnpPacket, T0> projection) : this(write.Index,
            write.Channel, projection, write.Encoder)
        {
        }

        public byte Index => index;

        public byte Channel => channel;

        public Func<GnpPacket, T0> Projection => projection;

        public Func<T1, byte[]> Encoder => encoder;
    }
}
