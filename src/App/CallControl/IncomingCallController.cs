using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CallControlSupport;
using Fenlario.NET.Sdk.Modules.CallControl;
using Fenlario.NET.Sdk.Modules.EasyCallControl.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace App.CallControl;

/// <summary>
/// Handles one ringing scenario: ringing holds the call lock until the call is rejected or times
/// out, and state changes are published through the shared snapshot subject.
/// </summary>
internal class IncomingCallController : CallStateBase
{
    private readonly ICallControl _callControl;
    private readonly CallLockManager _lockManager;
    private readonly BehaviorSubject<CallControlSnapshot> _stateSubject;
    private readonly CallController _callController;
    readonly ActionSerializer2 _serializer;
    public IncomingCallController(ICallControl callControl, CallLockManager lockManager, BehaviorSubject<CallControlSnapshot> stateSubject, CallController callController, ActionSerializer2 serializer): base(stateSubject)
    {
        _callControl = callControl;
        _lockManager = lockManager;
        _stateSubject = stateSubject;
        _callController = callController;
        _serializer = serializer;
    }
    /// <summary>
    /// Accept an incoming call.
    /// </summary>
    /// <param name="behavior">AcceptIncomingCallBehavior to determine what to do with any existing call.</param>
    /// <param name="fromDevice">True when the headset accepts; passed on when starting or ending calls.</param>
    /// <returns>Task</returns>
    /// <exception cref="FenlarioException"></exception>
    public Task<Unit> Accept(AcceptIncomingCallBehavior behavior, bool fromDevice)
    {
        // Accepting goes through the shared serializer, so it cannot interleave with ringing,
        // rejecting, muting or swapping.
        return _serializer.ExecuteAsync(() => AcceptCoreAsync(behavior, fromDevice));
    }
    /// <summary>
    /// Reject an incoming call.
    /// </summary>
    /// <returns>Task</returns>
    /// <exception cref="FenlarioException"></exception>
    public Task<Unit> RejectAsync() => _serializer.ExecuteAsync(CreateRejectTask);
    /// <summary>
    /// <para>Initiate waiting for incoming call.</para>
    /// </summary>
    /// <param name="timeoutMs">Timeout value.</param>
    /// <returns>Success based outcome. True if wait for incoming call was successful.</returns>
    /// <exception cref="FenlarioException"></exception>
    public Task<bool> WaitForCallStateAsync(int timeoutMs = 15000)
    {
        // The caller gets this task rather than the serializer's task, because the result is only
        // known once the state stream reports Accepted, Rejected or a timeout.
        var task = new TaskCompletionSource<bool>();
        var result = _serializer.ExecuteAsync(async () =>
        {
            var outcome = await RingAsync(timeoutMs);
            outcome.Subscribe(
                success =>
                {
                    // Only this branch sets the outcome from the stream. Errors and completion
                    // without a value both count as a failed wait.
                    task.TrySetResult(success);
                    SetCallActivity(ConsoleState.Idle);
                },
                _ => task.TrySetResult(false),
                () => task.TrySetResult(false));
        });
        // A fault of the queued ring, now or later (e.g. the lock is refused), fails the returned task.
        result.ContinueWith(t => task.TrySetException(t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
        return task.Task;
    }
    // Launch async ringing. Return observable to await when scenario is completed by either accepting call or timeout.
    async Task<IObservable<bool>> RingAsync(int timeoutMs) {
        // The lock is taken before ringing starts. Only the reject and timeout paths release it
        // here.
        await _lockManager.AcquireLockAsync();
        SetCallActivity(ConsoleState.Ringing);
        _callControl.Ring(true);
        // Returning to Idle ends the wait without a value, which is reported as false. A timeout
        // error is turned into a reject, and the current snapshot is then emitted.
        return _stateSubject
            .TakeWhile(s => s.GetCallActivity() != ConsoleState.Idle)
            .Where(s => s.GetCallActivity() is ConsoleState.Accepted or ConsoleState.Rejected)
            .Take(1)
            .Timeout(TimeSpan.FromMilliseconds(timeoutMs))
            .Catch<CallControlSnapshot, Exception>(RejectOnTimeout)
            .Select(s => s.GetCallActivity() == ConsoleState.Accepted);
    }
    private async Task AcceptCoreAsync(AcceptIncomingCallBehavior behavior, bool fromDevice) {
        if (currentState.GetCallActivity() != ConsoleState.Ringing)
        {
            throw new FenlarioException("Cannot accept as there are no incoming calls.", ErrorType.SdkUsageError);
        }
        SetCallActivity(ConsoleState.Accepting);
        _callControl.Ring(false);
        // A held call or no call at all means there is no active call to end, so the new call is
        // simply started whatever the behavior is.
        if (currentState.GetHoldState() == HoldState.OnHold || currentState.GetCallCount() == 0)
        {
            await _callController.StartCall(fromDevice);
        }
        else if (behavior == AcceptIncomingCallBehavior.EndCurrent)
        {
            await _callController.EndCall(fromDevice);
            await _callController.StartCall(fromDevice);
        }
        else if (behavior == AcceptIncomingCallBehavior.HoldCurrent)
        {
            await _callController.StartCall(fromDevice);
        }
        // Accepted is set after the call work is done. That is the value the ring observable waits
        // for.
        currentState.SetCallActivity(ConsoleState.Accepted);
        currentState.SetHoldState(HoldState.NotOnHold);
        _stateSubject.OnNext(currentState);
    }
    private void Reject()
    {
        if (currentState.GetCallActivity() != ConsoleState.Ringing)
        {
            throw new FenlarioException("Cannot reject as there are no incoming calls.", ErrorType.SdkUsageError);
        }
        // Ring off.
        _callControl.Ring(false);
        SetCallActivity(ConsoleState.Rejected);
        // This releases the lock taken in RingAsync. Both explicit rejection and timeout go
        // through here.
        _lockManager.ReleaseLock();
    }

    private void SetCallActivity(ConsoleState callStatus)
    {
        currentState.SetCallActivity(callStatus);
        _stateSubject.OnNext(currentState);
    }

    private Task CreateRejectTask()
    {
        // The task is returned cold. Running it is left to the serializer.
        return new Task(RejectImpl);
    }

    private void RejectImpl()
    {
        Reject();
    }

    private IObservable<CallControlSnapshot> RejectOnTimeout(Exception exception)
    {
        Reject();
        return Observable.Return(currentState);
    }
}
