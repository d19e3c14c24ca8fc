using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Modules.CallControl;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;

namespace Fenlario.NET.Sdk.Modules.EasyCallControl.Types
{
    /// <summary>
    /// Shared call-flow operations for single-call and multi-call control, all based on one
    /// acquired connection.
    /// </summary>
    public interface IEasyCallControlBase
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
        /// For notification when device is ringing
        /// </summary>
        public IObservable<bool> RingState { get; }

        /// <summary> 
        /// For notification when device is muted/unmuted
        /// </summary>
        public IObservable<MuteState> MuteState { get; }

        /// <summary> 
        /// Starts a call, with all the necessary actions to ensure readiness.
        /// </summary>
        public Task StartCall();

        /// <summary> 
        /// Ends a call, with optional requisites for proper termination cleanup.
        /// </summary>
        public Task EndCall();

        /// <summary> 
        /// Signals an incoming call, with all the necessary actions to ensure headset is alerting correctly.
        /// By default, tryReleaseCallLock is true, and will release the call lock if the iesdk module does not get what it expects.
        /// </summary>
        /// <param name="ringTimeout">timeout in millis for releasing the call lock, if not answered or rejected ( ringTimeout is ignored on indirect devices )</param>
        public Task<bool> SignalIncomingCall(int ringTimeout = 15000);

        /// <summary> 
        /// Rejects an incoming call, with all the necessary actions to ensure expected state of the device
        /// </summary>
        public Task RejectIncomingCall();

        /// <summary>
        /// Emulate mute button. Checks the incoming <see cref="ICallControlSignal"/> for the response from the device. The iesdk module keeps track of the mute state and will not send the command to the device if the mute state is already in correspondence to the command. The method checks if the ignored ( and therefore missing ) response from the device is correct. A MuteStart is not neccessarily caused by this command, can be caused by multiple things.
        /// </summary>
        public Task Mute();
        /// <summary>
        /// Reverses Mute.
        /// </summary>
        public Task Unmute();
        /// <summary>
        /// Ends use of this controller; by default it also tries to release the call lock.
        /// </summary>
        public void Teardown(bool tryReleaseCallLock = true);
    }

    /// <summary>
    /// Call control for at most one call at a time.
    /// </summary>
    public interface ISingleCallControl: IEasyCallControlBase
    {
        /// <summary>
        /// Emits true while a call is active.
        /// </summary>
        public IObservable<bool> CallActive { get; }

        /// <summary>
        /// Accepts an incoming call and completes the operational sequence
        /// </summary>
        public Task AcceptIncomingCall();
    }
    /// <summary>
    /// Call control that tracks several calls, with hold and swap support.
    /// </summary>
    public interface IMultiCallControl: IEasyCallControlBase
    {
        /// <summary>
        /// Emits the current number of ongoing calls.
        /// </summary>
        public IObservable<int> OngoingCalls { get; }
        public IObservable<HoldState> HoldState { get; }
        /// <summary>
        /// Emits when a swap between calls is requested.
        /// </summary>
        public IObservable<Unit> SwapRequest { get; }

        /// <summary> 
        /// Accepts an incoming call, the behavior desired ( holdCurrent or endCurrent ) and completes the operational sequence
        /// </summary>
        public Task AcceptIncomingCall(AcceptIncomingCallBehavior behavior = AcceptIncomingCallBehavior.EndCurrent);

        /// <summary>
        /// For manually holding an active call. Note that <see cref="EndCall"/> is typically the way to end a call
        /// </summary>
        public Task Hold();

        /// <summary>
        /// Resume held calls. One per invokation
        /// </summary>
        public Task Resume();
    }
}
