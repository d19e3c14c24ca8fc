/*
 * Builds the call-control helpers for one device connection and exposes each through a getter. The
 * constructor creates one lock manager, one signal-wait session and one action serializer and
 * hands them to the controllers that need them. Every controller receives the same state subject
 * from the streams object, so all of them work against one snapshot. The order of construction
 * matters because later objects are given earlier ones through the getters, which only return what
 * has already been assigned.
 */
using System;
using CallControlSupport;
using Fenlario.NET.Sdk.Modules.CallControl;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;

namespace App.CallControl {

    class CallControlSession : IServiceAccessors {

        readonly CallController callController;
        readonly MuteController muteController;
        readonly IncomingCallController incomingCallController;
        readonly HoldController holdController;
        readonly HoldController2 swapController;
        readonly CallStateCoordinator stateCoordinator;
        readonly ILifecycleEvents lifecycleEvents;

        public CallController GetCallController() => callController;

        public MuteController GetMuteController() => muteController;

        public IncomingCallController GetIncomingCallController() => incomingCallController;

        public HoldController GetHoldController() => holdController;

        public HoldController2 GetSwapController() => swapController;

        public CallStateCoordinator GetStateCoordinator() => stateCoordinator;

        public ILifecycleEvents GetLifecycle() => lifecycleEvents;

        public CallControlSession(ICallControl callControl,
            IObservable<ICallControlSignal> callControlSignals,
            CallControlStreams streams,
            ILogEventStream logEvents) {
            // The lock manager is shared by the call controller and the incoming-call controller.
            var lockManager = new CallLockManager(callControl, streams.GetStateSubject(), logEvents);
            // This has to be assigned before the serializer is built, since the serializer reads
            // it through GetLifecycle().
            this.lifecycleEvents = new EasyCallControlInstance(streams, lockManager, logEvents);
            var waitSession = new SignalWaitSession(callControlSignals, streams.GetStateSubject(), logEvents);
            // GetLifecycle() returns the field assigned just above. Moving this line earlier would
            // pass null.
            var serializer = new ActionSerializer2(GetLifecycle());
            this.callController = new CallController(callControl, lockManager, streams.GetStateSubject(), serializer, waitSession);
            this.muteController = new MuteController(callControl, streams.GetStateSubject(), serializer);
            this.holdController = new HoldController(callControl, streams.GetStateSubject(), serializer, waitSession);
            // Must run after callController is assigned, because GetCallController() is passed in
            // here.
            this.incomingCallController = new IncomingCallController(callControl, lockManager, streams.GetStateSubject(), GetCallController(), serializer);
            // Unlike the other controllers, the swap controller gets no ICallControl, only the
            // state subject and the serializer.
            this.swapController = new HoldController2(streams.GetStateSubject(), serializer);
            // This stays last because it takes the call, hold and mute controllers through their
            // getters, and all three must already be assigned.
            this.stateCoordinator = new CallStateCoordinator(GetCallController(), GetHoldController(), GetMuteController(), streams.GetStateSubject());
        }
    }
}
