using System;
using System.Reactive.Linq;
using CallControlSupport;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.DTOs.Actions;
using Fenlario.NET.Sdk.DTOs.Events;

namespace App.CallControl
{
  internal class CallLockTransport : ICallLockStream
  {
    private readonly ITransport _transport;

    public CallLockTransport(ITransport transport)
    {
      _transport = transport;
    }

    /// <summary>
    /// The lock request is written before the caller subscribes, so a reply arriving first is
    /// missed. Take(1) completes on the first reply for this transport.
    /// </summary>
    public IObservable<DTOEventCallLock> ObserveCallLock(string transportId)
    {
      var callLockAction = new DTOActionCallLock(transportId);
      _transport.WriteAction(callLockAction);
      return _transport
            .ConsoleAppEvent
            .OfType<DTOEventCallLock>()
            .Where(it => it.TransportId == transportId)
            .Take(1);
    }

    /// <summary>
    /// Fire-and-forget: no reply is awaited.
    /// </summary>
    public void ReleaseCallLock(string transportId)
    {
      var callLockAction = new DTOActionCallLockRelease(transportId);
      _transport.WriteAction(callLockAction);
    }
  }
}
