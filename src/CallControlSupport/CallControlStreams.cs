/*
 * Turns one snapshot stream into the narrow observables the public call-control interfaces expose.
 * A BehaviorSubject holds the latest CallControlSnapshot, starting from a default one. Each
 * derived stream projects one field and drops repeats with DistinctUntilChanged, so subscribers
 * see only changes. All derived streams end when the force-disconnect subject fires, and
 * Complete() fires it and then completes the state subject.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;
using Fenlario.NET.Sdk.Modules.EasyCallControl.Types;

namespace CallControlSupport {

    class CallControlStreams {
        readonly IObservable<int> ongoingCalls;

        readonly IObservable<bool> isCallActive;

        readonly IObservable<bool> isRinging;

        readonly IObservable<MuteState> muteState;

        readonly IObservable<HoldState> holdState;

        readonly IObservable<Unit> swapRequest;

        /// <summary>
        /// The initial default snapshot has no calls, mute and hold set to NoOngoingCalls and
        /// revision 0. A subscriber therefore receives a value at once.
        /// </summary>
        readonly BehaviorSubject<CallControlSnapshot> stateSubject = new BehaviorSubject<CallControlSnapshot>(
            new CallControlSnapshot());

        readonly Subject<Unit> callForceDisconnectedSubject = new Subject<Unit>();

        internal CallControlStreams() {
            // TakeUntil makes every stream built from this one complete as soon as the
            // force-disconnect subject emits.
            var progress = stateSubject.TakeUntil(callForceDisconnectedSubject);

            ongoingCalls = progress
                .Select(x => x.GetCallCount())
                .DistinctUntilChanged();

            // For call counts 0, 1, 2, 1, 0 this emits false, true, false. The 2 and the 1 both
            // map to true and are dropped as repeats.
            isCallActive = progress
                .Select(x => x.GetCallCount() != 0)
                .DistinctUntilChanged();

            muteState = progress
                .Select(x => x.GetMuteState())
                .DistinctUntilChanged();

            // Ringing and Accepting both map to true. A move from Ringing to Accepting therefore
            // emits nothing new.
            isRinging = progress
                .Select(x => x.GetCallActivity() == ConsoleState.Ringing || x.GetCallActivity() == ConsoleState.Accepting)
                .DistinctUntilChanged();

            holdState = progress
                .Select(x => x.GetHoldState())
                .DistinctUntilChanged();

            // This fires on each change of revision, whatever its value. Skip(1) drops the first
            // event, which comes from the current snapshot replayed on subscribe. Only later
            // revision changes reach subscribers.
            swapRequest = ObservableOperators.ToUnit(progress
                    .Select(x => x.GetRevision())
                    .DistinctUntilChanged())
                .Skip(1);
        }

        public BehaviorSubject<CallControlSnapshot> GetStateSubject() => this.stateSubject;

        public IObservable<int> GetOngoingCallsStream() => ongoingCalls;

        public IObservable<bool> GetIsCallActiveStream() => isCallActive;

        public IObservable<bool> GetIsRingingStream() => isRinging;

        public IObservable<MuteState> GetMuteStateStream() => muteState;

        public IObservable<HoldState> GetHoldStateStream() => holdState;

        public IObservable<Unit> GetSwapRequestStream() => swapRequest;

        public Subject<Unit> GetCompleteSubject() => this.callForceDisconnectedSubject;

        /// <summary>
        /// OnNext comes first so that TakeUntil completes the derived streams. Completing the state
        /// subject then ends anyone subscribed to it directly.
        /// </summary>
        public void Complete() {
            this.callForceDisconnectedSubject.OnNext(Unit.Default);
            this.callForceDisconnectedSubject.OnCompleted();
            this.stateSubject.OnCompleted();
        }
    }

    /// <summary>
    /// This is a mutable holder with no validation. Each field is written through its setter and
    /// read by the projections in CallControlStreams.
    /// </summary>
    sealed class CallControlSnapshot {
        int callCount;
        MuteState muteState;
        HoldState holdState;
        ConsoleState callActivity;
        (SignalType, bool)[] signalTypes;
        int revision;

        public CallControlSnapshot() {
            SetCallCount(0);
            SetMuteState(MuteState.NoOngoingCalls);
            SetHoldState(HoldState.NoOngoingCalls);
            SetCallActivity(default(ConsoleState));
            // This starts as an empty array rather than null.
            AwaitedSignals = Array.Empty<(SignalType, bool)>();
            SetRevision(0);
        }

        public int GetCallCount() => callCount;

        public void SetCallCount(int value) => callCount = value;

        public MuteState GetMuteState() => muteState;

        public void SetMuteState(MuteState value) => muteState = value;

        public HoldState GetHoldState() => holdState;

        public void SetHoldState(HoldState value) => holdState = value;

        public ConsoleState GetCallActivity() => callActivity;

        public void SetCallActivity(ConsoleState value) => callActivity = value;

        public (SignalType, bool)[] AwaitedSignals {
            get { return signalTypes; }
            set { signalTypes = value; }
        }

        public int GetRevision() => revision;

        public void SetRevision(int value) => revision = value;
    }
}
