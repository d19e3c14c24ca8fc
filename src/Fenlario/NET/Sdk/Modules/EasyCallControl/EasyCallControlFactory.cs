/*
 * Creates single-call or multi-call controllers for a device. Both public factory methods go
 * through one private builder. The builder opens the low-level call control, makes a fresh streams
 * object, wraps the device signal stream and wires a CallControlSession. The pieces are then
 * bundled in a CallSetup and handed to the chosen controller class. When an initial state is
 * supplied, it is applied before the controller is returned.
 */
using System.Threading.Tasks;
using App.CallControl;
using CallControlSupport;
using Implementation;

namespace Fenlario.NET.Sdk.Modules.EasyCallControl {

    using System;
    using System.Reactive;
    using Fenlario.NET.Sdk.Core.Types;
    using Fenlario.NET.Sdk.Modules.CallControl;
    using Fenlario.NET.Sdk.Modules.CallControl.Signals;
    using Fenlario.NET.Sdk.Modules.EasyCallControl.Types;

    public class EasyCallControlFactory {

        private readonly CallControlFactory callControlFactory;

        private readonly ILogEventStream logEvents;

        public EasyCallControlFactory(IApi coreApi) {
            this.callControlFactory = new CallControlFactory(coreApi: coreApi);
            // The cast requires coreApi to implement IApiBridge, and it throws
            // InvalidCastException otherwise.
            this.logEvents = ((IApiBridge)coreApi).LogSource();
        }

        private async Task<CallSetup> CreateCallControlInternalConfiguration(IDevice device) {
            
            ICallControl callControl = await callControlFactory.CreateCallControl(device);

            // Each controller gets its own streams object, so snapshot state is never shared
            // between controllers.
            var streams = new CallControlStreams();

            // This single wrapped stream goes both to the session and, through callSetup.signals,
            // to the controller.
            var deviceSignals = ObservableOperators.Share(callControl.DeviceSignals);

            var session = new CallControlSession(callControl, deviceSignals, streams, logEvents);

            var callSetup = new CallSetup();
            callSetup.session = session;
            callSetup.streams = streams;
            callSetup.signals = deviceSignals;
            callSetup.connection = callControl.Connection;
            callSetup.onDisconnect = callControl.OnDisconnect;

            return callSetup;
        }

        public async Task<ISingleCallControl> CreateSingleCallControl(IDevice device, SingleInitialState initialState = null) {
            var callSetup = await CreateCallControlInternalConfiguration(device);
            var useCaseStateMachine = new SingleCallControl(callSetup.connection,
                callSetup.onDisconnect,
                callSetup.signals,
                callSetup.session,
                callSetup.streams,
                logEvents);

            if (initialState != null) {
                // The single-call state is mapped to a call count: CallActive true gives 1 and
                // false gives 0. Hold is always passed as false.
                uint ongoingCalls = initialState.CallActive ? 1u : 0u;
                await useCaseStateMachine.ApplyInitialState(ongoingCalls, 
                    initialState.IsMuted,
                    false);
            }
            return useCaseStateMachine;
        }

        public async Task<IMultiCallControl> CreateMultiCallControl(IDevice device, MultiInitialState initialState = null) {
            var callSetup = await CreateCallControlInternalConfiguration(device);
            var useCaseStateMachine = new MultiCallControl(callSetup.connection,
                callSetup.onDisconnect,
                callSetup.signals,
                callSetup.session,
                callSetup.streams,
                logEvents);

            if (initialState != null) {
                // The multi-call values pass straight through. MultiInitialState has already
                // rejected muted or on-hold with zero calls.
                await useCaseStateMachine.ApplyInitialState(initialState.OngoingCalls,
                    initialState.IsMuted,
                    initialState.IsOnHold);
            }

            return useCaseStateMachine;
        }

        public bool SupportsEasyCallControl(IDevice potentialDevice) {
            return callControlFactory.SupportsCallControl(potentialDevice);
        }

        /// <summary>
        /// This carries the builder's results to whichever controller constructor is used.
        /// </summary>
        private sealed class CallSetup {
            public CallControlSession session;
            public CallControlStreams streams;
            public IObservable<ICallControlSignal> signals;
            public IConnection connection;
            public IObservable<Unit> onDisconnect;
        }
    }
}
