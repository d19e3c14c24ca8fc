/*
 * Builds the SDK's public entry point from device discovery, the transport and a log stream. The
 * constructor fills the fields in order: it exposes the discovery collection's streams, builds a
 * shared, replayed stream of connector ready events and passes it to the VersionChecker. It then
 * forwards connector log messages into the log stream and validates the config as its last step.
 * Later calls only read these streams or ask VersionChecker for versions.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CallControlSupport;
using Fenlario.NET.Sdk.DTOs.Events;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Comm;
using NuGet.Versioning;

namespace Implementation
{
    internal class Api : IApiBridge, IApi
    {
        private readonly Config config;
        private readonly IObservable<EventReady> _readyEvents;
        private readonly IObservable<IDevice> _deviceAdded;
        private readonly IObservable<IDevice> _deviceRemoved;
        private readonly IObservable<List<IDevice>> _deviceList;
        private readonly ITransport _transport;
        private readonly ILogEventStream _logStream;
        private readonly VersionChecker _versionChecker;
        private readonly DeviceDiscovery _deviceDiscovery;

        public Api(DeviceDiscovery deviceDiscovery, ITransport transport, ILogEventStream logStream, Config config)
        {
            // A null config becomes one with all keys null. Validation then logs "missing key"
            // warnings instead of throwing.
            this.config = config ?? new Config();
            _deviceDiscovery = deviceDiscovery;
            _transport = transport;
            _logStream = logStream;
            _deviceAdded = deviceDiscovery.Devices.Items;
            _deviceRemoved = deviceDiscovery.Devices.RemovedItems;
            _deviceList = deviceDiscovery.Devices.ListStream;
            // Replayed, so factories made after the connector's ready event still read it.
            _readyEvents = ObservableOperators.ShareReplayAndConnect(transport.ConsoleAppEvent.OfType<DTOEventReady>()
                .Select(ready => new EventReady { Version = ready.Version, FenlarioDirectInstalled = ready.FenlarioDirectInstalled }));
            _versionChecker = new VersionChecker(_readyEvents, logStream);
            // Each connector log message is re-posted to the SDK log stream. A level or layer that
            // cannot be parsed falls back to Info and NativeConsole.
            transport.ConsoleAppEvent.OfType<DTOEventLog>()
                .Subscribe(log => LogHandler(new LogEvent(log.Message, ParseLogField(log.Level, LogLevel.Info), ParseLogField(log.Layer, StackLayer.NativeConsole))));
            // Validation runs after the subscriptions exist. A FenlarioException of any type other
            // than InitError escapes from here and aborts construction.
            ConfigValidator.ValidateConfig(this.config, logStream);
        }

        public Config Config => config;
        public IObservable<EventReady> ReadyEvents => _readyEvents;
        public IObservable<IDevice> DeviceAdded => _deviceAdded;
        public IObservable<IDevice> DeviceRemoved => _deviceRemoved;
        public IObservable<List<IDevice>> DeviceList => _deviceList;
        /// <summary>
        /// Returns a copy at call time, so later device changes do not show up in the returned
        /// list.
        /// </summary>
        public List<IDevice> CurrentDevices => _deviceDiscovery.Devices.Snapshot();

        public ITransport TransportLayer() => _transport;
        /// <summary>
        /// Reads LogSource().Events on each access, so SDK and connector messages arrive in one
        /// stream.
        /// </summary>
        public IObservable<LogEvent> LogEvents => LogSource().Events;
        public ILogEventStream LogSource() => _logStream;

        public SemanticVersion GetSdkVersion() => _versionChecker.SdkVersion;

        public async Task<SemanticVersion> GetDeviceConnectorVersion()
        {
            // The task completes when the version checker's connector-version stream yields its
            // first value.
            return await _versionChecker.ConnectorVersions.FirstAsync();
        }

        #region Log api

        /// <summary>
        /// Posts into the same stream that LogEvents exposes.
        /// </summary>
        private void LogHandler(LogEvent logEvent)
        {
            this.LogSource().Post(logEvent);
        }

        /// <summary>
        /// The connector names levels and layers in lower case with dashes, e.g. "native-console".
        /// </summary>
        private static T ParseLogField<T>(string value, T fallback) where T : struct, Enum
            => Enum.TryParse(value?.Replace("-", ""), true, out T parsed) ? parsed : fallback;

        #endregion
    }
}
