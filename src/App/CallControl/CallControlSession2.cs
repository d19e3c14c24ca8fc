/*
 * Wraps one device connection as an ICallControl: each command checks that the connection is still
 * up and that the call-lock state fits, then writes a one-byte value to an output usage found in
 * the HID descriptor. The lock-held flag is fed from the lock manager's HasCallLock stream and
 * shared with CallControlSignalSource, which uses it to choose which input reports become
 * DeviceSignals. The first disconnect event latches isDisconnected, after which every command
 * throws. Create picks the preferred connection and builds the session either at once or after a
 * feature-report probe.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CallControlSupport;
using Implementation;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.DTOs.Actions;
using Fenlario.NET.Sdk.DTOs.Events;
using Fenlario.NET.Sdk.Modules.CallControl;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using IConnection = Fenlario.NET.Sdk.Core.Types.IConnection;

namespace App.CallControl;

internal class CallControlSession2 : ICallControl
{
    private readonly IObservable<ICallControlSignal> deviceSignals;
    private readonly IObservable<Unit> onDisconnect;
    private readonly IConnection connection;
    private readonly IHidChannel hid;
    /// <summary>
    /// The lock manager; the session takes and releases the lock through it, and its HasCallLock
    /// stream drives hasCallLock.
    /// </summary>
    private readonly IBooleanStateStream callLock;
    /// <summary>
    /// Starts false, so no command except TakeCallLock is allowed until HasCallLock reports the
    /// lock as held.
    /// </summary>
    private readonly BehaviorSubject<bool> hasCallLock = new(false);
    /// <summary>
    /// Set by the first disconnect event and never reset, so a session cannot be used again after a
    /// disconnect.
    /// </summary>
    private bool isDisconnected;

    public IObservable<ICallControlSignal> DeviceSignals => deviceSignals;

    public IObservable<Unit> OnDisconnect => onDisconnect;

    public IConnection Connection => connection;

    private readonly ILogEventStream log;

    public CallControlSession2(IConnection connection, IHidChannel hid, IObservable<Unit> disconnectEvents, IBooleanStateStream callLock, IObservable<bool> softphoneInFocus, ILogEventStream log)
    {
        this.log = log;
        this.callLock = callLock;
        // The lock-held flag mirrors HasCallLock, so it changes only when that stream emits.
        callLock.HasCallLock.Subscribe(hasCallLock);
        this.connection = connection;
        this.hid = hid;
        var callControlSignalProducer = new CallControlSignalSource(hid, disconnectEvents, softphoneInFocus, hasCallLock, log);
        deviceSignals = callControlSignalProducer.CreateSignals();
        onDisconnect = disconnectEvents;

        // Take(1) keeps only the first disconnect; later events on the same stream have no effect
        // here.
        onDisconnect.Take(1)
            .Select(_ => true)
            .Subscribe(SetIsDisconnected);
    }

    public void Hold(bool shouldHold)
    {
        CheckConnection();
        CheckCallLockHeld("The hold state can only be modified when the call lock is held.");
        // A null descriptor means the device reports no such output usage, which is surfaced as
        // FeatureNotSupported rather than ignored.
        var usage = hid.FindDescriptor(0xFF40, 32, ReportType.Output);
        if (usage == null)
            throw new FenlarioException($"Device {Connection.Device.Name} does not support any hold functionality.",
                ErrorType.FeatureNotSupported);
        hid.Output(usage.UsagePage, usage.Usage, GetBoolAsHidValue(shouldHold));
    }

    public void Mute(bool shouldMute)
    {
        CheckConnection();
        CheckCallLockHeld("The mute state can only be modified when the call lock is held.");
        // The first descriptor is preferred; the second is tried only when the first is missing,
        // and only one of them is written.
        var usage = hid.FindDescriptor(0xFF40, 33, ReportType.Output)
                    ?? hid.FindDescriptor(0xFF40, 9, ReportType.Output);
        if (usage == null)
            throw new FenlarioException($"Device {Connection.Device.Name} does not support any mute functionality.",
                ErrorType.FeatureNotSupported);
        hid.Output(usage.UsagePage, usage.Usage, GetBoolAsHidValue(shouldMute));
    }

    public void OffHook(bool isOffHook)
    {
        CheckConnection();
        CheckCallLockHeld("Calls can only be started and stopped when the call lock is held.");
        var usage = hid.FindDescriptor(0xFF40, 23, ReportType.Output);
        if (usage == null)
            throw new FenlarioException($"Device {Connection.Device.Name} does not support any offHook functionality.",
                ErrorType.FeatureNotSupported);
        hid.Output(usage.UsagePage, usage.Usage, GetBoolAsHidValue(isOffHook));
    }

    public void Ring(bool shouldRing)
    {
        CheckConnection();
        CheckCallLockHeld("The ringer state can only be modified when the call lock is held.");
        var usageTelephony = hid.FindDescriptor(0xFF40, 24, ReportType.Output);
        var usageLed = hid.FindDescriptor(0xFF30, 158, ReportType.Output);
        // Throws only when neither usage exists; if just one exists, the ring state is written to
        // that one alone.
        if (usageTelephony == null && usageLed == null)
            throw new FenlarioException($"Device {Connection.Device.Name} does not support any ring functionality.",
                ErrorType.FeatureNotSupported);

        // When both exist, the LED usage is written before the telephony usage, each with the same
        // value.
        if (usageLed != null)
            hid.Output(usageLed.UsagePage, usageLed.Usage, GetBoolAsHidValue(shouldRing));
        if (usageTelephony != null)
            hid.Output(usageTelephony.UsagePage, usageTelephony.Usage, GetBoolAsHidValue(shouldRing));
    }

    public void ReleaseCallLock()
    {
        CheckConnection();
        // The release is sent only while the lock is held; the flag is cleared only by HasCallLock
        // emitting again.
        CheckCallLockHeld("Trying to release the call lock, but it is not held!");
        callLock.ReleaseCallLock();
    }

    public async Task<bool> TakeCallLock()
    {
        CheckConnection();
        // Refuses when the lock is already held; AcquireCallLock() asks for it on every connection
        // and completes with whether all of them granted it.
        CheckCallLockNotHeld("Trying to take the call lock, but it is already held!");
        // LastAsync waits for the acquire stream to complete and returns its final value; if that
        // stream completes with no value, the await throws.
        return await callLock.AcquireCallLock().LastAsync();
    }

    /// <summary>
    /// Every public command calls this before any lock check, so a disconnected session reports the
    /// disconnect rather than a lock error.
    /// </summary>
    private void CheckConnection()
    {
        if (isDisconnected)
            throw new FenlarioException(
                $"CallControl cannot be performed as the connection has disconnected.",
                ErrorType.SdkUsageError);
    }

    private void CheckCallLockNotHeld(string callStateMessage)
    {
        if (hasCallLock.Value)
            throw new FenlarioException(callStateMessage, ErrorType.SdkUsageError);
    }

    private void CheckCallLockHeld(string callStateMessage)
    {
        if (!hasCallLock.Value)
            throw new FenlarioException(callStateMessage, ErrorType.SdkUsageError);
    }

    /// <summary>
    /// Encodes true as {1} and false as {0}; every output this class writes is this one-byte
    /// payload.
    /// </summary>
    private static byte[] GetBoolAsHidValue(bool value) => new[] { value ? (byte)1 : (byte)0 };


    /// <summary>
    /// Builds a session for the device's preferred connection with a new CallLockManager2 over the
    /// transport. With hasLockingCapabilities true the session is emitted at once; otherwise
    /// ProbeFeatureReport must emit first, and a session is created for each value it emits. The
    /// connection must implement IConnectionBridge or the casts throw.
    /// </summary>
    internal static IObservable<ICallControl> Create(IDevice device, bool hasLockingCapabilities, IObservable<bool> softphoneInFocus, ITransport transport, ILogEventStream log)
    {
        var connection = DeviceConnectionHelper.GetPreferredConnection(device);
        var callLock = new CallLockManager2(new CallLockTransport(transport), device, log);
        var hidChannel = ((IConnectionBridge)connection).HidChannel;
        var requests = ((IConnectionBridge)connection).Requests;
        
        return hasLockingCapabilities
            ? Observable.Return(new CallControlSession2(connection, hidChannel, connection.OnDisconnect, callLock, softphoneInFocus, log))
            : FeatureReportDetector.ProbeFeatureReport(hidChannel, requests).Select(_ => new CallControlSession2(connection, hidChannel, connection.OnDisconnect, callLock, softphoneInFocus, log));
    }

    /// <summary>
    /// Called only from the constructor's disconnect subscription, always with true.
    /// </summary>
    private void SetIsDisconnected(bool disconnected)
    {
        isDisconnected = disconnected;
    }
}
