/*
 * Sets or toggles mute by passing each request through the shared action serializer. The device is
 * told to mute or unmute, and the new state is then recorded and published in the snapshot
 * subject. Unless the checks are bypassed, a change is refused when there is no call or when the
 * call is on hold.
 */
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CallControlSupport;
using Fenlario.NET.Sdk.Modules.CallControl;
using Fenlario.NET.Sdk.Modules.EasyCallControl.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace App.CallControl;

internal class MuteController : CallStateBase
{
    private readonly ICallControl _callControl;
    private readonly BehaviorSubject<CallControlSnapshot> _stateSubject;
    readonly ActionSerializer2 _serializer;
    public MuteController(ICallControl callControl, BehaviorSubject<CallControlSnapshot> stateSubject, ActionSerializer2 serializer): base(stateSubject)
    {
        _callControl = callControl;
        _stateSubject = stateSubject;
        _serializer = serializer;
    }
    /// <summary>
    /// Mute the call off or on.
    /// </summary>
    /// <param name="muteState">A structural value <see cref="MuteState"/> </param>
    /// <returns>Task</returns>
    /// <exception cref="FenlarioException"></exception>
    public Task<Unit> SetMuteStateAsync(MuteState muteState)
    {
        // Explicit sets never bypass the call and hold checks.
        return _serializer.ExecuteAsync(() => new Task(() => ExecuteMute(muteState, false)));
    }
    /// <summary>
    /// Toggle the mute state.
    /// </summary>
    /// <param name="bypassCallCheck">Whether to skip the call and hold checks.</param>
    /// <returns>Task</returns>
    /// <exception cref="FenlarioException"></exception>
    public Task<Unit> ToggleMuteAsync(bool bypassCallCheck) => _serializer.ExecuteAsync(() =>
    {
        // Any state other than Muted toggles to Muted, so Unmuted becomes Muted and Muted becomes
        // Unmuted.
        var muteState = currentState.GetMuteState() != MuteState.Muted ? MuteState.Muted : MuteState.Unmuted;
        return new Task(() => ExecuteMute(muteState, bypassCallCheck));
    });
    
    private void ExecuteMute(MuteState muteState, bool bypassCallCheck)
    {
        // Bypassing skips both the no-call check and the on-hold check.
        if (!bypassCallCheck) {
            if (currentState.GetCallCount() == 0)
                throw new FenlarioException("You cannot change mute state outside of a call.", ErrorType.SdkUsageError);
            if (currentState.GetHoldState() == HoldState.OnHold)
                throw new FenlarioException("You cannot change mute state while on hold.", ErrorType.SdkUsageError);
        }
        // The device is told first. If Mute throws, the snapshot keeps its old mute state and
        // nothing is published.
        _callControl.Mute(muteState == MuteState.Muted);
        currentState.SetMuteState(muteState);
        _stateSubject.OnNext(currentState);
    }
}
