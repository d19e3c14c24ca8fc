namespace CallControlSupport;

/// <summary>
/// A lock named by a string id: Acquire emits the token once the lock is granted, and Release
/// hands that token back.
/// </summary>
internal interface IKeyValueStore
{
    IObservable<string> Acquire(string id);
    void Release(string id, string token);
}
