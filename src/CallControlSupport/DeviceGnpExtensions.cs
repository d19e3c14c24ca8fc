/*
 * Looks through the device's current connections and takes the first bridge whose HID channel has
 * a GNP descriptor, yielding that bridge's request channel. If no connection qualifies, the stream
 * fails with an UnexpectedError.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using App.CallControl;
using Implementation;

namespace CallControlSupport
{
    internal static class DeviceGnpExtensions
    {
        public static IObservable<IObservableRequestor> GetGnpChannel(this IDevice device)
            => ObservableOperators.ThrowIfEmpty(device.CurrentConnections.OfType<IConnectionBridge>().ToObservable().Where(
                bridge => GnpChannel.HasGnpDescriptor(bridge.HidChannel))
            .Select(bridge => bridge.Requests).Take(1),
            new FenlarioException("The device does not support GNP", ErrorType.UnexpectedError));
    }
}
