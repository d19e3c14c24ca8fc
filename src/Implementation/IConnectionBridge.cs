/*
 * Extends IConnection with a packet requestor, a HID channel and a way to attach its device.
 */
using CallControlSupport;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.Core.Types;

namespace Implementation;

internal interface IConnectionBridge : IConnection
{
    IObservableRequestor Requests { get; }
    IHidChannel HidChannel { get; }
    void AttachDevice(IDevice device);
}
