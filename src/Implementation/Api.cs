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
    /// <summary>
    /// Facade for the kit: it exposes config, readiness, device add/remove/list streams, logging
    /// and versions through fields that never change after construction.
    /// </summary>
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

        public Config Config => config;
        public IObservable<EventReady> ReadyEvents => _readyEvents;
        public IObservable<IDevice> DeviceAdded => _deviceAdded;
        public IObservable<IDevice> DeviceRemoved => _deviceRemoved;
        public IObservable<List<IDevice>> DeviceList => _deviceList;
        /// <summary>
        /// Returns a snapshot of the discovered devices, so later arrivals or removals do not
        /// change a list already handed out.
        /// </summary>
        public List<IDevice> CurrentDevices => _deviceDiscovery.Devices().Snapshot();

        public ITransport TransportLayer() => _transport;
        public IObservable<LogEvent> LogEvents => LogSource().Events();
        public ILogEventStream LogSource() => _logStream;

        public SemanticVersion GetSdkVersion() => _versionChecker.SdkVersion();

        /// <summary>
        /// Completes with the first connector version the checker emits; if the sequence ends
        /// without a value, FirstAsync throws.
        /// </summary>
        public async Task<SemanticVersion> GetDeviceConnectorVersion()
        {
            return await _versionChecker.ConnectorVersions().FirstAsync();
        }

        #region Log api

        /// <summary>
        /// Forwards log events into the same stream that LogEvents exposes to subscribers.
        /// </summary>
        private void LogHandler(LogEvent logEvent)
        {
            this.LogSource().Post(logEvent);
        }

        #endregion
    }
}
