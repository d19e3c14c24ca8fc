/*
 * Sends GNP packets to a HID device and runs commands one at a time under a lock obtained from a
 * key-value store. Each command goes into a queue, and only the first one queued asks the store
 * for a token. When a token arrives, OnToken runs the head command, passing SendPacket, the parsed
 * packet stream and a completion callback. That callback releases the token, drops the head and
 * asks for a new token if commands remain. SendPacket serializes a packet and writes it in chunks
 * no larger than the GNP output report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallControlSupport;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.DTOs.Events;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace App.CallControl
{
    internal partial class GnpChannel : IObservableRequestor
    {
        /// <summary>
        /// GNP address used when the caller passes none.
        /// </summary>
        private readonly ReportFlags defaultAddress;

        /// <summary>
        /// Parsed once from the HID input here and handed to each command as its reply stream;
        /// events is filtered from it.
        /// </summary>
        private readonly IObservable<GnpPacket> packets;
        /// <summary>
        /// Only the parsed packets of type Event.
        /// </summary>
        private readonly IObservable<GnpPacket> events;

        /// <summary>
        /// Advanced only by NextSequence; being a byte, it wraps from 255 to 0.
        /// </summary>
        private byte sequence;
        private readonly IHidChannel hidChannel;

        /// <summary>
        /// Pending commands in order; the head stays here while it runs and is removed only by its
        /// completion callback.
        /// </summary>
        private readonly List<Action<PacketHandler, IObservable<GnpPacket>, CompletionHandler>> queue =
            new List<Action<PacketHandler, IObservable<GnpPacket>, CompletionHandler>>();

        /// <summary>
        /// Store from which a token is acquired before each command runs and under which it is
        /// released afterwards.
        /// </summary>
        private readonly IKeyValueStore gnpLock;
        /// <summary>
        /// Id of the GNP lock, the connection's transport id; the granted token is released under it.
        /// </summary>
        private readonly string lockId;

        public GnpChannel(IHidChannel channel, IKeyValueStore gnpLock, string lockId, ReportFlags address, byte initialSequence = 0)
        {
            hidChannel = channel;
            this.gnpLock = gnpLock;
            this.lockId = lockId;
            defaultAddress = address;
            packets = hidChannel.Input.ParsePackets();
            events = packets.WhereIsEvent();
            sequence = initialSequence;
        }

        public ReportFlags Address => defaultAddress;

        public IObservable<GnpPacket> Events => events;

        internal byte GetSequence()
        {
            return sequence;
        }

        public static bool HasGnpDescriptor(IHidChannel channel)
        {
            // Looks up the same output usage that SendPacket writes to, so support can be checked
            // before anything is sent.
            return channel.FindDescriptor(0xFF00, 1, ReportType.Output) != null;
        }

        private int NextSequence()
        {
            // Returns the value before the increment: starting at 0, successive calls return 0, 1,
            // 2.
            var current = (int)sequence;
            sequence++;
            return current;
        }

        private void Enqueue(Action<PacketHandler, IObservable<GnpPacket>, CompletionHandler> command)
        {
            queue.Add(command);
            // A longer queue means a command is already running or waiting for its token, and that
            // command's completion callback will request the next token.
            if (queue.Count > 1)
            {
                return;
            }

            RequestToken();
        }

        private void RequestToken()
        {
            gnpLock.Acquire(lockId).Subscribe(OnToken);
        }

        public void Post<E>(IEncoder<E> encoder, E value, ReportFlags? address)
        {
            var packet = new GnpPacket(
                address ?? Address,
                0,
                0,
                encoder.Index,
                encoder.Channel,
                encoder.Encoder(value),
                0);

            // Sends the packet once and does not read replies; onDone runs in finally, so the
            // token is released and the queue advances even if send throws.
            void run(PacketHandler send, IObservable<GnpPacket> replies, CompletionHandler onDone)
            {
                try
                {
                    send(packet);
                }
                finally
                {
                    onDone();
                }
            }

            Enqueue(run);
        }

        private void OnToken(string token)
        {
            void OnDone()
            {
                // Releases the token first so the lock is free before the next request asks for
                // it.
                gnpLock.Release(lockId, token);

                // The finished head is removed before the next token is asked for, so a grant that
                // arrives at once runs the command waiting behind it.
                if (queue.Count > 0)
                {
                    queue.RemoveAt(0);
                }

                if (queue.Count > 0)
                {
                    RequestToken();
                }
            }

            // A token that arrives with an empty queue is neither used nor released.
            if (queue.Count > 0)
            {
                // The head is not removed here, so Enqueue keeps seeing a non-empty queue and
                // requests no second token while this command runs.
                Action<PacketHandler, IObservable<GnpPacket>, CompletionHandler> command = queue[0];

                command(SendPacket, packets, OnDone);
            }
        }

        private void SendPacket(GnpPacket packet)
        {
            var hidUsage = hidChannel.FindDescriptor(0xFF00, 1, ReportType.Output);
            if (hidUsage == null)
            {
                throw new FenlarioException("Cannot send GNP packets to this device.", ErrorType.DeviceError);
            }

            var reportSize = hidUsage.ReportSize;

            var pdu = PacketSerializer.Serialize(packet);
            var length = pdu.Length;

            var startIndex = 0;
            // The do-while writes at least one report, even for an empty PDU. Example: a 100-byte
            // PDU with a 64-byte report size goes out as 64 bytes, then 36.
            do
            {
                var chunkLength = Math.Min(length - startIndex, reportSize);
                var bytes = pdu.Skip(startIndex).Take(chunkLength).ToArray();
                startIndex += bytes.Length;

                hidChannel.Output(0xFF00, 1, bytes);

            } while (startIndex < length);
        }

        /// <summary>
        /// Callback a command uses to transmit a packet; OnToken binds it to SendPacket.
        /// </summary>
        private delegate void PacketHandler(GnpPacket packet);
        /// <summary>
        /// Must be called once when a command finishes; it releases the lock token and starts the
        /// next queued command.
        /// </summary>
        private delegate void CompletionHandler();
    }
}
