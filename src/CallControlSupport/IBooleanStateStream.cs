namespace CallControlSupport;

/// <summary>
/// The call lock of a device: HasCallLock tells whether it is held, AcquireCallLock asks for it and
/// emits whether it was granted, and ReleaseCallLock gives it back.
/// </summary>
internal interface IBooleanStateStream
{
    IObservable<bool> HasCallLock { get; }
    IObservable<bool> AcquireCallLock();
    void ReleaseCallLock();
}
