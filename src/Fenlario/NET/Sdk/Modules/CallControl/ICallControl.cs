using System.Reactive;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;

namespace Fenlario.NET.Sdk.Modules.CallControl;

/// <summary>
/// The Call Control module is created from the API with a <see cref="IConnection"/>. Only a single connection of the same device can be acquired at once.
/// </summary>
public interface ICallControl
{
    /// <summary>
    /// The connection created from API.AcquireConnectionFromDevice(deviceId).
    /// </summary>
    public IConnection Connection { get; }

    /// <summary>
    /// Triggered if the connection is removed, or lost.
    /// </summary>
    public IObservable<Unit> OnDisconnect { get; }

    /// <summary>
    /// Signals received from the device will pass through this endpoint.
    /// </summary>
    public IObservable<ICallControlSignal> DeviceSignals { get; }

    /// <summary>
    /// In a PC softphone scenario, the softphone must hold the call lock. TakeCallLock and ReleaseCallLock should be called, on startup and close of the softphone respectively. The iesdk module will release the call lock if the <see cref="Connection"/> is removed. The call lock is available on the link between a device and the host, and must be taken explicitly before sending call control commands. The call lock will be released automatically, when the device signals to the host that a link is removed, or the device will perform a soft reset if the call lock is not released appropriately. The call control needs exclusive access to the device, even if the acquired connection is a specific link, because of the call lock, which will affect every link. Any attempt to by-pass this will cause unexpected results.
    /// </summary>
    public Task<bool> TakeCallLock();

    /// <summary>
    /// Release the CallLock on the device. Call before releasing the ICallControl if the call is done, or in any case where you want to allow other softphones to acquire the device.
    /// </summary>
    public void ReleaseCallLock();

    /// <summary>
    /// Emulates the off hook state of a telephone without a call receiver. If the device is on-hook ( false ), a telephone would be hung up ( receiver placed on-hook ) and the line available. If the device is off-hook ( true ), a telephone would be typically ready to make or receive a call ( the receiver, if exists, would be on the ear ), and the device would be ready to receive control commands.
    /// </summary>
    public void OffHook(bool isOffHook);

    /// <summary>
    /// Signals to a device that it should ring. Checks the incoming <see cref="ICallControlSignal"/> for the response from the device. A RingStart is not neccessarily caused by this command, can be caused by multiple things.
    /// </summary>
    /// <param name="shouldRing">The specified IC call should start or stop ringing.</param>
    public void Ring(bool shouldRing);

    /// <summary>
    /// Emulate mute button. Checks the incoming <see cref="ICallControlSignal"/> for the response from the device. The iesdk module keeps track of the mute state and will not send the command to the device if the mute state is already in correspondence to the command. The method checks if the ignored ( and therefore missing ) response from the device is correct. A MuteStart is not neccessarily caused by this command, can be caused by multiple things.
    /// </summary>
    /// <param name="shouldMute">true for mute</param>
    public void Mute(bool shouldMute);

    /// <summary>
    /// Emulates the hold state of a device upon a telephony command, e.g. incoming call causing the device to set hold. Checks the incoming <see cref="ICallControlSignal"/> for the response from the device. A HoldStart is not neccessarily caused by this command, can be caused by multiple things.
    /// </summary>
    /// <param name="shouldHold">true for start of hold</param>
    public void Hold(bool shouldHold);
}
