using System;
using System.Linq;
using System.Reactive.Linq;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace CallControlSupport
{
    internal static class GnpPacketExtensions
    {
        /// <summary>
        /// Runs the action on every packet and on error, but not on completion.
        /// </summary>
        public static IObservable<GnpPacket> DoAfterTermination(this IObservable<GnpPacket> thisMessage, Action function)
            => thisMessage.Do(_ => function(), _ => function(), ActionHelpers.Log);

        public static IObservable<GnpPacket> ParsePackets(this IObservable<GnpPacket> thisMessage)
        {
            // Command 254 marks a Nack; its subcommand carries the reason shown in the error.
            return ObservableOperators.ThrowWhen(thisMessage, message => message.Command == 254, message =>
                new FenlarioException($"Got Nack response. Reason: {message.Subcommand}.", ErrorType.DeviceError));
        }

        /// <summary>
        /// A reply matches when it is a Response with the same sequence number and with source and
        /// destination swapped.
        /// </summary>
        public static IObservable<GnpPacket> FirstResponseTo(this IObservable<GnpPacket> thisMessage,
            GnpPacket message)
            => thisMessage.Where(received => received.Type == SourceKind.Response &&
                                             received.SequenceNumber == message.SequenceNumber &&
                                             received.Source == message.Destination &&
                                             received.Destination == message.Source

            ).Take(1);

        /// <summary>
        /// Reassembles HID reports into packets; one buffer is shared by the whole stream, and a
        /// late subscriber sees the packets that arrive after it joins.
        /// </summary>
        public static IObservable<GnpPacket> ParsePackets(this IObservable<HidReport> thisHidreports)
        {
            var memory = new PacketBuffer();
            return ObservableOperators.Share(thisHidreports.Where(r => r.UsagePage == 0xFF00 &&
                                             r.Usage == 0x1 &&
                                             r.Values.Length > 1)
                .SelectMany(report =>
                {
                    var values = report.Values;
                    memory.AppendData(values.ToList());
                    if (memory.HasCompletePacket())
                    {
                        var packet = memory.ReadPacket();
                        return Observable.Return(packet);
                    }

                    // Partial packets emit nothing; the next report may complete them.
                    return Observable.Empty<GnpPacket>();
                }
                ));
        }

        public static IObservable<GnpPacket> WhereTypeIsZero(this IObservable<GnpPacket> thisMessage) =>
            thisMessage.Where(m => m.Type == SourceKind.Event);
    }
}
