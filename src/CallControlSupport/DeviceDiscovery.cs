/*
 * Turns a stream of newly attached connections into device objects and keeps them in a registry
 * that other code reads through Devices. An attachment is searched only if no registered device
 * already holds its connection id. Its name, product id and serial number are then read
 * asynchronously into a ConnectionRecord. A record matching no registered device becomes a new
 * DeviceModel fed into the registry. A record matching a registered device is attached to that
 * device as an extra connection. The registry is both the sink of the pipeline and the lookup its
 * filters consult, so each decision depends on what is registered when that record arrives.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ConnectionModels;
using Implementation;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;

namespace CallControlSupport
{
    internal class DeviceDiscovery
    {
        private readonly DeviceRegistry _currentDevices;
        private readonly ILogEventStream _reporter;
        private readonly DisconnectableCollection<IDevice> _devices;

        public DisconnectableCollection<IDevice> Devices => _devices;


        /// <summary>
        /// The lambdas below read _currentDevices when each item arrives, not when the query is
        /// built, so they rely on the registry assigned at the end of this constructor existing
        /// before the first attachment flows.
        /// </summary>
        public DeviceDiscovery(IObservable<AttachedConnection> attachments,
            ILogEventStream reporter)
        {
            _reporter = reporter;

            // Filter out connections we know already about and search the others for child devices

            var devicesNewToSdk = attachments
                .Where((data) => !_currentDevices.HasConnection(data.Connection.Id))
                .SelectMany((data) => SearchChildDevices(data));

            // Each record is checked by both this filter and the next one; they test opposite
            // outcomes of the same registry lookup.
            var sourceOfNewTopLevelDevices = devicesNewToSdk.Where(DeviceIsNew);

            // AddConnectionToDevice attaches the connection to the already registered device as a
            // side effect and passes the record on unchanged.
            var connectionsOfExistingDevices = devicesNewToSdk.Where(DeviceIsExisting)
                .Select(AddConnectionToDevice);

            // Every new device is handed connectionsOfExistingDevices, from which CreateNewDevice
            // keeps only records whose id matches its own.
            var deviceSource =
                sourceOfNewTopLevelDevices.Select((connectionData) => CreateNewDevice(connectionData, connectionsOfExistingDevices, _reporter));

            _currentDevices = new DeviceRegistry(deviceSource, _reporter);
            _devices = _currentDevices.Devices;
        }

        /// <summary>
        /// Waits for the parent's name, product id and serial number. It combines them with the
        /// vendor id, transport id, kind, descriptor and GNP address already on the parent, and
        /// emits a ConnectionRecord pairing that data with the parent connection. If the connection
        /// disconnects before the values arrive, Amb takes the disconnect branch. Its error is
        /// logged as a warning and replaced by an empty sequence, so no record is produced; an
        /// error in the value streams ends the same way.
        /// </summary>
        private IObservable<ConnectionRecord> SearchChildDevices(AttachedConnection parentData)
        {
            var productName = parentData.DeviceInfo.NameObservable;
            var productId = parentData.DeviceInfo.PidObservable;
            var serialNumber = parentData.DeviceInfo.SerialNumberObservable;

            var disconnectedEvents = parentData.Connection.OnDisconnect;

            var parentDisconnected = disconnectedEvents
                .SelectMany((result) =>
                    Observable.Throw<AttachedDevice>(new Exception(
                        $"Connection with ID {parentData.Connection.Id} disconnected")));

            // Zip pairs values by position: the first name, first pid and first serial number make
            // one device, the second of each the next.
            var deviceRecords = ObservableEx.Zip(productName, productId, serialNumber)
                .Select((result) =>
                {
                    var (name, pid, snr) = result;
                    var device = new AttachedDevice()
                    {
                        Name = name,
                        Pid = pid,
                        SerialNumber = snr,
                        Vid = parentData.DeviceInfo.Vid,
                        TransportId = parentData.DeviceInfo.TransportId
                    };

                    device.DeviceKind = parentData.DeviceInfo.DeviceKind;
                    device.Descriptor = parentData.DeviceInfo.Descriptor;
                    device.GnpAddress = parentData.DeviceInfo.GnpAddress;

                    return device;
                })
                .Amb(parentDisconnected)
                .Catch<AttachedDevice, Exception>((e) =>
                {
                    _reporter.LogMessage(
                        $"Failed to retrieve child connection information. Error: {e}.", LogLevel.Warning,
                        StackLayer.NetLib);
                    return Observable.Empty<AttachedDevice>();
                })
                .Select((deviceInfo) =>
                {
                    var deviceRecord = new ConnectionRecord();

                    deviceRecord.DeviceInfo = deviceInfo;
                    deviceRecord.Connection = parentData.Connection;

                    return deviceRecord;
                });

            return deviceRecords;
        }

        /// <summary>
        /// The connection stream starts with this record's own connection. It then carries the
        /// connection of every later record that MatchesSameDevice accepts, and the device is
        /// attached to its primary connection before being returned.
        /// </summary>
        private static IDevice CreateNewDevice(ConnectionRecord data,
            IObservable<ConnectionRecord> allKnownConnections,
            ILogEventStream reporter)
        {
            // Find any additional connections for this device.
            var pid = data.DeviceInfo.Pid;
            var name = data.DeviceInfo.Name;
            var serial = data.DeviceInfo.SerialNumber;
            var vid = data.DeviceInfo.Vid;
            var deviceType = data.DeviceInfo.DeviceKind;

            var secondaryConnections = allKnownConnections
                .Where((record) => MatchesSameDevice(data.DeviceInfo, record.DeviceInfo)).Select<ConnectionRecord, IConnection>((record) => record.Connection);
           
            var connections = Observable.Return<IConnection>(data.Connection).Concat(secondaryConnections);
           
            // And create the new device.
            var device = new DeviceModel(vid, pid, serial, name, deviceType, connections, reporter);

            // Attach the new device to its primary connection.
            ((IConnectionBridge)data.Connection).AttachDevice(device);

            return device;
        }

        /// <summary>
        /// DeviceId.Equals is a two-way prefix test, so vid 0x0A12, pid 3 with serials "AB" and
        /// "ABC" give "0A12:0003:AB" and "0A12:0003:ABC", which match.
        /// </summary>
        private static bool MatchesSameDevice(AttachedDevice info1, AttachedDevice info2)
        {
            var deviceId1 = DeviceId.DeviceIdFromData(info1.Vid, info1.Pid, info1.SerialNumber);
            var deviceId2 = DeviceId.DeviceIdFromData(info2.Vid, info2.Pid, info2.SerialNumber);

            return deviceId1.Equals(deviceId2);
        }

        /// <summary>
        /// Feeds the AttachManager's Attachments into a new discovery; the transport itself is not
        /// started here.
        /// </summary>
        public static DeviceDiscovery Create(ITransport transport, ILogEventStream reporter)
        {
            var attachManager = new AttachManager(transport, reporter);
            var deviceDiscovery = new DeviceDiscovery(attachManager.Attachments, reporter);
            return deviceDiscovery;
        }

        /// <summary>
        /// A fresh DeviceId is built for each record and looked up in the current registry
        /// snapshot; a null result means no registered device matches.
        /// </summary>
        private bool DeviceIsNew(ConnectionRecord data)
        {
            var deviceId = DeviceId.DeviceIdFromData(data.DeviceInfo.Vid, data.DeviceInfo.Pid,
                data.DeviceInfo.SerialNumber);
            var existingDevice = _currentDevices.FindDevice(deviceId);
            return existingDevice == null;
        }

        private bool DeviceIsExisting(ConnectionRecord data)
        {
            var deviceId = DeviceId.DeviceIdFromData(data.DeviceInfo.Vid, data.DeviceInfo.Pid,
                data.DeviceInfo.SerialNumber);
            var existingDevice = _currentDevices.FindDevice(deviceId);
            return existingDevice != null;
        }

        /// <summary>
        /// Looks the device up again rather than reusing the filter's result, and returns the
        /// record unchanged so it still reaches the connection filters of new devices.
        /// </summary>
        private ConnectionRecord AddConnectionToDevice(
            ConnectionRecord record)
        {
            var deviceId = DeviceId.DeviceIdFromData(record.DeviceInfo.Vid, record.DeviceInfo.Pid,
                record.DeviceInfo.SerialNumber);
            var existingDevice = _currentDevices.FindDevice(deviceId);
            ((IConnectionBridge)record.Connection).AttachDevice(existingDevice);
            return record;
        }
    }
}
