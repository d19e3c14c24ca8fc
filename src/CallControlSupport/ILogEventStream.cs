/*
 * Exposes LogEvent items as an observable and takes new ones through Post.
 */
using Fenlario.NET.Sdk.Core;

namespace CallControlSupport;

internal interface ILogEventStream
{
    IObservable<LogEvent> Events { get; }
    void Post(LogEvent logEvent);
}
