using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CallControlSupport;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;
using Fenlario.NET.Sdk.Modules.EasyCallControl.Types;

namespace App.CallControl;

/// <summary>
/// Maps device signals into call-control actions.
/// Ignores signals the host is currently awaiting, then executes the appropriate action for the current call state.
/// </summary>
internal class CallSignalHandler : CallStateBase
{
    private readonly IServiceAccessors _services;
    private readonly IObservable<ICallControlSignal> _signalObservable;
    private readonly bool _outgoingFlashTriggersTransfer;
    private readonly ILogEventStream _logger;

    /// <summary>Initializes a new instance of the <see cref="CallSignalHandler"/> class.</summary>
    /// <param name="callControlState">The subject holding the current <see cref="CallControlSnapshot"/>.</param>
    /// <param name="services">The call control services for actions.</param>
    /// <param name="signalObservable">Observable of device-originated call control signals.</param>
    /// <param name="outgoingFlashTriggersTransfer">
    /// If false, <see cref="SignalType.Flash"/> signals are never accepted.
    /// </param>
    /// <param name="logger">The log event stream.</param>
    public CallSignalHandler
    ( 
        BehaviorSubject<CallControlSnapshot> callControlState,
        IServiceAccessors               services,
        IObservable<ICallControlSignal> signalObservable, 
        bool                            outgoingFlashTriggersTransfer,
        ILogEventStream                 logger
    ) : base(callControlState)
    {
        _services                       = services;
        _signalObservable               = signalObservable;
        _outgoingFlashTriggersTransfer  = outgoingFlashTriggersTransfer;
        _logger                         = logger;
    }

    /// <summary>
    /// Hooks the signal pipeline and dispatches actions based on signal type and call state.
    /// </summary>
    public void SubscribeToSignals() 
    {
        // The stream is shared so that the two filters and the four handlers below reuse one
        // subscription. Without this, each selection pass would run once per subscriber.
        var obs = ObservableOperators.Share(CreateSignalStream());

        var accepted = obs    
            .Where(s => s.Accept)
            .Select(s => s.Signal);

        var ignored = obs
            .Where(s => !s.Accept)
            .Select(s => s.Signal);

        accepted.Subscribe(OnSignalAccepted);
        ignored.Subscribe(OnSignalIgnored);

        // Each handler subscribes to the accepted stream only. Signals that are ignored are logged
        // and never reach a call action.
        accepted.Where(s => s.Type == SignalType.HookSwitch).Subscribe(OnHookSwitchChanged);
        accepted.Where(s => s.Type == SignalType.PhoneMute).Subscribe(OnTogglePhoneMuteState);
        accepted.Where(s => s.Type == SignalType.Flash).Subscribe(OnFlash);
        accepted.Where(s => s.Type == SignalType.RejectCall).Subscribe(OnRejectCallIfPossible);
    }

    /// <summary>
    /// Produces an acceptance stream by pairing each device signal with a decision:
    /// 1) Reject signals that match one the host is currently awaiting.
    /// 2) Reject <see cref="SignalType.Flash"/> when flash handling is disabled.
    /// The stream ends when the lifecycle stop signal fires.
    /// </summary>
    internal IObservable<(ICallControlSignal Signal, bool Accept)> CreateSignalStream()
    {
        return _signalObservable
            .Select
            (
                signal => 
                {
                    // A signal is ignored when its type and value match an entry that a
                    // SignalWaitSession is currently waiting for. This stops the device's reply to
                    // a host command from being handled as a new button press.
                    var accept = !currentState.AwaitedSignals
                                              .Any(types 
                                                   => types.Item1 == signal.Type && types.Item2 == signal.Value);

                    // This flag is applied after the awaited-signal check, so a Flash is dropped
                    // when the flag is off, even if it was not awaited.
                    if (signal.Type == SignalType.Flash && !_outgoingFlashTriggersTransfer) // options flag overwrites the flash logic all together.
                    {
                        accept = false; 
                    }

                    return (signal, accept);
                }
            )
            .TakeUntil(_services.GetLifecycle().Disconnected);
    }

    /// <summary>
    /// Logs details when a signal is accepted.
    /// </summary>
    /// <param name="signal"></param>
    private void OnSignalAccepted(ICallControlSignal signal) 
    {
        LogExtensions.LogMessage(_logger, $"Accepted signal: {signal.Type} [{signal.Value}]", LogLevel.Info, StackLayer.NetLib);
    }

    /// <summary>
    /// Logs details when a signal is ignored.
    /// </summary>
    /// <param name="signal"></param>
    private void OnSignalIgnored(ICallControlSignal signal)
    {
        LogExtensions.LogMessage(_logger, $"Ignored signal: {signal.Type} [{signal.Value}]", LogLevel.Info, StackLayer.NetLib);
    }

    /// <summary>
    /// Handles Hook-Switch signals triggered by the device
    /// </summary>
    /// <param name="signal"></param>
    private void OnHookSwitchChanged(ICallControlSignal signal)
    {
        // While a call is ringing, going off hook answers it and ends any current call. The early
        // return keeps the off-hook branch below from also starting a new call.
        if( signal.Value && currentState.GetCallActivity() == ConsoleState.Ringing) 
        {
            _services.GetIncomingCallController().Accept(AcceptIncomingCallBehavior.EndCurrent, true);
            return;
        }

        // Going on hook ends a call only while at least one call exists. An on-hook signal with no
        // calls does nothing.
        if( !signal.Value && currentState.GetCallCount() > 0 )
        {
            _services.GetCallController().EndCall(true);
        }

        if( signal.Value && currentState.GetCallCount() == 0 )
        {
            _services.GetCallController().QueueStartCall();
        }
    }

    /// <summary>
    /// Handles Mute signals triggered by the device
    /// </summary>
    /// <param name="signal"></param>
    private void OnTogglePhoneMuteState(ICallControlSignal signal)
    {
        _services.GetMuteController().ToggleMuteAsync(true); 
    }
    
    /// <summary>
    /// Handles Flash signals triggered by the device
    /// </summary>
    /// <param name="signal"></param>
    private async void OnFlash(ICallControlSignal signal)
    {
        // A Flash during an incoming call answers it and holds the current call. With two or more
        // calls it swaps them, and otherwise it holds the single call.
        if( currentState.GetCallActivity() == ConsoleState.Ringing )
        {
            await _services.GetIncomingCallController().Accept(AcceptIncomingCallBehavior.HoldCurrent, true);
        }
        else if( currentState.GetCallCount() > 1 )
        {
            await _services.GetSwapController().SwapAsync();
        }
        else
        {
            await _services.GetHoldController().ToggleHoldState();
        }
    }

    /// <summary>
    /// A reject signal acts only while a call is ringing, and is dropped in any other state.
    /// </summary>
    private void OnRejectCallIfPossible(ICallControlSignal signal)
    {
        if( currentState.GetCallActivity() == ConsoleState.Ringing )
        {
            _services.GetIncomingCallController().RejectAsync();
        }
    }
}
