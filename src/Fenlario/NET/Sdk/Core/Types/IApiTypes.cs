using System.Reactive;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using NuGet.Versioning;

namespace Fenlario.NET.Sdk.Core.Types
{

    /// <summary>
    /// Any device discovered by the SDK can be accessed via the Api. The Api is, in its core functionality, a factory for generating access to a device and its connections
    /// </summary>
    public interface IApi
    {
        /// <summary>
        /// Emits one device at a time, as each is added.
        /// </summary>
        IObservable<IDevice> DeviceAdded { get; }
        IObservable<IDevice> DeviceRemoved { get; }
        /// <summary>
        /// Emits the whole list each time it changes.
        /// </summary>
        IObservable<List<IDevice>> DeviceList { get; }
        /// <summary>
        /// A snapshot of the current devices, with no subscription.
        /// </summary>
        List<IDevice> CurrentDevices { get; }
        SemanticVersion GetSdkVersion();
        /// <summary>
        /// Asks the helper for its version, so the result can only come once the helper responds;
        /// it is nullable.
        /// </summary>
        Task<SemanticVersion?> GetDeviceConnectorVersion();
        Config Config { get; }
        /// <summary>
        /// Ready notifications that come from the helper's "ready" event.
        /// </summary>
        IObservable<EventReady> ReadyEvents { get; }
        IObservable<LogEvent> LogEvents { get; }
    }

    /// <summary>
    /// A consumable entity that serves a purpose, e.g. call control.
    /// </summary>
    /// <remarks>
    /// Consider a device B as the set of links (l1..ln) made up of physical connections to a host adapter (ha1...hn)
    /// where one of the links is the active ( as in I can control this ) B l1 <-> ha1, other physical connections B l2 <-> ha2, hans B ln <-> han, do not represent
    /// an active link or IConnection. Physical connections is neither the same as connections, instead a physical connection
    /// may show as a connection having a parent with possible children
    /// </remarks>
    public interface IConnection : IDisconnectable
    {
        /// <summary>
        /// Identifies the link. IsChild marks connections that have a parent.
        /// </summary>
        public IConnectionId Id { get; }
        public ConnectionType Type { get; }
        public IDevice Device { get; }

        /// <summary>
        /// May or may not be present. If other connections (sub/child connections) have this connection as their parent they are peers on those connections, e.g. parent = usb, child = bluetooth
        /// </summary>
        public IConnection? ParentConnection { get; }
    }

    /// <summary>
    /// Restated here so that implementations override equality; ids are used as keys.
    /// </summary>
    public interface IConnectionId
    {
        bool IsChild { get; }
        string TransportId { get; }

        bool Equals(object? obj);

        int GetHashCode();

        string ToString();
    }

    /// <summary>
    /// A unique DeviceId is provided, the remaining properties are basic attributes of a device which can be used for instance to show info on a UI
    /// </summary>
    public interface IDevice : IDisconnectable
    {
        /// <summary>
        /// A stable identity; HID input reports use it to address the device.
        /// </summary>
        DeviceId Id { get; }
        string Name { get; }
        int VendorId { get; }
        int ProductId { get; }
        string SerialNumber { get; }
        DeviceType Type { get; }
        IObservable<IConnection> ConnectionAdded { get; }
        IObservable<IConnection> ConnectionRemoved { get; }
        IObservable<List<IConnection>> ConnectionList { get; }
        /// <summary>
        /// A snapshot; ConnectionList emits each change.
        /// </summary>
        List<IConnection> CurrentConnections { get; }
    }
}
