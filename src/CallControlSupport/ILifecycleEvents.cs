using System.Reactive;

namespace CallControlSupport;

/// <summary>
/// Disconnected emits after SetDisconnect; ThrowIfTornDown throws once that has happened.
/// </summary>
internal interface ILifecycleEvents
{
    IObservable<Unit> Disconnected { get; }
    void SetDisconnect(bool value = true);
    void ThrowIfTornDown();
}
