/*
 * Exercises easy call control against a headset that StandIn attaches. Each test starts the SDK on
 * a ready event and one headset, builds a single-call or multi-call control from the factory,
 * drives it through call actions and compares what its state streams emitted. Streams are recorded
 * from before the first action, so each expected array begins with the initial state. Refusals are
 * checked by the ErrorType on the FenlarioException they throw. One test drives the action queue
 * ActionSerializer2 directly.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using App.CallControl;
using CallControlSupport;
using Implementation;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Modules.EasyCallControl;
using Fenlario.NET.Sdk.Modules.EasyCallControl.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using Xunit;

namespace Fenlario.NET.Sdk.Tests;

public class EasyCallControlTests
{
    /// <summary>
    /// Uses the id as both device id and serial number, waits until the device list holds that one
    /// headset, and fails early if the factory does not support it.
    /// </summary>
    private static async Task<(StandIn Input, IApi Api, EasyCallControlFactory Factory, IDevice Device)> Headset(string id)
    {
        var (input, api, device) = await StandIn.Attached(StandIn.Ready, StandIn.Headset(id, id, StandIn.HeadsetGnp));
        var factory = new EasyCallControlFactory(api);
        Assert.True(factory.SupportsEasyCallControl(device));
        return (input, api, factory, device);
    }

    /// <summary>
    /// Fails the test unless the call throws a FenlarioException, and returns its type so the
    /// caller can compare it with the expected error.
    /// </summary>
    private static async Task<ErrorType> Refused(Func<Task> call) => (await Assert.ThrowsAsync<FenlarioException>(call)).Type;

    [Fact]
    public async Task SingleCallIsStartedMutedEndedRungAcceptedAndRejected()
    {
        var (_, api, factory, device) = await Headset("usb-1");
        var control = await factory.CreateSingleCallControl(device);
        var active = StandIn.Record(control.CallActive);
        var mute = StandIn.Record(control.MuteState);
        var ring = StandIn.Record(control.RingState);

        await control.StartCall();
        Assert.Equal(ErrorType.SdkUsageError, await Refused(control.StartCall));
        await control.Mute();
        await control.Unmute();
        await control.EndCall();
        // Waits until the log shows the release-call-lock action that follows EndCall, so the
        // incoming call below is signalled only after that action.
        await StandIn.Next(api.LogEvents, e => e.Message.Contains("\"release-call-lock\""));

        // The task from SignalIncomingCall is taken before the answer and awaited after it: it
        // gives true once accepted and false once rejected.
        var answered = control.SignalIncomingCall();
        await control.AcceptIncomingCall();
        Assert.True(await answered);
        await control.EndCall();
        var rejected = control.SignalIncomingCall();
        await control.RejectIncomingCall();
        Assert.False(await rejected);

        // Traced: start, end, accept and end give false, true, false, true, false, and the
        // rejected call never becomes active. Mute adds Unmuted at each call start and
        // NoOngoingCalls at each end, and the reject adds no value. Ring rises at each signal and
        // falls at the accept and at the reject.
        Assert.Equal(new[] { false, true, false, true, false }, active);
        Assert.Equal(new[] { MuteState.NoOngoingCalls, MuteState.Unmuted, MuteState.Muted, MuteState.Unmuted, MuteState.NoOngoingCalls, MuteState.Unmuted, MuteState.NoOngoingCalls }, mute);
        Assert.Equal(new[] { false, true, false, true, false }, ring);

        control.Teardown();
        // IsEmpty is true because a subscription made after Teardown sees the stream complete
        // without any value.
        Assert.True(await control.CallActive.IsEmpty());
        Assert.Equal(ErrorType.SdkUsageError, await Refused(control.Mute));
    }

    [Fact]
    public async Task MultiCallHoldsResumesAcceptsAndEndsCalls()
    {
        var (_, _, factory, device) = await Headset("usb-2");
        var control = await factory.CreateMultiCallControl(device);
        var calls = StandIn.Record(control.OngoingCalls);
        var hold = StandIn.Record(control.HoldState);

        await control.StartCall();
        await control.StartCall();
        await control.Hold();
        await control.Resume();
        var held = control.SignalIncomingCall();
        await control.AcceptIncomingCall(AcceptIncomingCallBehavior.HoldCurrent);
        Assert.True(await held);
        var replaced = control.SignalIncomingCall();
        await control.AcceptIncomingCall(AcceptIncomingCallBehavior.EndCurrent);
        Assert.True(await replaced);
        await control.EndCall();
        await control.EndCall();
        await control.EndCall();

        // Counts traced: two starts take 0 to 2, and hold and resume keep 2. Accepting with
        // HoldCurrent adds a third call. EndCurrent first ends one call (2) and then adds the new
        // one (3), and three ends go 2, 1, 0. Hold state emits NotOnHold only at the first call,
        // so the HoldCurrent accept adds no hold value.
        Assert.Equal(new[] { 0, 1, 2, 3, 2, 3, 2, 1, 0 }, calls);
        Assert.Equal(new[] { HoldState.NoOngoingCalls, HoldState.NotOnHold, HoldState.OnHold, HoldState.NotOnHold, HoldState.NoOngoingCalls }, hold);
        Assert.Equal(MuteState.NoOngoingCalls, await control.MuteState.FirstAsync());
    }

    [Fact]
    public async Task IncomingCallThatIsNotAnsweredEndsAfterItsTimeout()
    {
        var (_, api, factory, device) = await Headset("usb-3");
        var control = await factory.CreateSingleCallControl(device);
        var ring = StandIn.Record(control.RingState);

        // With a timeout given and no answer, the signal completes with false and ringing returns
        // to false.
        Assert.False(await control.SignalIncomingCall(300));
        Assert.Equal(new[] { false, true, false }, ring);
        // The unanswered call still releases the call lock.
        await StandIn.Next(api.LogEvents, e => e.Message.Contains("\"release-call-lock\""));
    }

    [Fact]
    public async Task CallActionsThatTheStateDoesNotAllowAreRefused()
    {
        var (_, _, factory, device) = await Headset("usb-4");
        var control = await factory.CreateMultiCallControl(device);

        // A new multi-call control has no call and nothing ringing, so each of these actions is
        // refused.
        Assert.Equal(ErrorType.SdkUsageError, await Refused(() => control.AcceptIncomingCall()));
        Assert.Equal(ErrorType.SdkUsageError, await Refused(control.Mute));
        Assert.Equal(ErrorType.SdkUsageError, await Refused(control.Hold));
        Assert.Equal(ErrorType.SdkUsageError, await Refused(control.EndCall));
        Assert.Equal(ErrorType.SdkUsageError, await Refused(control.RejectIncomingCall));
    }

    [Fact]
    public async Task IncomingCallIsRefusedWhileAnotherSoftphoneHoldsTheLock()
    {
        // The attach event reports the call lock as already taken.
        var (_, api, device) = await StandIn.Attached(StandIn.Ready, StandIn.Headset("usb-7", "usb-7", StandIn.HeadsetGnp, callLockTaken: true));
        var control = await new EasyCallControlFactory(api).CreateSingleCallControl(device);

        // WaitAsync turns a hang into a timeout failure instead of a blocked test.
        Assert.Equal(ErrorType.SdkUsageError, await Refused(() => control.SignalIncomingCall().WaitAsync(TimeSpan.FromSeconds(10))));
    }

    [Fact]
    public async Task QueuedActionThatFailsFailsItsCallerAndTheQueueGoesOn()
    {
        // Queues actions on an instance built from fresh streams, null and a new log publisher.
        var queue = new ActionSerializer2(new EasyCallControlInstance(new CallControlStreams(), null, new LogPublisher()));

        // The action fails after Task.Yield, so its exception reaches the caller from an
        // asynchronous continuation. The next ExecuteAsync still completes, which shows the queue
        // did not stall.
        await Assert.ThrowsAsync<InvalidOperationException>(() => queue.ExecuteAsync(async () => { await Task.Yield(); throw new InvalidOperationException(); }).WaitAsync(TimeSpan.FromSeconds(5)));
        await queue.ExecuteAsync(() => Task.CompletedTask).WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task InitialStatesAreCheckedAndApplied()
    {
        // Muted needs an active call, and muted or on hold needs at least one call, so these
        // constructors throw.
        Assert.Equal(ErrorType.SdkUsageError, Assert.Throws<FenlarioException>(() => new SingleInitialState(callActive: false, isMuted: true)).Type);
        Assert.Throws<FenlarioException>(() => new MultiInitialState(0, isMuted: true));
        Assert.Throws<FenlarioException>(() => new MultiInitialState(0, isOnHold: true));

        var (_, _, factory, device) = await Headset("usb-5");
        var control = await factory.CreateMultiCallControl(device, new MultiInitialState(2, isMuted: true, isOnHold: true));

        Assert.Equal(2, await control.OngoingCalls.FirstAsync());
        Assert.Equal(MuteState.Muted, await control.MuteState.FirstAsync());
        Assert.Equal(HoldState.OnHold, await control.HoldState.FirstAsync());
    }

    [Fact]
    public async Task DisconnectTearsDown()
    {
        var (input, _, factory, device) = await Headset("usb-6");
        var control = await factory.CreateSingleCallControl(device, new SingleInitialState(callActive: true));
        // LastAsync is subscribed before the detach, so it resolves with the last value once
        // CallActive completes. True means no false was emitted before the stream ended.
        var ended = control.CallActive.LastAsync().ToTask();

        input.Append("""{"event":"detach","id":"usb-6","serialNumber":"usb-6"}""");
        Assert.True(await ended.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(ErrorType.SdkUsageError, await Refused(control.EndCall));
    }
}
