/*
 * Puts the device's calls on hold or takes them off hold. Every request is run through the shared
 * ActionSerializer2 queue, so queued actions run one at a time. Each request checks the inherited
 * call state, drives the device's hold and hook-switch outputs, and waits on SignalWaitSession for
 * the matching signals. The hold state is published on the context subject. With more than one
 * call, resuming swaps to the held call instead of doing a plain resume. The tasks returned to
 * callers complete or fault with the queued work.
 */
using CallControlSupport;
using Fenlario.NET.Sdk.Modules.CallControl;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;
using Fenlario.NET.Sdk.Modules.EasyCallControl.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace App.CallControl
{
    internal class HoldController : CallStateBase
    {
        private readonly ICallControl _deviceController;
        private readonly BehaviorSubject<CallControlSnapshot> _controllerContext;
        private readonly ActionSerializer2 _asyncQueue;
        private readonly SignalWaitSession _signalSession;

        public HoldController(ICallControl deviceController, BehaviorSubject<CallControlSnapshot> controllerContext, ActionSerializer2 asyncQueue, SignalWaitSession signalSession) :base(controllerContext)
        {
            _deviceController = deviceController;
            _controllerContext = controllerContext;
            _asyncQueue = asyncQueue;
            _signalSession = signalSession;
        }

        /// <summary>
        /// Only enqueues; ExecuteHold runs when the queue reaches this item.
        /// </summary>
        public Task<System.Reactive.Unit> SetHoldState(HoldState newState)
        {
            return _asyncQueue.ExecuteAsync(() => ExecuteHold(newState));
        }

        public Task<System.Reactive.Unit> ToggleHoldState()
        {
            return _asyncQueue.ExecuteAsync(ToggleHold);
        }

        private Task ToggleHold()
        {
            HoldState newState;
            // The current state is read when the queued item runs, not when it was queued. Any
            // state other than OnHold toggles to OnHold.
            if (currentState.GetHoldState() != HoldState.OnHold)
            {
                newState = HoldState.OnHold;
            }
            else
            {
                newState = HoldState.NotOnHold;
            }
            return ExecuteHold(newState);
        }

        private async Task ExecuteHold(HoldState newState)
        {
            // Zero calls is a usage error; the message says "hold" or "resume" to match the
            // request.
            if (currentState.GetCallCount() == 0)
            {
                var stateString = newState == HoldState.OnHold ? "hold" : "resume";
                throw new FenlarioException("Cannot " + stateString + " call as there are no calls in progress.", ErrorType.SdkUsageError);
            }


            // Resuming with two or more calls goes to SwapToHeldCall, which publishes NotOnHold
            // only after the signal arrives.
            if (currentState.GetCallCount() > 1 && newState == HoldState.NotOnHold)
            {
                await SwapToHeldCall();
                return;
            }


            // On this path the new state is published before any device command is sent.
            currentState.SetHoldState(newState);
            _controllerContext.OnNext(currentState);
            var offHook = newState == HoldState.NotOnHold;
            var onHold = newState == HoldState.OnHold;
            // Expects a hook-switch signal equal to the new off-hook value plus a flash signal.
            // For example, hold expects HookSwitch false.
            var awaitedSignals = new List<ValueTuple<SignalType, bool>> {
                    new ValueTuple<SignalType, bool>(SignalType.HookSwitch, offHook),
                    new ValueTuple<SignalType, bool>(SignalType.Flash, true),
            };

            // The wait is created before the commands below are sent and awaited after them.
            var commandDone = ObservableOperators.ShareLastAndConnect(_signalSession.WaitForSignals(awaitedSignals.ToArray()));


            // Hold is set before going on-hook; a resume goes off-hook before clearing hold.
            if (onHold)
            {
                _deviceController.Hold(onHold);
                _deviceController.OffHook(offHook);
            }
            else
            {
                _deviceController.OffHook(offHook);
                _deviceController.Hold(onHold);
            }

            await commandDone;
        }

        private async Task SwapToHeldCall()
        {
            var commandDone = ObservableOperators.ShareLastAndConnect(_signalSession.WaitForSignals(new ValueTuple<SignalType, bool>[] {
                    new ValueTuple<SignalType, bool>(SignalType.HookSwitch, true),
            }));

            // Goes off-hook, then clears and sets hold again; only the off-hook signal is awaited.
            _deviceController.OffHook(true);
            _deviceController.Hold(false);
            _deviceController.Hold(true);

            await commandDone;

            currentState.SetHoldState(HoldState.NotOnHold);
            _controllerContext.OnNext(currentState);
        }
    }
}
