/*
 * A HID channel with a descriptor list, an input report stream, output writes, and feature report
 * reads and writes.
 */
using Fenlario.NET.Sdk.DTOs.Events;

namespace Fenlario.NET.Sdk.Comm;

internal interface IHidChannel
{
    List<HidUsage> Descriptor { get; }
    IObservable<HidReport> Input { get; }
    void Output(int usagePage, int usage, byte[] values);

    IObservable<int> GetFeatureReport(int usagePage, int usage);
    void SetFeatureReport(int usagePage, int usage, byte value);
    HidUsage FindDescriptor(int usagePage, int usage, ReportType type);
}
