using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using App.CallControl;
using CallControlSupport;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;
using Fenlario.NET.Sdk.Modules.EasyCallControl.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace Implementation;

/// <summary>
/// Singular call control implementation that manages connection-specific call control signals.
/// </summary>
internal class SingleCallControl : EasyCallBase, ISingleCallControl, IEasyCallControlBase
{
    private readonly IObservable<bool>                    _callActive;
    private readonly BehaviorSubject<CallControlSnapshot> _callInfoStateSubject;
    private readonly IServiceAccessors                    _obj;

    /// <summary>
    /// Initializes a new instance of the <see cref="SingleCallControl"/> class.
    /// </summary>
    /// <param name="deviceID">The device identifier.</param>
    /// <param name="refreshChannel">The refresh channel observable.</param>
    /// <param name="singalObservable">The observable signal stream.</param>
    /// <param name="easyCallControlFactory">The call control services.</param>
    /// <param name="callControlState">The call control state streams.</param>
    /// <param name="hostTelemetry">The log event stream.</param>
    public SingleCallControl
    (
        IConnection                         deviceID,
        IObservable<Unit>                   refreshChannel,
        IObservable<ICallControlSignal>     singalObservable,
        IServiceAccessors                   easyCallControlFactory,
        CallControlStreams                  callControlState,
        ILogEventStream                     hostTelemetry
    ) : base
    (
        deviceID,
        refreshChannel,
        singalObservable,
        easyCallControlFactory,
        callControlState,
        hostTelemetry,
        false
    )
    {
        _obj                   = easyCallControlFactory;
        _callActive            = callControlState.GetIsCallActiveStream();
        _callInfoStateSubject  = callControlState.GetStateSubject();
    }

    /// <summary>
    /// Gets an observable that emits the call active state.
    /// </summary>
    public IObservable<bool> CallActive => _callActive;

    /// <summary>
    /// Starts a new call.
    /// </summary>
    public override async Task StartCall()
    {
        // Only a call count of exactly one blocks a new call, so a count of zero goes on to
        // SetOffHook and reports no error.
        if( _callInfoStateSubject.Value.GetCallCount() == 1) // if off hook then error
        {
            // The error is thrown before any device command is sent, so a rejected call leaves the
            // device untouched.
            throw new FenlarioException("Please end the call before starting a new one.", ErrorType.SdkUsageError);
        }

        await _obj
            .GetCallControl()
            .QueueStartCall();
    }


    /// <inheritdoc />
    public Task AcceptIncomingCall()
    {
        // An incoming call is accepted by ending the current one rather than holding it. The false
        // argument is passed where the device handlers pass true.
        return _obj
               .GetRegistration()
               .Accept(AcceptIncomingCallBehavior.EndCurrent, false);
    }
}
