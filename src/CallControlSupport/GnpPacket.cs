/*
 * Holds one GNP packet: its destination and source addresses, message kind, command and subcommand
 * bytes, payload, and sequence number. PacketParser builds it from received bytes, and
 * PacketSerializer turns it back into bytes.
 */
using System.Linq;

namespace CallControlSupport
{
    internal class GnpPacket
    {
        public ReportFlags Destination { get; }
        public ReportFlags Source { get; }
        /// <summary>
        /// Unlike the other members, Type is a public field and can be reassigned after
        /// construction.
        /// </summary>
        public SourceKind Type;
        public byte Command { get; }
        public byte Subcommand { get; }
        public byte[] Payload { get; }
        public int SequenceNumber { get; }

        public GnpPacket(ReportFlags destination, ReportFlags source, SourceKind type, byte command,
            byte subcommand, byte[] payload, int sequenceNumber = 0)
        {
            Destination = destination;
            Source = source;
            Type = type;
            Command = command;
            Subcommand = subcommand;
            Payload = payload;
            SequenceNumber = sequenceNumber;
        }

        public override string ToString()
        {
            // Pads the sequence number to two digits and prints each byte as two hex digits; a
            // null Payload makes Select throw here.
            return $"{{ (Destination: {Destination}), ((Source: {Source}), SequenceNumber: {SequenceNumber:D2}), (Type: {Type}), " +
                $"(Command: 0x{Command:X2}), (Subcommand: 0x{Subcommand:X2}), (Payload: {string.Join(" ", Payload.Select(b => $"0x{b:X2}"))}) }}";
        }
    }
}
