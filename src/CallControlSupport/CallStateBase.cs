using System;
using System.Reactive.Subjects;

namespace CallControlSupport;

/// <summary>
/// Tracks the device call-control state via an injected <see cref="BehaviorSubject{CallControlSnapshot}"/>.
/// </summary>
internal class CallStateBase
{
    /// <summary>
    /// Cached copy of the latest call-control state value.
    /// </summary>
    protected CallControlSnapshot currentState;

    public CallStateBase(BehaviorSubject<CallControlSnapshot> callControlState)
    {
        // The current value is read first so that currentState is set before any signal is
        // handled, even before the subject emits.
        currentState = callControlState.Value;   // snapshot for immediate access
        callControlState.Subscribe(OnCallControlStateChanged);
    }

    private void OnCallControlStateChanged(CallControlSnapshot state)
    {
        currentState = state;
    }
}
