/*
 * Describes a read command by its index and channel bytes and the function that turns a reply
 * packet into a value.
 */
using System;
using App.CallControl;
using CallControlSupport;

namespace Implementation
{
    internal class ReadCommand<T0> : IProjection<T0>, IByteValues
    {
        private readonly byte index;
        private readonly byte channel;
        private readonly Func<GnpPacket, T0> projection;

        public ReadCommand(byte index, byte channel, Func<GnpPacket, T0> projection)
        {
            this.index = index;
            this.channel = channel;
            this.projection = projection;
        }

        /// <summary>
        /// Enum arguments are cast to byte, so only their low 8 bits are kept.
        /// </summary>
        public ReadCommand(ReportKind index, ResponseCode channel, Func<GnpPacket, T0> projection) : this((byte) index, (byte) channel, projection)
        {
        }

        public byte Index => index;

        public byte Channel => channel;

        public Func<GnpPacket, T0> Projection => projection;
    }
}
