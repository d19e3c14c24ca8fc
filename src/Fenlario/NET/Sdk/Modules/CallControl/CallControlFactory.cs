/*
 * Public entry point for creating call-control sessions. The constructor starts the focus tracker,
 * registers the app and builds the observable of the first ready event's installed flag.
 * CreateCallControl checks that the device has a preferred connection, waits for that flag, and
 * uses it to choose whether the session is created directly or after a feature-report probe.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using App.CallControl;
using CallControlSupport;
using Implementation;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.DTOs.Events;
using Fenlario.NET.Sdk.Modules.CallControl;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace Fenlario.NET.Sdk.Modules.CallControl
{
    public class CallControlFactory
    {
        private readonly ITransport _transport;
        private readonly SoftphoneFocusTracker _focusTracker;
        private readonly ILogEventStream _logger;
        private readonly IObservable<bool> _fenlarioDirectInstalled;

        public CallControlFactory(IApi coreApi)
        {
            _logger = ((IApiBridge)coreApi).LogSource();
            _transport = ((IApiBridge)coreApi).TransportLayer();
            _focusTracker = new SoftphoneFocusTracker(_transport, _logger);
            _focusTracker.RegisterWithFenlarioDirect(coreApi.Config);
            _fenlarioDirectInstalled = ReadyEventMapper.SelectFenlarioDirectInstalled(coreApi.ReadyEvents);
        }

        public async Task<ICallControl> CreateCallControl(IDevice device)
        {
            LogExtensions.LogMessage(_logger, $"Creating ICallControl for {device.Name}", LogLevel.Info, StackLayer.NetLib);
            if (!SupportsCallControl(device))
                throw new FenlarioException($"Device {device.Name} does not support call control", ErrorType.FeatureNotSupported);
            // Each call subscribes to the ready stream again; FirstAsync waits for the first
            // session produced and throws if the stream completes without one.
            return await _fenlarioDirectInstalled
                .SelectMany(fenlarioDirectInstalled => CallControlSession2.Create(device, fenlarioDirectInstalled, _focusTracker.GetSoftphoneInFocus(), _transport, _logger))
                .FirstAsync();
        }

        public bool SupportsCallControl(IDevice device)
        {
            LogExtensions.LogMessage(_logger, $"Checking if {device.Name} has call control functionalities.", LogLevel.Info, StackLayer.NetLib);
            // Call control is reported as supported exactly when a preferred connection exists; no
            // capability of that connection is checked here.
            return DeviceConnectionHelper.GetPreferredConnection(device) != null;
        }
    }
}
