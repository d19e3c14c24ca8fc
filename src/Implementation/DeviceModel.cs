/*
 * Models one device and the connections that belong to it. Incoming connections go into a
 * DisconnectableCollection, and its added, removed and full-list streams are exposed directly. A
 * disconnect signal is derived from the list stream, so the device counts as gone once its last
 * connection leaves. Device identity is built from vendor id, product id and serial number, and
 * IsEqual compares by that identity.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CallControlSupport;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace Implementation
{
    internal class DeviceModel : IDevice, IDisconnectable
    {
        private readonly string _name;
        private readonly int _vendorId;
        private readonly int _productId;
        private readonly string _serialNumber;
        private readonly DeviceType _type;
        private readonly DisconnectableCollection<IConnection> _connections;
        private readonly IObservable<IConnection> _connectionAdded;
        private readonly IObservable<IConnection> _connectionRemoved;
        private readonly IObservable<List<IConnection>> _connectionList;
        private readonly IObservable<Unit> _onDisconnect;

        public DeviceModel(int vendorId, int productId, string serialNumber, string name, DeviceType type,
            IObservable<IConnection> connections, ILogEventStream logger)
        {
            _vendorId = vendorId;
            _productId = productId;
            _serialNumber = serialNumber;
            _name = name;
            _type = type;
            // The collection takes ownership of the incoming connection stream and tracks
            // additions and removals. The logger is passed on to it.
            _connections = new DisconnectableCollection<IConnection>(connections, logger);
            _connectionAdded = _connections.Items;
            _connectionRemoved = _connections.RemovedItems;
            // The list stream also drives OnDisconnect. For lists [], [a], [a, b], [b], [] the
            // leading empty list is skipped and the final empty list fires it.
            _connectionList = _connections.ListStream;
            // Fires once, when the list that held connections becomes empty, and is replayed to
            // later subscribers.
            _onDisconnect = ObservableOperators.ShareReplayAndConnect(_connections.ListStream
                .SkipWhile(list => list.Count == 0)
                .Where(list => list.Count == 0)
                .Take(1)
                .ToUnit());
        }

        /// <summary>
        /// Recomputed on every read from the three identity fields, so two models of the same
        /// hardware get equal ids.
        /// </summary>
        public DeviceId Id
            => DeviceId.DeviceIdFromData(VendorId, ProductId, SerialNumber);

        public string Name
            => _name;

        public int VendorId
            => _vendorId;

        public int ProductId
            => _productId;

        public string SerialNumber
            => _serialNumber;

        public DeviceType Type
            => _type;

        public IObservable<IConnection> ConnectionAdded => _connectionAdded;
        public IObservable<IConnection> ConnectionRemoved => _connectionRemoved;
        public IObservable<List<IConnection>> ConnectionList => _connectionList;

        /// <summary>
        /// A copy taken at call time, not a live view of the collection.
        /// </summary>
        public List<IConnection> CurrentConnections => _connections.Snapshot();
        public IObservable<Unit> OnDisconnect => _onDisconnect;

        /// <summary>
        /// Any IDevice with an equal DeviceId matches, even a different object.
        /// </summary>
        public bool IsEqual(IDisconnectable obj)
        {
            return obj is IDevice device
                   && Id.Equals(device.Id);
        }
    }
}
