// A softphone's use of the SDK: start it, show its logs and versions, wait for a headset, and run
// one call on it with easy call control: start, mute, unmute, end.
using System.Reactive.Linq;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Modules.EasyCallControl;

var api = Init.InitSdk(new Config(appId: "example-softphone", appName: "Example Softphone"));
api.LogEvents.Subscribe(log => Console.WriteLine($"log [{log.Level}, {log.Layer}] {log.Message}"));

Console.WriteLine($"SDK version: {api.GetSdkVersion()}");
Console.WriteLine($"Device Connector version: {await api.GetDeviceConnectorVersion()}");

var devices = await api.DeviceList.FirstAsync(list => list.Count > 0);
var device = devices[0];
Console.WriteLine($"Device: {device.Name} ({device.Id}), type {device.Type}");

var factory = new EasyCallControlFactory(api);
if (!factory.SupportsEasyCallControl(device))
{
    Console.WriteLine("The device has no call control.");
    return;
}

var call = await factory.CreateSingleCallControl(device);
call.CallActive.Subscribe(active => Console.WriteLine($"Call active: {active}"));
call.MuteState.Subscribe(state => Console.WriteLine($"Mute state: {state}"));
call.RingState.Subscribe(ringing => Console.WriteLine($"Ringing: {ringing}"));

Console.WriteLine("Starting a call");
await call.StartCall();
Console.WriteLine("Muting");
await call.Mute();
Console.WriteLine("Unmuting");
await call.Unmute();
Console.WriteLine("Ending the call");
await call.EndCall();
call.Teardown();
