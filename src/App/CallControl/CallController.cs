/*
 * Tracks how many calls a console holds and drives the device's off-hook, hold and mute commands
 * to match, publishing each change as a snapshot through a shared subject. Starting the first call
 * takes a lock and waits for the hook-switch signal. Ending the last call resets the state and
 * frees that lock, so the lock spans a whole run of calls. The queued entry points pass their work
 * through a serializer, and both starting and ending refuse to act while a call is ringing.
 */
namespace App.CallControl
{
    using System;
    using System.Threading.Tasks;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using Fenlario.NET.Sdk.ToolsAndHelpers;
    using Fenlario.NET.Sdk.Modules.CallControl;
    using Fenlario.NET.Sdk.Modules.CallControl.Signals;
    using Fenlario.NET.Sdk.Modules.EasyCallControl.Types;
    using CallControlSupport;

    internal class CallController : CallStateBase
    {
        private readonly ICallControl callControlModule;
        private readonly CallLockManager callLock;
        private readonly BehaviorSubject<CallControlSnapshot> callControlStateSubject;
        private readonly ActionSerializer2 queue;
        private readonly SignalWaitSession signalModule;

        public CallController(ICallControl callControlModule, CallLockManager callLock,
            BehaviorSubject<CallControlSnapshot> callControlStateSubject, ActionSerializer2 queue, SignalWaitSession signalModule)
            : base(callControlStateSubject)
        {
            this.callControlModule = callControlModule;
            this.callLock = callLock;
            this.callControlStateSubject = callControlStateSubject;
            this.queue = queue;
            this.signalModule = signalModule;
        }

        /// <summary>
        /// Runs the start through the serializer with the hook-switch wait enabled, because
        /// StartDefaultCall passes false for skipHookSwitch.
        /// </summary>
        public Task<Unit> QueueStartCall()
        {
            return queue.ExecuteAsync(StartDefaultCall);
        }

        public Task<Unit> QueueEndCall(bool forceRelease)
        {
            return queue.ExecuteAsync(() => EndCall(forceRelease));
        }

        public async Task StartCall(bool skipHookSwitch = false)
        {
            if (currentState.GetCallActivity() == ConsoleState.Ringing)
                throw new FenlarioException(
                    "Cannot start a new call while another call is incoming. If you wish to answer/accept the incoming call, please use AcceptIncomingCall/RejectIncomingCall instead.",
                    ErrorType.SdkUsageError);
            // There are three cases. An active call that is not on hold gets off-hook and hold
            // commands. With no calls, the device is taken off hook and the lock is taken.
            // Otherwise the device is only told to hold. In every case the count then goes up by
            // one.
            if (currentState.GetHoldState() == HoldState.NotOnHold)
            {
                SwitchOffHook();
            }
            else if (currentState.GetCallCount() == 0)
            {
                await GoOffHook(skipHookSwitch);
            }
            else
            {
                HoldActiveCall();
            }
            currentState.SetCallCount(currentState.GetCallCount() + 1);
            callControlStateSubject.OnNext(currentState);
        }

        public async Task EndCall(bool forceRelease = false)
        {
            if (currentState.GetCallActivity() == ConsoleState.Ringing)
                throw new FenlarioException(
                    "Cannot end a call while another call is incoming. If you wish to answer/accept the incoming call, please use AcceptIncomingCall/RejectIncomingCall instead.",
                    ErrorType.SdkUsageError);
            if (currentState.GetCallCount() == 0)
                throw new FenlarioException("Cannot end call as there are no calls in progress.", ErrorType.SdkUsageError);

            // With a count of 1 the whole state is reset. With a count of 3 and a hold state other
            // than NotOnHold, ReleaseCall lowers the count to 2 and holds again.
            if (currentState.GetCallCount() == 1)
            {
                ResetState();
            }
            else if (currentState.GetHoldState() == HoldState.NotOnHold)
            {
                // Ending while the hold state is NotOnHold only lowers the count and publishes it.
                // No device command is sent.
                DecrementCallCount();
            }
            else
            {
                await ReleaseCall(forceRelease);
            }
        }

        private async Task GoOffHook(bool skipHookSwitch)
        {
            // This lock is released only in ResetState, after the last call ends.
            await callLock.AcquireLockAsync();
            // When skipHookSwitch is true, the wait has no signals to await.
            var awaitedSignals = skipHookSwitch
                ? Array.Empty<(SignalType SignalType, bool isOn)>()
                : new[] { (SignalType: SignalType.HookSwitch, isOn: true) };
            // The wait is set up before OffHook is sent, so it is already in place when the device
            // reports the hook switch.
            var offHookConfirmed = ObservableOperators.ShareLastAndConnect(signalModule.WaitForSignals(awaitedSignals));

            callControlModule.OffHook(true);
            await offHookConfirmed;

            // The state is marked active and unmuted only after the signal wait completes.
            currentState.SetHoldState(HoldState.NotOnHold);
            currentState.SetMuteState(MuteState.Unmuted);
            callControlStateSubject.OnNext(currentState);
        }

        private void HoldActiveCall()
        {
            callControlModule.Hold(true);
        }

        private void SwitchOffHook()
        {
            callControlModule.OffHook(true);
            callControlModule.Hold(true);
            currentState.SetHoldState(HoldState.NotOnHold);
            callControlStateSubject.OnNext(currentState);
        }

        private void ResetState()
        {
            currentState.SetHoldState(HoldState.NoOngoingCalls);
            currentState.SetMuteState(MuteState.NoOngoingCalls);
            currentState.SetCallCount(0);
            // The reset state is published before the device is told to unmute, go on hook and
            // release hold. The lock is freed after those commands, also when one of them fails.
            callControlStateSubject.OnNext(currentState);
            try
            {
                callControlModule.Mute(false);
                callControlModule.OffHook(false);
                callControlModule.Hold(false);
            }
            finally
            {
                callLock.ReleaseLock();
            }
        }

        /// <summary>
        /// The lowered count is published before any command is sent. It is published again once
        /// the awaited signals arrive. When withFlash is true, a Flash signal is awaited alongside
        /// the hook switch.
        /// </summary>
        private async Task ReleaseCall(bool withFlash)
        {
            currentState.SetCallCount(currentState.GetCallCount() - 1);
            callControlStateSubject.OnNext(currentState);

            var awaitedSignals = withFlash
                ? new[] { (SignalType: SignalType.HookSwitch, isOn: true), (SignalType: SignalType.Flash, isOn: true) }
                : new[] { (SignalType: SignalType.HookSwitch, isOn: true) };
            var signalsConfirmed = ObservableOperators.ShareLastAndConnect(signalModule.WaitForSignals(awaitedSignals));

            if (currentState.GetHoldState() == HoldState.NotOnHold)
            {
                callControlModule.OffHook(false);
            }
            callControlModule.OffHook(true);
            callControlModule.Hold(false);
            // The call is held again unless exactly one call remains. For example, a count of 3
            // lowered to 2 sends Hold(true), while a count of 2 lowered to 1 does not.
            if (currentState.GetCallCount() != 1)
            {
                callControlModule.Hold(true);
            }

            await signalsConfirmed;
            callControlStateSubject.OnNext(currentState);
        }

        private void DecrementCallCount()
        {
            currentState.SetCallCount(currentState.GetCallCount() - 1);
            callControlStateSubject.OnNext(currentState);
        }

        /// <summary>
        /// This gives the serializer a parameterless delegate that starts a call with the
        /// hook-switch wait enabled.
        /// </summary>
        private Task StartDefaultCall() => StartCall(false);
    }
}
