using System.Reactive;

namespace CallControlSupport;

/// <summary>
/// Disconnected emits after SetDisconnect; Reset clears that state.
/// </summary>
internal interface ILifecycleEvents
{
    IObservable<Unit> Disconnected { get; }
    void SetDisconnect(bool value = true);
    void Reset();
}
