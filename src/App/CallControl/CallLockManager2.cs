/*
 * Holds a call lock on every connection of one device and keeps it while connections come and go.
 * AcquireCallLock asks the ICallLockStream for the lock on each current connection and emits true
 * only when all of them succeed. On partial success it releases what it got and emits false. After
 * success, the ConnectionAdded and ConnectionRemoved subscriptions lock new connections and
 * release removed ones until _lockTrackingEnded fires. The held transport ids live in one shared
 * set that the release methods empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CallControlSupport;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.DTOs.Events;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace App.CallControl
{
  internal class CallLockManager2 : IBooleanStateStream
  {
    private readonly ICallLockStream _lockHandling;
    private readonly IDevice _device;
    private readonly ILogEventStream _logger;

    /// <summary>
    /// Starts false. It becomes true only after a fully successful AcquireCallLock, and goes back
    /// to false when the last held lock is released or the device has no connections left.
    /// </summary>
    private readonly BehaviorSubject<bool> _hasLockOnDevice = new(false);
    /// <summary>
    /// The held set is changed in place and then republished with OnNext after each change.
    /// </summary>
    private readonly BehaviorSubject<HashSet<string>> _activeConnectionIds = new(new HashSet<string>());

    private readonly Subject<Unit>
      _lockTrackingEnded = new();

    private void AcquireLockOnNewConnections()
    {
      _device.ConnectionAdded
             .TakeUntil(_lockTrackingEnded)
             .Subscribe(AcquireLockForConnection);
    }

    private void ReleaseLockOnRemovedConnections()
    {
      _device.ConnectionRemoved
             .TakeUntil(_lockTrackingEnded)
             .Subscribe(RemoveAndReleaseLock);
    }

    /// <summary>
    /// Signalling _lockTrackingEnded first stops the add/remove subscriptions and in-flight retries
    /// before every held lock is released.
    /// </summary>
    public void ReleaseCallLock()
    {
      _lockTrackingEnded.OnNext(Unit.Default);
      // The ids are copied first because ReleaseLockForConnection removes each id from the set
      // being iterated.
      List<string> connids = _activeConnectionIds.Value.ToList();
      connids.ForEach(ReleaseLockForConnection);
      _activeConnectionIds.Value.Clear();
      _activeConnectionIds.OnNext( _activeConnectionIds.Value);
    }

    public IObservable<bool> HasCallLock => _hasLockOnDevice;

    public CallLockManager2(ICallLockStream lockHandling, IDevice dev, ILogEventStream logger)
    {
      _lockHandling = lockHandling;
      _device = dev;
      _logger = logger;
    }

    private void ReleaseLockForConnection(string transportId)
    {
      _lockHandling.ReleaseCallLock(transportId);
      _activeConnectionIds.Value.Remove(transportId);
      _activeConnectionIds.OnNext( _activeConnectionIds.Value);
      // Either condition ends tracking and reports the lock as lost. This happens even when ids
      // remain, if the device reports no connections.
      if ((_activeConnectionIds.Value.Count == 0) || (_device.CurrentConnections.Count == 0))
      {
        _lockTrackingEnded.OnNext(Unit.Default);
        _hasLockOnDevice.OnNext( false);
      }
    }

    private IObservable<string> LockConnection(IConnection connection)
    {
      IObservable<DTOEventCallLock> LockSequence() => _lockHandling.ObserveCallLock(connection.Id.TransportId);

      IObservable<string> LockResult(DTOEventCallLock acquiredCallLock)
      {
        if (acquiredCallLock.Acquired)
          return Observable.Return(acquiredCallLock.TransportId);

        return Observable.Throw<string>(
          new FenlarioException($"Failed to acquire call lock on connection {connection.Id.TransportId}", ErrorType.SdkUsageError));
      }

      // Defer makes each subscription, including each retry, send a new lock request. A reply with
      // Acquired false becomes a FenlarioException error.
      return Observable.Defer(() => LockSequence())
                       .Select(LockResult)
                       .Switch();
    }

    private void AcquireLockForConnection(IConnection connection)
    {
      // TakeUntil comes before Select, so a reply that arrives after tracking ended is not added.
      // Failures go through CreateRetryDelay(3, 500), and those left after it are only logged as a
      // warning.
      LockConnection(connection)
        .TakeUntil(_lockTrackingEnded)
        .Select(AddTransportId)
        .RetryWhen(ObservableOperators.CreateRetryDelay(3, 500))
        .Subscribe(_ => { }, HandleFailureToAcquireCallLock, () => { });
    }

    private IObservable<Unit> AddTransportId(string s)
    {
      _activeConnectionIds.Value.Add(s);
      _activeConnectionIds.OnNext( _activeConnectionIds.Value);
      return Observable.Return(Unit.Default);
    }

    private void RemoveAndReleaseLock(IConnection connection)
    {
      ReleaseLockForConnection(connection.Id.TransportId);
    }

    public IObservable<bool> AcquireCallLock()
    {
      var connections = _device.CurrentConnections;
      var acquiredIds = new HashSet<string>();

      IObservable<string> ConnectionActivation(IConnection connection)
      {
        IObservable<string> LogAndReturnNothing(Exception e)
        {
          LogExtensions.LogException(_logger, e, StackLayer.NetLib);
          return Observable.Return("");
        }

        // A connection that fails is logged and yields an empty id instead of an error, so one
        // failure does not stop the locking of the others.
        return LockConnection(connection)
              .Catch<string, Exception>(LogAndReturnNothing);
      }

      void AddToSuccess(string s)
      {
        acquiredIds.Add(s);
      }

      bool AllConnectionsLocked(string lastId)
      {
        // Drops the empty ids of failed connections. Example: three connections with one failing
        // give {a, b, ""}, then {a, b}. Since 2 differs from 3, a and b are released and false is
        // emitted.
        acquiredIds.RemoveWhere(string.IsNullOrEmpty);
        _activeConnectionIds.OnNext(acquiredIds);
        if (acquiredIds.Count != connections.Count)
        {
          ReleaseCallLock();
          return false;
        }

        _hasLockOnDevice.OnNext(true);
        return true;
      }

      void UpdateHasLockSubject(bool hasLock)
      {
        if(!hasLock)
          return;

        AcquireLockOnNewConnections();
        ReleaseLockOnRemovedConnections();
      }

      var acquisition = Observable.Defer(() => Observable
        .ToObservable(connections)
        .SelectMany(ConnectionActivation)
        .Do(AddToSuccess));

      // TakeLast(1) waits until every connection has answered, so the check runs once. With no
      // current connections nothing is emitted, and neither true nor false is produced.
      var retval = ObservableOperators.ShareLast(acquisition
        .TakeLast(1)
        .Select(AllConnectionsLocked));

      // This subscription starts the acquisition at once. On true it begins tracking added and
      // removed connections.
      retval.Subscribe(UpdateHasLockSubject);

      return retval;
    }

    void HandleFailureToAcquireCallLock(Exception exception)
    {
      LogExtensions.LogMessage(_logger,
        $"Failed to acquire the call lock on a new connection. Another softphone running an old SDK has most likely acquired this lock. " +
        $"Full error: {exception}.", LogLevel.Warning, StackLayer.NetLib);
    }
  }
}
