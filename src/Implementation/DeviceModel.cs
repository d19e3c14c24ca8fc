using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CallControlSupport;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Core.Internal.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace Implementation
{
    /// <summary>
    /// A device with its connections; its identity is vendor id, product id and serial number, so
    /// devices with equal values count as the same.
    /// </summary>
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

        /// <summary>
        /// A new DeviceId is built on every read, so compare it with Equals, never by reference.
        /// </summary>
        public DeviceId Id
            => DeviceId.Create(VendorId, ProductId, SerialNumber);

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
        /// Returns a snapshot copy, so enumerating it is unaffected by connections arriving or
        /// leaving.
        /// </summary>
        public List<IConnection> CurrentConnections => _connections.Snapshot();
        public IObservable<Unit> OnDisconnect => _onDisconnect;

        public bool IsEqual(IDisconnectable obj)
        {
            return obj is IDevice device
                   && Id.Equals(device.Id);
        }
    }
}
