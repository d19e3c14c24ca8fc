using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using CallControlSupport;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Modules.CallControl;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using Implementation;
using Xunit;

namespace Fenlario.NET.Sdk.Tests;

public class CallControlTests
{
    /// <summary>
    /// The stand-in notes each action on stderr, which the SDK logs.
    /// </summary>
    private static Task<Core.LogEvent> Noted(IApi api, string action, string detail = "") =>
        StandIn.Next(api.LogEvents, e => e.Message.StartsWith("action:") && e.Message.Contains($"\"{action}\"") && e.Message.Contains(detail));

    [Fact]
    public async Task CallControlTakesTheLockGoesOffHookAndReportsTheHookSwitch()
    {
        var (input, api, device) = await StandIn.Attached(StandIn.Ready, StandIn.Headset("usb-1", "SN1", StandIn.HeadsetGnp));
        var factory = new CallControlFactory(api);
        Assert.True(factory.SupportsCallControl(device));
        var callControl = await factory.CreateCallControl(device);
        // Replay with Connect starts recording signals at once, so presses made before the await
        // below are not lost.
        var signals = callControl.DeviceSignals.Replay();
        signals.Connect();

        Assert.True(await callControl.TakeCallLock());
        await Noted(api, "request-call-lock", "usb-1");
        callControl.OffHook(true);
        // Going off hook shows up as a HID output on usage 23 with the value 1.
        await Noted(api, "hid-output", "\"usage\":23,\"value\":1");
        // A repeated absolute value and a relative zero are no signals.
        input.Press("usb-1", 0x20, 1);
        input.Press("usb-1", 0x20, 1);
        input.Press("usb-1", 0x2F, 0);
        input.Press("usb-1", 0x2F, 1);
        input.Press("usb-1", 0x20, 0);
        // Take(3) ends the wait after exactly the three signals expected, and WaitAsync keeps a
        // missing signal from hanging the test.
        var received = await signals.Take(3).ToList().ToTask().WaitAsync(TimeSpan.FromSeconds(10));
        // Traced press by press: 0x20 with 1 gives HookSwitch true; the repeated 1 gives nothing;
        // 0x2F with 0 gives nothing; 0x2F with 1 gives PhoneMute true, Relative; 0x20 with 0 gives
        // HookSwitch false.
        Assert.Equal(new[] { (SignalType.HookSwitch, true, ValueChangeType.Absolute), (SignalType.PhoneMute, true, ValueChangeType.Relative), (SignalType.HookSwitch, false, ValueChangeType.Absolute) },
            received.Select(s => (s.Type, s.Value, s.ValueChangeType)));
        callControl.ReleaseCallLock();
        await Noted(api, "release-call-lock", "usb-1");
    }

    [Fact]
    public async Task WithoutTheLockOnlyTheHookSwitchPassesAndOnlyInFocus()
    {
        // No TakeCallLock here, so the call control works without the lock.
        var (input, api, device) = await StandIn.Attached(StandIn.Ready, StandIn.Headset("usb-2", "SN2", StandIn.HeadsetGnp));
        var callControl = await new CallControlFactory(api).CreateCallControl(device);
        var signals = callControl.DeviceSignals.Replay();
        signals.Connect();

        input.Press("usb-2", 0x20, 1);
        input.Append("""{"event":"softphone-in-focus","infocus":true}""");
        input.Press("usb-2", 0x2F, 1);
        input.Press("usb-2", 0x20, 0);

        // The first press comes before focus and is dropped. The mute press is dropped without the
        // lock. So the first signal that arrives is the hook switch going to false.
        var signal = await StandIn.Next(signals);
        Assert.Equal((SignalType.HookSwitch, false), (signal.Type, signal.Value));
    }

    [Fact]
    public async Task LockRefusedOnOneConnectionIsFalseAndReleasesTheOther()
    {
        // Both connections share the serial SN3, and the second one is attached with the call lock
        // already held elsewhere.
        var (input, api, device) = await StandIn.Attached(StandIn.Ready, StandIn.Headset("usb-3a", "SN3", StandIn.HeadsetGnp));
        input.Append(StandIn.Headset("usb-3b", "SN3", StandIn.HeadsetGnp, callLockTaken: true));
        // The device is taken only once both connections belong to it, so TakeCallLock asks on
        // both.
        await StandIn.Next(device.ConnectionList, list => list.Count == 2);
        var callControl = await new CallControlFactory(api).CreateCallControl(device);

        // One refusal makes the whole result false, and the lock already won on usb-3a is given
        // back.
        Assert.False(await callControl.TakeCallLock());
        await Noted(api, "release-call-lock", "usb-3a");
        // After a failed TakeCallLock, commands fail as if the lock were never requested.
        Assert.Equal(ErrorType.SdkUsageError, Assert.Throws<FenlarioException>(() => callControl.Mute(true)).Type);
    }

    [Fact]
    public async Task CommandsNeedTheLockAUsageAndTheConnection()
    {
        // This device has the off-hook output and the hook-switch input but no hold usage.
        var noHold = string.Join(",", StandIn.Usage(0xFF40, 23, "output"), StandIn.Usage(0xFF30, 0x20, "input"));
        var (input, api, device) = await StandIn.Attached(StandIn.Ready, StandIn.Attach("usb-4", 0x0B0E, 0x0200, "No Hold", "SN4", noHold));
        var callControl = await new CallControlFactory(api).CreateCallControl(device);

        // Commands before TakeCallLock are a usage error.
        Assert.Equal(ErrorType.SdkUsageError, Assert.Throws<FenlarioException>(() => callControl.OffHook(true)).Type);
        Assert.True(await callControl.TakeCallLock());
        // With the lock held, a command for a usage the device lacks is FeatureNotSupported.
        Assert.Equal(ErrorType.FeatureNotSupported, Assert.Throws<FenlarioException>(() => callControl.Hold(true)).Type);

        // The wait is set up before the detach is appended, so the disconnect cannot pass unseen.
        var disconnected = StandIn.Next(callControl.OnDisconnect);
        input.Append("""{"event":"detach","id":"usb-4","serialNumber":"SN4"}""");
        await disconnected;
        // Once the connection is gone, commands are a usage error again, even though the lock was
        // taken.
        Assert.Equal(ErrorType.SdkUsageError, Assert.Throws<FenlarioException>(() => callControl.OffHook(true)).Type);
    }

    [Fact]
    public async Task DeviceWithoutCallControlIsRefused()
    {
        // With only the hook-switch input usage, the device is not one that supports call control.
        var (_, api, device) = await StandIn.Attached(StandIn.Ready, StandIn.Attach("usb-5", 0x0B0E, 0x0300, "Speaker", "SN5", StandIn.Usage(0xFF30, 0x20, "input")));
        var factory = new CallControlFactory(api);

        Assert.False(factory.SupportsCallControl(device));
        Assert.Equal(ErrorType.FeatureNotSupported, (await Assert.ThrowsAsync<FenlarioException>(() => factory.CreateCallControl(device))).Type);
    }

    [Fact]
    public async Task WithoutFenlarioDirectTheDeviceIsSwitchedByFeatureReportOrLineState()
    {
        // The ready event reports no Fenlario Direct, so creating a call control has to switch the
        // device over itself.
        var ready = """{"event":"ready","version":"2.4.1","fenlarioDirectInstalled":false}""";
        var feature = string.Join(",", StandIn.CallControlUsages, StandIn.Usage(0xFF30, 0xFFFF, "feature"));
        var (input, api, withFeature) = await StandIn.Attached(ready, StandIn.Attach("usb-6", 0x0B0E, 0x0400, "Feature Headset", "SN6", feature));
        var factory = new CallControlFactory(api);

        Assert.NotNull(await factory.CreateCallControl(withFeature));
        // For a device with the 0xFF30/0xFFFF feature usage, creating the call control sets that
        // feature to 1.
        await Noted(api, "set-hid-feature", "\"usage\":65535,\"value\":1");

        input.Append(StandIn.Headset("usb-7", "SN7", StandIn.HeadsetGnp));
        // The second device has GNP but not that feature, so it is switched through its line state
        // instead.
        var withLineState = (await StandIn.Next(api.DeviceList, list => list.Count == 2)).Single(d => d.SerialNumber == "SN7");
        Assert.NotNull(await factory.CreateCallControl(withLineState));
        var requests = ((IConnectionBridge)withLineState.CurrentConnections[0]).Requests;
        Assert.Equal(ErrorCode.Invalid, await requests.Query(CommandDefinitions.LineStateCommand, null));
    }
}
