/*
 * Drives easy call control from headset buttons. StandIn appends input reports on page 0xFF30 to
 * the input file, and each test waits for the state change or log line the SDK produces. The hook
 * switch is absolute, so 1 is off hook and 0 is on hook. Mute, flash and reject are relative and
 * act on each press.
 */
using System.Reactive.Linq;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Modules.EasyCallControl;
using Fenlario.NET.Sdk.Modules.EasyCallControl.Types;
using Xunit;

namespace Fenlario.NET.Sdk.Tests;

public class HeadsetButtonTests
{
    /// <summary>
    /// These values match the input usages declared in StandIn.CallControlUsages.
    /// </summary>
    private const int HookSwitch = 0x20, Flash = 0x21, PhoneMute = 0x2F, RejectCall = 0xFFFD;

    private static async Task<(StandIn Input, IApi Api, EasyCallControlFactory Factory, IDevice Device)> Headset(string id)
    {
        var (input, api, device) = await StandIn.Attached(StandIn.Ready, StandIn.Headset(id, id, StandIn.HeadsetGnp));
        return (input, api, new EasyCallControlFactory(api), device);
    }

    [Fact]
    public async Task HeadsetStartsRejectsAnswersMutesAndEndsCalls()
    {
        var (input, _, factory, device) = await Headset("usb-1");
        var control = await factory.CreateSingleCallControl(device);

        // With no call the SDK holds no call lock, so going off hook counts only in focus.
        input.Append("""{"event":"softphone-in-focus","infocus":true}""");
        input.Press("usb-1", HookSwitch, 1);
        await StandIn.Next(control.CallActive, active => active);
        await control.EndCall();
        // Puts the switch back on hook, so the answer below is a fresh off-hook press.
        input.Press("usb-1", HookSwitch, 0);

        var rejected = control.SignalIncomingCall();
        // Waits for ringing so the reject press lands on a ringing call.
        await StandIn.Next(control.RingState, ringing => ringing);
        input.Press("usb-1", RejectCall, 1);
        Assert.False(await rejected);

        var answered = control.SignalIncomingCall();
        await StandIn.Next(control.RingState, ringing => ringing);
        input.Press("usb-1", HookSwitch, 1);
        Assert.True(await answered);
        Assert.True(await control.CallActive.FirstAsync());
        // Each mute press toggles, first to Muted and then back to Unmuted.
        input.Press("usb-1", PhoneMute, 1);
        await StandIn.Next(control.MuteState, state => state == MuteState.Muted);
        input.Press("usb-1", PhoneMute, 1);
        await StandIn.Next(control.MuteState, state => state == MuteState.Unmuted);
        // Going on hook ends the answered call.
        input.Press("usb-1", HookSwitch, 0);
        await StandIn.Next(control.CallActive, active => !active);
    }

    [Fact]
    public async Task FlashHoldsSwapsAndAcceptsOnMultiCallControl()
    {
        var (input, _, factory, device) = await Headset("usb-2");
        var control = await factory.CreateMultiCallControl(device);
        await control.StartCall();

        // With one call, flash puts it on hold. With a held call and a second active one, flash
        // requests a swap. While ringing, flash accepts, giving three calls.
        input.Press("usb-2", Flash, 1);
        await StandIn.Next(control.HoldState, state => state == HoldState.OnHold);
        await control.StartCall();

        // Subscribed before the press so the swap request cannot be missed.
        var swapped = StandIn.Next(control.SwapRequest);
        input.Press("usb-2", Flash, 1);
        await swapped;

        var accepted = control.SignalIncomingCall();
        await StandIn.Next(control.RingState, ringing => ringing);
        input.Press("usb-2", Flash, 1);
        Assert.True(await accepted);
        Assert.Equal(3, await control.OngoingCalls.FirstAsync());
    }

    [Fact]
    public async Task AwaitedSignalAndFlashOnSingleCallControlAreIgnored()
    {
        var (input, api, factory, device) = await Headset("usb-3");
        var control = await factory.CreateSingleCallControl(device);
        var active = StandIn.Record(control.CallActive);

        // The task is taken without awaiting, so the test can press the hook switch while
        // StartCall is still pending.
        var started = control.StartCall();
        // The SDK sends off-hook once it waits for the headset's hook switch as the answer.
        await StandIn.Next(api.LogEvents, e => e.Message.Contains("\"hid-output\"") && e.Message.Contains("\"usage\":23,\"value\":1"));
        input.Press("usb-3", HookSwitch, 1);
        await started;
        input.Press("usb-3", Flash, 1);

        // Both presses are logged as ignored. CallActive records only false then true, so neither
        // press started or ended another call.
        await StandIn.Next(api.LogEvents, e => e.Message == "Ignored signal: HookSwitch [True]");
        await StandIn.Next(api.LogEvents, e => e.Message == "Ignored signal: Flash [True]");
        Assert.Equal(new[] { false, true }, active);
    }
}
