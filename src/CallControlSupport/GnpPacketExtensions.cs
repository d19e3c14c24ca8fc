/*
 * Reactive helpers for GNP packet streams. They parse HID reports into packets, keep only events,
 * match a response to its request, turn negative acknowledgements into errors, and attach a
 * callback.
 */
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
        /// The Do overload used here runs the callback on every packet and on error, while
        /// completion calls ActionHelpers.Log.
        /// </summary>
        public static IObservable<GnpPacket> DoAfterTermination(this IObservable<GnpPacket> packets, Action function)
            => packets.Do(_ => function(), _ => function(), ActionHelpers.Log);

        public static IObservable<GnpPacket> ThrowOnNack(this IObservable<GnpPacket> packets)
        {
            // Command 254 marks a negative acknowledgement, and its Subcommand carries the reason
            // code placed in the exception.
            return ObservableOperators.ThrowWhen(packets, packet => packet.Command == 254, packet =>
                new FenlarioException($"Got Nack response. Reason: {packet.Subcommand}.", ErrorType.DeviceError));
        }

        /// <summary>
        /// A response matches when its sequence number equals the request's and its addresses are
        /// the request's swapped. For example, a request from Core to Talk with sequence number 3
        /// is answered by a Response from Talk to Core with sequence number 3.
        /// </summary>
        public static IObservable<GnpPacket> FirstResponseTo(this IObservable<GnpPacket> packets,
            GnpPacket request)
            => packets.Where(received => received.Type == SourceKind.Response &&
                                             received.SequenceNumber == request.SequenceNumber &&
                                             received.Source == request.Destination &&
                                             received.Destination == request.Source

            ).Take(1);

        /// <summary>
        /// Reassembles HID reports into packets; one buffer is shared by the whole stream, and a
        /// late subscriber sees the packets that arrive after it joins.
        /// </summary>
        public static IObservable<GnpPacket> ParsePackets(this IObservable<HidReport> reports)
        {
            var buffer = new PacketBuffer();
            // Only reports on usage page 0xFF00, usage 1, with more than one value are buffered;
            // Share gives all subscribers one upstream subscription and one buffer.
            return ObservableOperators.Share(reports.Where(r => r.UsagePage == 0xFF00 &&
                                             r.Usage == 0x1 &&
                                             r.Values.Length > 1)
                .SelectMany(report =>
                {
                    var values = report.Values;
                    buffer.AppendData(values.ToList());
                    // Each report yields at most one packet; ReadPacket clears the whole buffer,
                    // so bytes beyond the first complete packet are dropped.
                    if (buffer.HasCompletePacket())
                    {
                        var packet = buffer.ReadPacket();
                        return Observable.Return(packet);
                    }

                    return Observable.Empty<GnpPacket>();
                }
                ));
        }

        public static IObservable<GnpPacket> WhereIsEvent(this IObservable<GnpPacket> packets) =>
            packets.Where(m => m.Type == SourceKind.Event);
    }
}
