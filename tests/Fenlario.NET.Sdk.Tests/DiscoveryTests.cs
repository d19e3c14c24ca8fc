using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using App.CallControl;
using CallControlSupport;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using Implementation;
using Xunit;

namespace Fenlario.NET.Sdk.Tests;

public class DiscoveryTests
{
    [Fact]
    public async Task HeadsetAttachedDirectlyAppearsWithItsGnpTypeAndLeavesOnDetach()
    {
        var input = new StandIn(StandIn.Ready, StandIn.Headset("usb-1", "SN1", StandIn.HeadsetGnp));
        var api = input.Start();

        var device = await StandIn.Next(api.DeviceAdded);
        // The Id string joins the vendor and product ids in hex with the serial number, and Type
        // comes from the headset's GNP answer.
        Assert.Equal(("Test Headset", 0x0B0E, 0x245A, "SN1", "0B0E:245A:SN1", DeviceType.Headset),
            (device.Name, device.VendorId, device.ProductId, device.SerialNumber, device.Id.ToString(), device.Type));
        Assert.Same(device, Assert.Single(api.CurrentDevices));
        Assert.Contains(DeviceId.DeviceIdFromData(0x0B0E, 0x245A, ""), new HashSet<DeviceId> { device.Id });
        var connection = Assert.Single(device.CurrentConnections);
        // A headset attached directly has a USB connection with no parent.
        Assert.Equal((ConnectionType.Usb, (IConnection)null), (connection.Type, connection.ParentConnection));

        // Both waits are set up before the detach is appended.
        var disconnected = StandIn.Next(connection.OnDisconnect);
        var removed = StandIn.Next(api.DeviceRemoved);
        input.Append("""{"event":"detach","id":"usb-1","serialNumber":"SN1"}""");
        await disconnected;
        Assert.Same(device, await removed);
        Assert.Empty(await StandIn.Next(api.DeviceList));
    }

    [Fact]
    public async Task HeadsetWithoutGnpReportIsOfTypeAnyAndFailsGnpRequestsAtOnce()
    {
        // This attach has no GNP usage, so the device's type cannot be read and stays Any.
        var plain = StandIn.Attach("usb-2", 0x0B0E, 0x0100, "Plain Headset", "SN2", StandIn.Usage(0xFF40, 23, "output"));
        var (_, api, device) = await StandIn.Attached(StandIn.Ready, plain);

        Assert.Equal(DeviceType.Any, device.Type);
        var hid = ((IConnectionBridge)device.CurrentConnections[0]).HidChannel;
        // A channel is built by hand over the HID channel, with the GNP lock taken through the
        // transport layer.
        var requests = new GnpChannel(hid, new GnpLockChannel(((IApiBridge)api).TransportLayer()), "usb-2", ReportFlags.Core);
        // Running the request twice shows that a failed request leaves the queue free for the next
        // one.
        for (var i = 0; i < 2; i++)
            Assert.Equal(ErrorType.DeviceError, (await Assert.ThrowsAsync<FenlarioException>(async () => await requests.Query(CommandDefinitions.DeviceTypeCommand, null, 300))).Type);
    }

    [Fact]
    public async Task DongleShowsTheHeadsetBehindItUntilItLeaves()
    {
        // The dongle at address 1 has one child: a headset of type 1 at address 4 with pid 9306,
        // which becomes the child's ProductId.
        var dongleGnp = """{"type":4,"address":1,"children":[{"type":1,"address":4,"pid":9306,"name":"Child Headset","serialNumber":"C1"}]}""";
        var input = new StandIn(StandIn.Ready, StandIn.Attach("usb-3", 0x0B0E, 0x3000, "Dongle", "D1", StandIn.GnpUsages, dongleGnp));
        var api = input.Start();

        var devices = await StandIn.Next(api.DeviceList, list => list.Count == 2);
        var dongle = devices.Single(d => d.Type == DeviceType.Dongle);
        var child = devices.Single(d => d.Type == DeviceType.Headset);
        Assert.Equal(("Child Headset", 0x0B0E, 9306, "C1"), (child.Name, child.VendorId, child.ProductId, child.SerialNumber));
        var connection = Assert.Single(child.CurrentConnections);
        // The child is reached through the dongle, so its only connection is Indirect and its
        // parent is the dongle's connection.
        Assert.Equal(ConnectionType.Indirect, connection.Type);
        Assert.Same(Assert.Single(dongle.CurrentConnections), connection.ParentConnection);

        var removed = StandIn.Next(api.DeviceRemoved);
        // The dongle's GNP event that the headset of type 1 at address 4 has gone.
        input.Append("""{"event":"hid-input","id":"usb-3","usagePage":65280,"usage":1,"value":[0,1,0,8,13,2,1,4]}""");
        // Read as a GNP header: destination 0, source 1 (the dongle), sequence 0, type Event with
        // length 8, command 13, subcommand 2, and payload type 1 at address 4. When the dongle
        // announces a child, it uses subcommand 1.
        Assert.Same(child, await removed);
        Assert.Same(dongle, Assert.Single(api.CurrentDevices));
    }

    [Fact]
    public async Task GnpRequestThatTimesOutFailsOrIsDroppedLetsTheNextRun()
    {
        var (_, _, device) = await StandIn.Attached(StandIn.Ready, StandIn.Headset("usb-4", "SN4", StandIn.HeadsetGnp));
        var requests = ((IConnectionBridge)device.CurrentConnections[0]).Requests;

        // No reply comes at this address, so the query fails with the timeout after 300 ms.
        await Assert.ThrowsAsync<TimeoutException>(async () => await requests.Query(CommandDefinitions.DeviceTypeCommand, ReportFlags.Device, 300));
        // Send turns the same timeout into false instead of an error.
        Assert.False(await requests.Send(CommandDefinitions.LineStateCommand, ErrorCode.Invalid, ReportFlags.Device, 300));
        var unknownCommand = new ReadCommand<int>(ReportKind.Huge, ResponseCode.Flag, _ => 0);
        var nack = await Assert.ThrowsAsync<FenlarioException>(async () => await requests.Query(unknownCommand, null));
        Assert.Equal(ErrorType.DeviceError, nack.Type);
        // Disposing before the lock arrives drops the request. When its turn comes, run sees the
        // wait disposed and releases the queue at once.
        requests.Query(CommandDefinitions.DeviceTypeCommand, null).Subscribe(_ => { }).Dispose();
        // After the timeout, the Nack and the dropped request, a normal query still gets its
        // answer.
        Assert.Equal(DeviceType.Headset, await requests.Query(CommandDefinitions.DeviceTypeCommand, null));

        // A lock granted at once hands it to the request queued behind, not to the finished one.
        var hid = ((IConnectionBridge)device.CurrentConnections[0]).HidChannel;
        // With a lock that is granted synchronously, two queued queries must both complete, so
        // each release has to pass the lock to the waiting request.
        var grantedAtOnce = new GnpChannel(hid, new GrantedAtOnce(), "usb-4", ReportFlags.Core);
        var both = Task.WhenAll(grantedAtOnce.Query(CommandDefinitions.DeviceTypeCommand, null).ToTask(), grantedAtOnce.Query(CommandDefinitions.DeviceTypeCommand, null).ToTask());
        Assert.Equal(new[] { DeviceType.Headset, DeviceType.Headset }, await both.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    /// <summary>
    /// A lock store whose Acquire returns the id as the token at once and whose Release does
    /// nothing.
    /// </summary>
    private sealed class GrantedAtOnce : IKeyValueStore
    {
        public IObservable<string> Acquire(string id) => Observable.Return(id);

        public void Release(string id, string token) { }
    }

    [Fact]
    public async Task RetryDelayGivesUpAfterItsRetries()
    {
        var attempts = 0;
        // Defer runs the counter on every subscription, so each retry counts as an attempt.
        var failing = Observable.Defer(() => { attempts++; return Observable.Throw<int>(new TimeoutException()); });

        await Assert.ThrowsAsync<TimeoutException>(async () => await failing.RetryWhen(ObservableOperators.CreateRetryDelay(3, 10)));
        // One first attempt plus three retries gives 4 attempts, after which the last
        // TimeoutException is passed on.
        Assert.Equal(4, attempts);
    }
}
