namespace CallControlSupport;

/// <summary>
/// A string store with asynchronous reads.
/// </summary>
internal interface IKeyValueStore
{
    IObservable<string> Read(string key);
    void Write(string key, string value);
}
