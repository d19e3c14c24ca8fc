/*
 * Brings the device to a requested number of active calls and a requested mute and hold state.
 * With zero calls, it starts one call and then ends calls until the inherited state reports none.
 * Otherwise it starts activeCalls calls, each awaited in turn, then sets mute and finally hold.
 * The work goes through the call, mute and hold controllers.
 */
using CallControlSupport;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Modules.CallControl;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;
using Fenlario.NET.Sdk.Modules.EasyCallControl.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace App.CallControl
{
    internal class CallStateCoordinator : CallStateBase
    {
        private readonly CallController _callController;
        private readonly HoldController _holdController;
        private readonly MuteController _muteController;

        public CallStateCoordinator(CallController callController, HoldController holdController, MuteController muteController, BehaviorSubject<CallControlSnapshot> controllerContext) : base(controllerContext)
        {
            _callController = callController;
            _holdController = holdController;
            _muteController = muteController;
        }

        public async Task SetMuteHoldStateAsync(uint activeCalls, bool isMuteEnabled, bool hasHeldCalls)
        {
            if (activeCalls == 0)
            {
                await _callController.QueueStartCall();

                // The do-while sends at least one end request, even when the start above left the
                // count at zero.
                do
                {
                    try
                    {
                        await _callController.QueueEndCall(false);
                    }
                    catch (Exception)
                    {
                        // An end request that throws stops the loop rather than being retried.
                        break;
                    }
                }
                while (currentState.GetCallCount() > 0);

                return;
            }

            // For example, activeCalls 2 queues and awaits two starts before mute is set.
            for (int i = 0; i < activeCalls; i++)
            {
                await _callController.QueueStartCall();
            }

            var newMuteState = isMuteEnabled ? MuteState.Muted : MuteState.Unmuted;

            await _muteController.SetMuteStateAsync(newMuteState);
            // Hold is set only after mute has completed, because both calls are awaited.
            var newHoldState = hasHeldCalls ? HoldState.OnHold : HoldState.NotOnHold;
            await _holdController.SetHoldState(newHoldState);

        }

    }
}
