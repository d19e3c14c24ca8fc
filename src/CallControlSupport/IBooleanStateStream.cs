namespace CallControlSupport;

/// <summary>
/// Refresh asks for the current ring and mute states to be emitted again.
/// </summary>
internal interface IBooleanStateStream
{
    IObservable<bool> RingState { get; }
    IObservable<bool> MuteState();
    void Refresh();
}
