/*
 * Adapts one device connection to the easy call control interface by forwarding each call action
 * to a controller taken from the service accessors. The constructor takes the mute and ring
 * streams from the shared call-state holder and arranges one teardown on the first disconnect
 * signal, unless the lifecycle reports disconnection first. It then builds the signal handler and
 * subscribes it. Subclasses supply StartCall. ApplyInitialState checks that mute or hold is only
 * asked for with at least one ongoing call before it hands the state to the state coordinator.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CallControlSupport;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Modules.EasyCallControl.Types;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace App.CallControl
{
    /// <summary>
    /// Base implementation of easy call control for a single device connection.
    /// </summary>
    internal abstract class EasyCallBase : IEasyCallControlBase
    {
        private readonly IConnection _connection;
        private readonly IObservable<Unit> _onDisconnect;
        private readonly IObservable<MuteState> _onMuteState;
        private readonly IObservable<bool> _onRingState;
        internal readonly CallSignalHandler Monitor;
        private readonly IServiceAccessors _services;
        private readonly ILogEventStream _logger;

        protected EasyCallBase(
            IConnection connection,
            IObservable<Unit> onDisconnect,
            IObservable<ICallControlSignal> onSignal,
            IServiceAccessors services,
            CallControlStreams callStateHolder,
            ILogEventStream logger,
            bool outgoingFlashTriggersTransfer = true)
        {
            _logger = logger;
            _connection = connection;
            _onDisconnect = onDisconnect;
            _onMuteState = callStateHolder.GetMuteStateStream();
            _onRingState = callStateHolder.GetIsRingingStream();

            _services = services;

            // Only the first disconnect event triggers teardown, and it passes false so this path
            // does not try to release the call lock; TakeUntil drops the subscription once the
            // lifecycle's Disconnected stream emits.
            _onDisconnect
                .Take(1)
                .TakeUntil(_services.GetLifecycle().Disconnected)
                .Subscribe(_ => Teardown(false));

            // The handler is given the state subject from the same holder that supplies MuteState
            // and RingState.
            Monitor = new CallSignalHandler(
                callStateHolder.GetStateSubject(), services, onSignal, outgoingFlashTriggersTransfer, logger);

            // Subscribing here means signals are handled from the moment the object is
            // constructed.
            Monitor.SubscribeToSignals();
        }

        /// <inheritdoc />
        public IConnection Connection => _connection;

        /// <inheritdoc />
        public IObservable<Unit> OnDisconnect => _onDisconnect;

        /// <inheritdoc />
        public IObservable<MuteState> MuteState => _onMuteState;

        /// <inheritdoc />
        public IObservable<bool> RingState => _onRingState;

        /// <inheritdoc />
        public Task EndCall()
        {
            return _services.GetCallController().EndCall(false);
        }

        /// <inheritdoc />
        public Task Mute()
        {
            return _services.GetMuteController().SetMuteStateAsync(Fenlario.NET.Sdk.Modules.EasyCallControl.Types.MuteState.Muted);
        }

        /// <inheritdoc />
        public Task Unmute()
        {
            return _services.GetMuteController().SetMuteStateAsync(Fenlario.NET.Sdk.Modules.EasyCallControl.Types.MuteState.Unmuted);
        }

        /// <inheritdoc />
        public Task RejectIncomingCall()
        {
            return _services.GetIncomingCallController().RejectAsync();
        }

        /// <inheritdoc />
        public Task<bool> SignalIncomingCall(int ringTimeout = 15000)
        {
            // The timeout is passed through unchanged; the returned bool is whatever the
            // incoming-call controller reports.
            return _services.GetIncomingCallController().WaitForCallStateAsync(ringTimeout);
        }

        /// <inheritdoc />
        public void Teardown(bool tryReleaseCallLock = true)
        {
            // Callers default to trying to release the call lock; the automatic disconnect wiring
            // in the constructor passes false.
            _services.GetLifecycle().SetDisconnect(tryReleaseCallLock);
        }

        /// <inheritdoc />
        public abstract Task StartCall();

        public async Task ApplyInitialState(uint ongoingCalls, bool isMuted = false, bool isOnHold = false)
        {
            // ongoingCalls 0 with isMuted true is rejected here; 0 with both flags false, or 1
            // with either flag true, goes on to the coordinator.
            if (0 == ongoingCalls && (isMuted || isOnHold))
            {
                var msg =
                    $"Unable to set initial state: IsMuted or IsOnHold cannot be true unless a call is started.\nSet CallActive to true for SingleCallControl, or OngoingCalls to 1 or more for MultiCallControl.";
                // The message is logged before the throw, so the usage error reaches the log
                // stream even if the caller swallows the exception.
                LogExtensions.LogMessage(_logger, msg, LogLevel.Error, StackLayer.NetLib);
                throw new FenlarioException(msg, ErrorType.SdkUsageError);
            }

            await _services.GetStateCoordinator().SetMuteHoldStateAsync(ongoingCalls, isMuted, isOnHold);
        }
    }
}
