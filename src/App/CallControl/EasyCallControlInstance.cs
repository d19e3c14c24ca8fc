/*
 * Tracks whether a call-control instance has been torn down, and tears it down once by completing
 * its streams, publishing the disconnect, optionally releasing the call lock and logging. Other
 * code calls ThrowIfTornDown to refuse work on an instance that is no longer active.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CallControlSupport;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace App.CallControl;

internal class EasyCallControlInstance : ILifecycleEvents
{
    /// <summary>
    /// Starts false and becomes true only in SetDisconnect. Nothing resets it, so teardown is
    /// one-way.
    /// </summary>
    private readonly BehaviorSubject<bool> _tornDown = new BehaviorSubject<bool>(false);
    public IObservable<System.Reactive.Unit> Disconnected { get; }
    readonly CallControlStreams _streams;
    readonly CallLockManager _lockManager;
    readonly ILogEventStream _logger;
    public EasyCallControlInstance(CallControlStreams streams, CallLockManager lockManager, ILogEventStream logger)
    {
        _streams = streams;
        _lockManager = lockManager;
        _logger = logger;
        // Skipping the BehaviorSubject's initial false means subscribers get an event only at
        // teardown, not when they subscribe.
        Disconnected = ObservableOperators.ToUnit(Observable.Skip<bool>(_tornDown, 1));
    }
    /// <summary>
    /// Tear down the Easy Call Control instance.
    /// </summary>
    /// <param name="releaseLock">Release any held call lock as well.</param>
    public void SetDisconnect(bool releaseLock = true) {
        if (_tornDown.Value)
            throw new FenlarioException($"Easy Call Control instance already torn down.", ErrorType.SdkUsageError);
        _streams.Complete();
        // The streams are completed before the disconnect is announced.
        _tornDown.OnNext(true);
        if ( releaseLock ) {
            _lockManager.ReleaseLockIfHeld();
        }
        LogExtensions.LogMessage(_logger, "Teardown complete. Create new Easy Call Control instance to continue usage.", LogLevel.Info, StackLayer.NetLib);
    }

    public void ThrowIfTornDown()
    {
        if (_tornDown.Value)
            throw new FenlarioException("Inactive instance. Either device disconnected or teardown was called. Create new EasyCallControl instance to continue usage.", ErrorType.SdkUsageError);
    }
}
