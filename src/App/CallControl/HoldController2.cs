/*
 * Swaps the active call with the held one by flipping the snapshot's revision between 0 and 1 and
 * publishing the snapshot. The work is queued through the shared action serializer.
 */
using Fenlario.NET.Sdk.ToolsAndHelpers;
using CallControlSupport;
using System.Reactive.Subjects;
using System.Reactive;
using System.Threading.Tasks;

namespace App.CallControl;

internal class HoldController2 : CallStateBase
{
    private readonly BehaviorSubject<CallControlSnapshot> _stateSubject;
    readonly ActionSerializer2 _serializer;
    public HoldController2(BehaviorSubject<CallControlSnapshot> stateSubject, ActionSerializer2 serializer): base(stateSubject)
    {
        _stateSubject = stateSubject;
        _serializer = serializer;
    }
    /// <summary>
    /// Swap between having an active and a call on hold.
    /// </summary>
    /// <exception cref="FenlarioException"></exception>
    public Task<Unit> SwapAsync() => _serializer.ExecuteAsync(Switch);
    void Swap()
    {
        // Fewer than two calls means there is no held call to swap with.
        if (currentState.GetCallCount() < 2) {
            throw new FenlarioException("No calls to swap between. There should be at least one current call and one call on hold.", ErrorType.SdkUsageError);
        }
        // Any revision other than 1 becomes 1, and 1 becomes 0.
        currentState.SetRevision(currentState.GetRevision() == 1 ? 0 : 1);
        _stateSubject.OnNext(currentState);
    }

    private Task Switch()
    {
        // The task is created here without being started.
        return new Task(SwitchImpl);
    }

    private void SwitchImpl()
    {
        Swap();
    }
}
