/*
 * Builds GNP request channels on top of a HID channel. CreateRootChannel probes addresses one
 * after another and keeps the first that answers an address query within 500 ms. That probe is
 * raced against the connection-lost signal. CreateNodeChannel wraps a parent channel in a filter
 * for a single address.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using App.CallControl;

namespace CallControlSupport
{
    internal static class GnpChannelFactory
    {
        /// <summary>
        /// Order matters: Core is probed first and Device last, and each address's position here
        /// becomes its channel's first sequence number.
        /// </summary>
        private static ReportFlags[] GnpAddresses = new[] { ReportFlags.Core, ReportFlags.Busylight, ReportFlags.UserControl, ReportFlags.Talk, ReportFlags.Device };
        /// <summary>
        /// Probes each GNP address in order and yields the first channel that answers the address
        /// query; fails if none answers or if the connection drops first.
        /// </summary>
        public static IObservable<IObservableRequestor> CreateRootChannel(IHidChannel channel, ITransport transport, string transportId, IObservable<Unit> connectionLost)
        {
            if (!GnpChannel.HasGnpDescriptor(channel))
            {
                return Observable.Throw<IObservableRequestor>(new FenlarioException("Device does not support GNP commands.", ErrorType.DeviceError));
            }
            const int responseTimeoutMs = 500;
            var addresses = GnpAddresses.ToObservable();
            // Concat subscribes to each deferred probe only after the previous one ends, so
            // addresses are tried one at a time, and Take(1) stops at the first success. For
            // example, if Core times out and Busylight answers, the result is the Busylight
            // channel with sequence number 1. If all five fail, the empty result becomes the
            // exception.
            IObservable<IObservableRequestor> rootChannel = ObservableOperators.ThrowIfEmpty(addresses.Select((address, i) => CreateGnpChannel(address, i)).Concat()
                .Take(1), new FenlarioException("No response while trying to create root GNP channel!", ErrorType.UnexpectedError));

            // Each connection-lost signal is turned into an error, so a disconnect during probing
            // fails the result.
            IObservable<IObservableRequestor> hidChannelConnectionLost = connectionLost.SelectMany(_ => Observable.Throw<GnpChannel>(
                new FenlarioException("Device was suddenly disconnected", ErrorType.DeviceError)));

            // Amb commits to whichever source notifies first; Publish().RefCount() lets concurrent
            // subscribers share a single probe run.
            return Observable.Amb(rootChannel, hidChannelConnectionLost).Publish().RefCount();

            IObservable<GnpChannel> CreateGnpChannel(ReportFlags address, int index) =>
                Observable.Defer(() =>
                {
                    // The position of the address in GnpAddresses becomes the channel's first
                    // sequence number.
                    var gnpChannel = new GnpChannel(channel, new GnpLockChannel(transport), transportId, address, (byte)index);
                    // Any failure, including a timeout, is swallowed into an empty sequence so
                    // that Concat moves on to the next address.
                    return gnpChannel
                        .Query<ReportFlags>(CommandDefinitions.AddressCommand, address, responseTimeoutMs)
                        .Select(_ => gnpChannel)
                        .Catch(Observable.Empty<GnpChannel>());
                });
        }

        public static IObservableRequestor CreateNodeChannel(IObservableRequestor parent, ReportFlags address)
        {
            return new FilteredDeviceEventSource(parent, address);
        }
    }
}
