/*
 * Chooses which of a device's connections call control should use. A connection qualifies when its
 * HID channel exposes at least one of six output usages and the device type is neither Dongle nor
 * Other. GetPreferredConnection sorts the device's connections by type preference and returns the
 * first that qualifies, or null when none does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Implementation;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.DTOs.Events;

namespace CallControlSupport
{
  internal static class DeviceConnectionHelper
  {
    private static readonly ConnectionType[] PreferredConnectionTypeOrder =
      { ConnectionType.Usb, ConnectionType.Indirect, ConnectionType.Bluetooth };
    
    /// <summary>
    /// Usage description of features supported by the firmware that the invoker is specific to
    /// </summary>
    private static readonly HidUsage[] RequiredFeatureSignature =
    {
      new() { UsagePage = 0xFF40, Usage = 0x17, ReportType = ReportType.Output },
      new() { UsagePage = 0xFF40, Usage = 0x18, ReportType = ReportType.Output },
      new() { UsagePage = 0xFF30, Usage = 0x9E, ReportType = ReportType.Output },
      new() { UsagePage = 0xFF40, Usage = 0x21, ReportType = ReportType.Output },
      new() { UsagePage = 0xFF40, Usage = 0x09, ReportType = ReportType.Output },
      new() { UsagePage = 0xFF40, Usage = 0x20, ReportType = ReportType.Output }
    };

    /// <summary>
    /// Checks whether the HID channel exposes any of the relevant feature descriptors.
    /// </summary>
    private static bool SupportsRequiredFeatures(IHidChannel hidChannel) => RequiredFeatureSignature.Any(usage => hidChannel.FindDescriptor(usage.UsagePage, usage.Usage, usage.ReportType) != null);

    /// <summary>
    /// Only one of the six usages has to be present, not all of them.
    /// </summary>
    public static bool IsSupportedDevice(IConnectionBridge conn, DeviceType deviceType) => SupportsRequiredFeatures(conn.HidChannel) &&
                                                                                            deviceType != DeviceType.Dongle &&
                                                                                            deviceType != DeviceType.Other;

    private static List<IConnection> PreferredConnectionOrder(List<IConnection> connections)
    {
      // Orders by position in PreferredConnectionTypeOrder, so Usb (0) precedes Indirect (1) and
      // Bluetooth (2). A type not in the array gets -1 and sorts ahead of Usb. The list passed in
      // is sorted in place.
      connections.Sort(((c1, c2) =>
      {
        int prefIdx1 = Array.IndexOf(PreferredConnectionTypeOrder, c1.Type);
        int prefIdx2 = Array.IndexOf(PreferredConnectionTypeOrder, c2.Type);
        return  prefIdx1 - prefIdx2;
      }));
      
      return connections;
    }

    public static IConnection GetPreferredConnection(IDevice device)
    {
      var currentConnections = PreferredConnectionOrder(device.CurrentConnections);
      return currentConnections.Find(conn => IsSupportedDevice((IConnectionBridge)conn, device.Type));
    }
  }
}
