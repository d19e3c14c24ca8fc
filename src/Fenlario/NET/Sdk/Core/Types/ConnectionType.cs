namespace Fenlario.NET.Sdk.Core.Types
{
    /// <summary>
    /// A connection ConnectionType indicates if a (IDevice | IConnection) is represented over BlueTooth or USB ( incl. VoIP USB bridging ).
    /// The <see cref="Indirect"/>> ConnectionType, described connection that represent devices connected remotely to multiple host adapters (mono or multi link). E.g. a BT device represents a indirect connection when in active link/call with a host adapter ( BT dongle ).
    /// It can also be used to describe devices connected locally to multiple host adapters (multilink usb). The exact nature of the <see cref="Indirect"/> connection is up to the device vendor.
    /// To obtain the mono (incoming) connection at a BT device, iterate the the connections and pick the connection without a <see cref="ParentConnection"/>.
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// The order of values decides their numbers: Bluetooth 0, Indirect 1, Usb 2. Inserting a
        /// new value shifts the ones after it.
        /// </summary>
        Bluetooth,
        Indirect,
        Usb
    }
}
