/*
 * Holds discovered devices in a DisconnectableCollection fed by the device stream. It answers
 * lookups by scanning a snapshot, either by connection id across every device's current
 * connections or by device id.
 */
using System;
using Implementation;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;

namespace CallControlSupport
{
    internal class DeviceRegistry
    {
        public readonly DisconnectableCollection<IDevice> Devices;

        public DeviceRegistry(IObservable<IDevice> deviceSource, ILogEventStream reporter)
        {
            Devices = new DisconnectableCollection<IDevice>(deviceSource, reporter);
        }

        public bool HasConnection(IConnectionId id)
        {
            return FindConnection(id) != null;
        }

        /// <summary>
        /// Returns the first connection with an equal id, cast to IConnectionBridge, or null when
        /// no device holds it.
        /// </summary>
        public IConnectionBridge FindConnection(IConnectionId id)
        {
            foreach (var device in Devices.Snapshot())
            {
                foreach (var connection in device.CurrentConnections)
                {
                    if (connection.Id.Equals(id))
                        return (IConnectionBridge)connection;
                }
            }

            return null;
        }

        public IDevice FindDevice(DeviceId id)
        {
            return Devices.Snapshot().Find((device) => device.Id.Equals(id));
        }
    }
}
