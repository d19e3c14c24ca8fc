/*
 * A multi-call controller that adds call count, hold state and swap requests to the shared base
 * behavior. It takes these three streams from the CallControlStreams passed in and routes actions
 * to the session's controllers. Starting a call is queued through the call controller, accepting
 * goes through the incoming-call controller, and hold and resume go through the hold controller.
 */
using System.Reactive;
using System.Threading.Tasks;
using App.CallControl;
using CallControlSupport;

namespace Implementation {

    using System;
    using Fenlario.NET.Sdk.Core.Types;
    using Fenlario.NET.Sdk.Modules.CallControl.Signals;
    using Fenlario.NET.Sdk.Modules.EasyCallControl.Types;

    class MultiCallControl : EasyCallBase, IMultiCallControl, IEasyCallControlBase {

        readonly IObservable<int> ongoingCalls;

        readonly IObservable<HoldState> holdState;

        readonly IObservable<Unit> swapRequest;

        readonly CallControlSession session;

        public IObservable<int> OngoingCalls => ongoingCalls;

        public IObservable<HoldState> HoldState => holdState;

        public IObservable<Unit> SwapRequest => swapRequest;

        public MultiCallControl(IConnection connection,
            IObservable<Unit> onDisconnect,
            IObservable<ICallControlSignal> callControlSignals,
            CallControlSession session,
            CallControlStreams streams,
            ILogEventStream logEvents) : base(connection, 
            onDisconnect,
            callControlSignals,
            session,
            streams,
            logEvents,
            true)
        {
            this.session = session;
            this.ongoingCalls = streams.GetOngoingCallsStream();
            this.holdState = streams.GetHoldStateStream();
            this.swapRequest = streams.GetSwapRequestStream();
        }

        public override Task StartCall() => this.session.GetCallController().QueueStartCall();

        /// <summary>
        /// The default behavior ends the current call when a new one is accepted.
        /// </summary>
        public Task AcceptIncomingCall(AcceptIncomingCallBehavior behavior = AcceptIncomingCallBehavior.EndCurrent) => session.GetIncomingCallController().Accept(behavior, false);

        /// <summary>
        /// The enum is fully qualified because inside this class HoldState names the property, not
        /// the type.
        /// </summary>
        public Task Hold() => session.GetHoldController().SetHoldState(Fenlario.NET.Sdk.Modules.EasyCallControl.Types.HoldState.OnHold);

        /// <summary>
        /// Resume uses the same hold-controller call as Hold, with the opposite value.
        /// </summary>
        public Task Resume() => session.GetHoldController().SetHoldState(Fenlario.NET.Sdk.Modules.EasyCallControl.Types.HoldState.NotOnHold);
    }
}
