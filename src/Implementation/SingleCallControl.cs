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
    private readonly BehaviorSubject<CallControlSnapshot> _stateSubject;
    private readonly IServiceAccessors                    _services;

    /// <summary>
    /// Initializes a new instance of the <see cref="SingleCallControl"/> class.
    /// </summary>
    /// <param name="connection">The connection of the device.</param>
    /// <param name="onDisconnect">Emits when the connection is lost.</param>
    /// <param name="signalObservable">The observable signal stream.</param>
    /// <param name="services">The call control services.</param>
    /// <param name="streams">The call control state streams.</param>
    /// <param name="logger">The log event stream.</param>
    public SingleCallControl
    (
        IConnection                         connection,
        IObservable<Unit>                   onDisconnect,
        IObservable<ICallControlSignal>     signalObservable,
        IServiceAccessors                   services,
        CallControlStreams                  streams,
        ILogEventStream                     logger
    ) : base
    (
        connection,
        onDisconnect,
        signalObservable,
        services,
        streams,
        logger,
        false
    )
    {
        _services              = services;
        _callActive            = streams.GetIsCallActiveStream();
        _stateSubject          = streams.GetStateSubject();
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
        // QueueStartCall and reports no error.
        if( _stateSubject.Value.GetCallCount() == 1) // if off hook then error
        {
            // The error is thrown before any device command is sent, so a rejected call leaves the
            // device untouched.
            throw new FenlarioException("Please end the call before starting a new one.", ErrorType.SdkUsageError);
        }

        await _services
            .GetCallController()
            .QueueStartCall();
    }


    /// <inheritdoc />
    public Task AcceptIncomingCall()
    {
        // An incoming call is accepted by ending the current one rather than holding it. The false
        // argument is passed where the device handlers pass true.
        return _services
               .GetIncomingCallController()
               .Accept(AcceptIncomingCallBehavior.EndCurrent, false);
    }
}
