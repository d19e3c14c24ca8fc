/*
 * Turns transport attach events into AttachedConnection records, both for devices on the transport
 * and for devices reached through a dongle. Each DTOEventAttach is paired with a detach signal:
 * the first DTOEventDetach carrying the same transport id. Connect then builds a HID channel and a
 * requestor for the device, queries its device type, and emits one connection once both are known.
 * Dongle connections whose HID channel has a GNP descriptor go to the child-attachment provider.
 * The provider's results are merged with the direct connections into Attachments, and all of this
 * is wired in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using App.CallControl;
using ConnectionModels;
using Implementation;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.DTOs.Events;

namespace CallControlSupport
{
    internal class AttachManager
    {
        private readonly IObservable<AttachedConnection> attachments;
        private readonly ITransport transport;
        private readonly ILogEventStream logger;

        /// <summary>
        /// Factories taken from the constructor. The two-argument constructor fills them with the
        /// default channel and connection builders.
        /// </summary>
        private readonly Func<IConnectionId, List<HidUsage>, ITransport, IHidChannel> hidChannelProvider;
        private readonly Func<IHidChannel, ITransport, string, IObservable<Unit>, IObservable<IObservableRequestor>> dataChannelProvider;
        private readonly Func<IConnectionId, ConnectionType, IHidChannel, IObservableRequestor, IObservable<Unit>, IConnection, IConnectionBridge> connectionProvider;

        private static IHidChannel CreateHidChannel(IConnectionId connectionId, List<HidUsage> descriptor, ITransport transport)
        {
            return new HidChannel(connectionId, descriptor, transport);
        }

        /// <summary>
        /// Default child provider: a new AttachPipeline over the dongle's connection yields the
        /// devices attached behind it.
        /// </summary>
        private static IObservable<AttachedConnection> CreateChildAttachments(AttachedConnection attached)
        {
            return new AttachPipeline(attached.DeviceInfo, attached.Connection).Attachments;
        }

        public IObservable<AttachedConnection> Attachments => attachments;

        /// <summary>
        /// Uses the default factories: real HID channels, the root GNP channel, AttachPipeline for
        /// children and Connection.Create.
        /// </summary>
        public AttachManager(ITransport transport, ILogEventStream logger) : this(transport, logger, CreateHidChannel, GnpChannelFactory.CreateRootChannel, CreateChildAttachments, Connection.Create) {}

        public AttachManager(ITransport transport, ILogEventStream logger, Func<IConnectionId, List<HidUsage>, ITransport, IHidChannel> hidChannelProvider, Func<IHidChannel, ITransport, string, IObservable<Unit>, IObservable<IObservableRequestor>> dataChannelProvider, Func<AttachedConnection, IObservable<AttachedConnection>> childAttachmentProvider, Func<IConnectionId, ConnectionType, IHidChannel, IObservableRequestor, IObservable<Unit>, IConnection, IConnectionBridge> connectionProvider)
        {
            this.hidChannelProvider = hidChannelProvider;
            this.dataChannelProvider = dataChannelProvider;
            this.connectionProvider = connectionProvider;
            this.transport = transport;
            this.logger = logger;

            var attachEvents = transport.ConsoleAppEvent.OfType<DTOEventAttach>();
            // Shared so the dongle filter below and the final merge reuse one pipeline rather than
            // each running Connect for every attach.
            var directAttachments = ObservableOperators.Share(attachEvents.Select(attach =>
            {
                // Built once per attach, so Connect, the connection and its requestor all get this
                // same detach signal. Take(1) completes it after the first detach with the
                // attach's transport id.
                var detach = ObservableOperators.ShareReplayAndConnect(
                    ObservableOperators.ToUnit(this.transport.ConsoleAppEvent.OfType<DTOEventDetach>().Where(d => d.Id == attach.TransportId)).Take(1),
                    -1);
                return (attach: attach, detach: detach);
            }).SelectMany(evt => Connect(evt.attach, evt.detach, 3, 100)));

            // The cast assumes the connection provider returns an IConnectionBridge, which is
            // needed to reach its HID channel.
            var childAttachments = directAttachments
                .Where(a => a.DeviceInfo.DeviceKind == DeviceType.Dongle)
                .Where(a => GnpChannel.HasGnpDescriptor(((IConnectionBridge)a.Connection).HidChannel))
                .SelectMany(a => childAttachmentProvider(a));

            // Shared without a replay: a subscriber sees the attachments made after it joins.
            attachments = ObservableOperators.Share(Observable.Merge(directAttachments, childAttachments));
        }

        /// <summary>
        /// Produces at most one connection for the attach. A device-type query that still fails
        /// after the retries set by retries and delay gives DeviceType.Any, so the attach is not
        /// dropped.
        /// </summary>
        private IObservable<AttachedConnection> Connect(DTOEventAttach attach, IObservable<Unit> detach, int retries = 3, int delay = 100)
        {
            var transportId = attach.TransportId;
            var descriptor = attach.Descriptor;
            var connectionId = new TransportConnectionId(transportId);
            var hidChannel = hidChannelProvider(connectionId, descriptor, transport);

            // If building the data channel fails, a warning is logged and an UnsupportedGnpDevice
            // takes its place. The device still gets a connection, just without GNP traffic. The
            // result is shared because deviceTypes and the Zip below both consume it.
            var requestors = ObservableOperators.ShareLast(
                dataChannelProvider(hidChannel, transport, transportId, detach).Catch<IObservableRequestor, Exception>(e =>
                {
                    LogExtensions.LogMessage(logger, string.Format("An error occurred while creating a IGnpChannel: {0}. GNP communication won't be possible.", e), LogLevel.Warning, StackLayer.NetLib);
                    return Observable.Return<IObservableRequestor>(new UnsupportedGnpDevice());
                }));

            // Errors left after the retry policy are replaced with DeviceType.Any.
            var deviceTypes = requestors
                .SelectMany(requestor => requestor.Query<DeviceType>(CommandDefinitions.DeviceTypeCommand, null, 2500))
                .RetryWhen(ObservableOperators.CreateRetryDelay(retries, delay))
                .Catch(Observable.Return(DeviceType.Any));

            // Zip pairs the requestor with its device type. TakeUntil(detach) drops the attach if
            // the device leaves before both are ready.
            return ObservableEx.Zip(requestors, deviceTypes).TakeUntil(detach).Select(result =>
            {
                var requestor = result.Item1;
                var deviceType = result.Item2;
                var info = new ChildConnectionInfo
                {
                    TransportId = attach.TransportId,
                    Vid = attach.Vid
                };
                // Pid, name and serial come straight from the attach event. They are wrapped as
                // single-value observables to fit ChildConnectionInfo, which for child devices
                // holds queried values.
                info.PidObservable = Observable.Return<int>(attach.Pid);
                info.NameObservable = Observable.Return<string>(attach.Name);
                info.SerialNumberObservable = Observable.Return<string>(attach.SerialNumber);
                info.Descriptor = attach.Descriptor;
                info.GnpAddress = requestor.Address;
                info.DeviceKind = deviceType;
                // ConnectionType.Usb with a null parent marks a direct connection, unlike the
                // Indirect children made in AttachPipeline.
                var connection = connectionProvider(connectionId, ConnectionType.Usb, hidChannel, requestor, detach, null);
                return new AttachedConnection
                {
                    DeviceInfo = info,
                    Connection = connection
                };
            });
        }
    }
}
