/*
 * Publishes the awaited list in the shared call-control snapshot, then matches incoming device
 * signals against it in order. Each match advances an index and emits one Unit, and signals that
 * don't match are dropped. The sequence ends after all entries match, or when one second passes
 * without a match. A timeout is logged and turned into a single Unit. In both cases the list is
 * cleared again and the snapshot is re-emitted.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;

namespace CallControlSupport;

/// <summary>
/// Awaits device-to-host signals with the given values
/// </summary>
internal class SignalWaitSession
{
    private readonly IObservable<ICallControlSignal> _signalObservable;
    private readonly BehaviorSubject<CallControlSnapshot> _callControlState;
    private readonly ILogEventStream _logger;

    public SignalWaitSession
    (
        IObservable<ICallControlSignal>      signalObservable,
        BehaviorSubject<CallControlSnapshot> callControlState,
        ILogEventStream                      logger
    )
    {
        _signalObservable      = signalObservable;
        _callControlState      = callControlState;
        _logger                = logger;
    }

    /// <summary>
    /// Awaits a series of device signals, in order, ignoring mismatches and recovering after a timeout.
    /// </summary>
    public IObservable<Unit> WaitForSignals((SignalType type, bool value)[] signalList)
    {
        // An empty list completes at once and leaves AwaitedSignals unchanged.
        if( signalList.Length == 0 )
        {
            return Observable.Return(Unit.Default);
        }

        // This runs when the method is called, not on subscription, so the list is visible at
        // once. The snapshot is changed in place and then pushed again so that subscribers see it.
        _callControlState.Value.AwaitedSignals = signalList;
        _callControlState.OnNext(_callControlState.Value);

        var idx = 0;

        return _signalObservable
            .SelectMany(signal =>
            {
                var type  = signalList[idx].type;
                var value = signalList[idx].value;

                if (signal.Type == type && signal.Value == value)
                {
                    LogExtensions.LogMessage(_logger, $"Resolve awaited signal: {type} [{value}]", LogLevel.Info, StackLayer.NetLib);
                    idx++;
                    return Observable.Return(Unit.Default);
                }
                return Observable.Empty<Unit>(); // ignore no match
            })
            .Take(signalList.Length) // exit when all signals are mapped
            .Timeout(TimeSpan.FromMilliseconds(1000))
            .Catch<Unit, Exception>(_ =>
            {
                // The tuple is formatted with its position, and Skip(idx) drops resolved entries.
                // For example, with two entries where only the first matched (idx 1), only the
                // second entry is logged.
                var missing = string.Join(", ", signalList.Select((type, index) => $"{type}: {index}").Skip(idx).ToArray());
                    
                LogExtensions.LogMessage(_logger, $"Missing signals for {missing}. State recovered.", LogLevel.Info, StackLayer.NetLib);
                return Observable.Return(Unit.Default);
            })
            .Finally(() =>
            {
                // This runs on completion, on timeout recovery or on unsubscription.
                _callControlState.Value.AwaitedSignals = [];
                _callControlState.OnNext(_callControlState.Value);
            });
    }
}
