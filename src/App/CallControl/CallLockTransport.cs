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
    /// The reply is listened for before the lock request is written, so a fast reply is not
    /// missed. Take(1) completes on the first reply for this transport.
    /// </summary>
    public IObservable<DTOEventCallLock> ObserveCallLock(string transportId)
    {
      var callLockAction = new DTOActionCallLock(transportId);
      var reply = ObservableOperators.ShareLastAndConnect(_transport
            .ConsoleAppEvent
            .OfType<DTOEventCallLock>()
            .Where(it => it.TransportId == transportId)
            .Take(1));
      _transport.WriteAction(callLockAction);
      return reply;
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
