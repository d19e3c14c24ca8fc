/*
 * Observes call-lock events for a string id and releases that lock by id.
 */
using Fenlario.NET.Sdk.DTOs.Events;

namespace CallControlSupport;

internal interface ICallLockStream
{
    IObservable<DTOEventCallLock> ObserveCallLock(string id);
    void ReleaseCallLock(string id);
}
