/*
 * Discovers and tracks devices attached behind a parent connection. It watches the parent's
 * requestor events for Configuration attach notices and builds child info for each with attachGen.
 * Each child gets a detach signal: its matching detach notice or the parent's disconnect,
 * whichever comes first. It also gets an indirect connection that shares the parent's HID channel.
 * The whole stream ends when the parent disconnects, and the constructor posts a ConfigWrite once
 * the pipeline is defined.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ConnectionModels;
using Implementation;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.Core.Types;

namespace CallControlSupport
{
    internal partial class AttachPipeline
    {
        private readonly IConnectionBridge parent;
        private readonly Func<IConnectionId, ConnectionType, IHidChannel, IObservableRequestor, IObservable<Unit>, IConnection, IConnectionBridge> connectionProvider;
        private readonly Func<IObservableRequestor, ReportFlags, IObservableRequestor> channelProvider;
        private readonly IObservable<AttachedConnection> attachments;

        /// <summary>
        /// Transport id, vid and descriptor are copied from the parent. Pid, name and serial are
        /// queries sent to the child's address, each with a 1000 timeout, 3 retries and a 100 delay
        /// as passed here.
        /// </summary>
        public static ChildConnectionInfo CreateDeviceInfo(IObservableRequestor requestor, ChildConnectionInfo parentInfo, DeviceType deviceType, ReportFlags address)
        {
            var attach = new ChildConnectionInfo
            {
                TransportId = parentInfo.TransportId,
                Vid = parentInfo.Vid
            };
            attach.PidObservable = QueryWithRetry<int>(requestor, CommandDefinitions.ProductIdCommand, address, 1000, 3, 100);
            attach.NameObservable = QueryWithRetry<string>(requestor, CommandDefinitions.ProductNameCommand, address, 1000, 3, 100);
            attach.SerialNumberObservable = QueryWithRetry<string>(requestor, CommandDefinitions.SerialNumberCommand, address, 1000, 3, 100);
            attach.Descriptor = parentInfo.Descriptor;
            attach.DeviceKind = deviceType;
            attach.GnpAddress = address;
            return attach;
        }

        public IObservable<AttachedConnection> Attachments => attachments;

        /// <summary>
        /// Uses the default info builder, Connection.Create and the GNP node channel.
        /// </summary>
        public AttachPipeline(ChildConnectionInfo info, IConnection connection) : this(info, connection, CreateDeviceInfo, Connection.Create, GnpChannelFactory.CreateNodeChannel) {}

        public AttachPipeline(ChildConnectionInfo info, IConnection connection, Func<IObservableRequestor, ChildConnectionInfo, DeviceType, ReportFlags, ChildConnectionInfo> attachGen, Func<IConnectionId, ConnectionType, IHidChannel, IObservableRequestor, IObservable<Unit>, IConnection, IConnectionBridge> connectionProvider, Func<IObservableRequestor, ReportFlags, IObservableRequestor> channelProvider)
        {
            // A direct cast, so a connection that is not an IConnectionBridge throws
            // InvalidCastException here.
            parent = (IConnectionBridge)connection;
            this.connectionProvider = connectionProvider;
            this.channelProvider = channelProvider;

            // The Configuration command with subcommand 1 is an attach notice. Payload byte 0 is the device type
            // and byte 1 the address, which also keys the matching detach.
            var attachIds = parent.Requests.Events
                .Where(packet => packet.Command == (byte)ReportKind.Configuration && packet.Subcommand == 1)
                .Select(packet => (packet.Payload[0], packet.Payload[1]));
            // The two payload bytes are cast to DeviceType and ReportFlags and passed to attachGen
            // along with the parent's info.
            var childInfos = attachIds.Select(ids =>
                attachGen(parent.Requests, info, (DeviceType)ids.Item1, (ReportFlags)ids.Item2));

            attachments = childInfos.Select(childInfo =>
            {
                // A detach matches only when payload byte 1 equals this child's address, so two
                // children with the same address would both end on one detach.
                var detachMessage = ObservableOperators.ToUnit(parent.Requests.Events
                    .Where(packet => packet.Command == (byte)ReportKind.Configuration && packet.Subcommand == 2 && packet.Payload[1] == (byte)childInfo.GnpAddress)
                    .Take(1));
                // Amb follows whichever source signals first, and Take(1) makes the detach fire
                // once.
                var detach = Observable.Amb(detachMessage, connection.OnDisconnect).Take(1);
                return (attach: childInfo, detach: detach);
            }).SelectMany(attachAndDetach =>
                ObservableEx.Zip(Observable.Return(attachAndDetach.attach), CreateConnection(attachAndDetach.attach, attachAndDetach.detach))
            ).Select(attachAndConnection => new AttachedConnection
            {
                DeviceInfo = attachAndConnection.Item1,
                Connection = attachAndConnection.Item2
            }).TakeUntil(connection.OnDisconnect);

            // The value returned by Post is not kept, and the constructor does not wait for any
            // reply.
            parent.Requests.Post<int[]>(CommandDefinitions.ConfigWrite, Array.Empty<int>(), null);
        }

        /// <summary>
        /// Child ids combine the parent's transport id with the address, so the address must be
        /// unique per parent.
        /// </summary>
        private IObservable<IConnectionBridge> CreateConnection(ChildConnectionInfo attach, IObservable<Unit> detach)
        {
            var address = attach.GnpAddress;
            // The child's requestor is derived from the parent's requestor and the child's
            // address, so child traffic travels over the parent link.
            var requestor = channelProvider(parent.Requests, address);
            var connectionId = new ChildConnectionId((TransportConnectionId)parent.Id, address);
            // Indirect type, the parent's HID channel and the parent itself mark this as a child
            // connection.
            var childConnection = connectionProvider(connectionId, ConnectionType.Indirect, parent.HidChannel, requestor, detach, parent);
            // Wrapped so the Zip in the constructor can pair it with the child's info.
            return Observable.Return(childConnection);
        }
    }
}
