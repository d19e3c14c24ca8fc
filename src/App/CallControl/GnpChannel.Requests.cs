using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CallControlSupport;

namespace App.CallControl
{
    internal partial class GnpChannel
    {
        public IObservable<R> Query<R>(IProjection<R> projection, ReportFlags? address, int timeout = 2500)
            => Request(projection, Array.Empty<byte>(), address, timeout).Select(projection.Projection);

        public IObservable<R> QueryWith<R, W>(IReadWriteCommand<R, W> command, W value, ReportFlags? address, int timeout = 2500)
            => Request(command, command.Encoder(value), address, timeout).Select(command.Projection);

        /// <summary>
        /// True when the device answers, false when it does not answer within the timeout.
        /// </summary>
        public IObservable<bool> Send<W>(IEncoder<W> encoder, W value, ReportFlags? address, int timeout = 2500)
            => Request(encoder, encoder.Encoder(value), address, timeout)
                .Select(_ => true)
                .Catch<bool, TimeoutException>(_ => Observable.Return(false));

        /// <summary>
        /// Each subscription queues one Request packet; it is sent while the GNP lock token is held,
        /// and the queue moves on when its response, a Nack or the timeout ends the wait.
        /// </summary>
        private IObservable<GnpPacket> Request(IByteValues command, byte[] payload, ReportFlags? address, int timeout)
            => Observable.Create<GnpPacket>(observer =>
            {
                var packet = new GnpPacket(address ?? Address, ReportFlags.None, SourceKind.Request,
                    command.Index, command.Channel, payload, NextSequence());
                var wait = new SingleAssignmentDisposable();

                void run(PacketHandler send, IObservable<GnpPacket> replies, CompletionHandler onDone)
                {
                    // Released once: on the response, Nack or timeout, or when the caller has
                    // stopped waiting (then the next command must not wait for this one forever).
                    if (wait.IsDisposed)
                    {
                        onDone();
                        return;
                    }
                    var released = 0;
                    void release()
                    {
                        if (Interlocked.Exchange(ref released, 1) == 0)
                            onDone();
                    }

                    wait.Disposable = replies
                        .FirstResponseTo(packet)
                        .ThrowOnNack()
                        .Timeout(TimeSpan.FromMilliseconds(timeout))
                        .DoAfterTermination(release)
                        .Finally(release)
                        .Subscribe(observer);
                    try
                    {
                        send(packet);
                    }
                    catch (Exception e)
                    {
                        // A packet that cannot be sent fails this request and releases the queue.
                        observer.OnError(e);
                        wait.Dispose();
                    }
                }

                Enqueue(run);
                return wait;
            });
    }
}
