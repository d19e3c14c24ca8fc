/*
 * Turns raw HID input into call-control signals. Input reports on usage page 0xFF30 with a single
 * value are paired with their descriptor's value type, kept when a Relative value is nonzero or an
 * Absolute value differs from the last one seen for that usage, then gated by the shared lock flag
 * and softphone focus. CreateSignals hands the whole pipeline to ShareAndConnect, and the filtered
 * reports are shared inside it, so descriptor lookups and lastSeenValues writes happen in one
 * place per report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using App.CallControl;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.DTOs.Events;
using Fenlario.NET.Sdk.Modules.CallControl.Signals;

namespace CallControlSupport;

internal class CallControlSignalSource
{
    private readonly IHidChannel hidChannel;
    private readonly IObservable<Unit> onDisconnect;
    private readonly IObservable<bool> softphoneInFocus;
    private readonly BehaviorSubject<bool> hasCallLock;
    private readonly ILogEventStream _log;
    /// <summary>
    /// Last values of Absolute usages keyed by usage, used to drop repeated absolute reports; written for
    /// every report that gets through.
    /// </summary>
    private readonly Dictionary<int, byte[]> lastSeenValues = new();

    public CallControlSignalSource(IHidChannel hidChannel, IObservable<Unit> onDisconnect, IObservable<bool> softphoneInFocus, BehaviorSubject<bool> hasCallLock, ILogEventStream log)
    {
        this.hidChannel = hidChannel;
        this.onDisconnect = onDisconnect;
        this.softphoneInFocus = softphoneInFocus;
        this.hasCallLock = hasCallLock;
        _log = log;
    }

    public IObservable<ICallControlSignal> CreateSignals()
    {
        return ObservableOperators.ShareAndConnect(CallControlSignalObservable());
    }

    private IObservable<ICallControlSignal> CallControlSignalObservable()
    {
        // Shared, so both branches below use one subscription to the input.
        var reports = ObservableOperators.Share(hidChannel.Input
            .Where(r => r.UsagePage == 0xFF30 && r.Values.Length == 1)
            .SelectMany(report =>
                hidChannel.FindDescriptor(report.UsagePage, report.Usage, ReportType.Input) is { } usage 
                    ? Observable.Return((report: report, type: usage.HidValueType))
                    : LogMissingValueType(report))
            .Where(reportAndValueType => IsActiveRelative(reportAndValueType.report, reportAndValueType.type)
                                         || IsChangedPulse(reportAndValueType.report, reportAndValueType.type))
            .Do(reportAndValueType => lastSeenValues[reportAndValueType.report.Usage] = reportAndValueType.report.Values)
            .TakeUntil(onDisconnect));
        
        // Without the lock, only the hook switch and redial pass, and only while the softphone is in
        // focus; with the lock, every filtered report passes.
        var observable = softphoneInFocus.SwitchOnCondition(reports, Observable.Empty<(HidReport report, HidValueType type)>())
            .Where(reportAndValueType => UsagesWithoutCallLock.Contains(reportAndValueType.report.Usage) && !hasCallLock.Value)
            .Merge(reports.Where(reportAndValueType => hasCallLock.Value));
        // A signal counts as active when its single value is above zero. Any error in the pipeline
        // is logged and turned into completion, so subscribers see the signal stream end rather
        // than fail.
        return observable.Select(report => new CallControlSignal(report.report.Usage, report.report.Values[0] > 0, report.type)).Catch<ICallControlSignal, Exception>(exception => { LogExtensions.LogException(_log, exception, StackLayer.NetLib); return Observable.Empty<ICallControlSignal>(); });
    }

    private IObservable<(HidReport report, HidValueType type)> LogMissingValueType(HidReport report)
    {
        LogExtensions.LogMessage(_log, $"Unable to find HidValueType in descriptor for UsagePage: {report.UsagePage} and Usage: {report.Usage}", LogLevel.Error, StackLayer.NetLib);
        return Observable.Empty<(HidReport report, HidValueType type)>();
    }

    /// <summary>
    /// A Relative report passes whenever its value is nonzero, even if it repeats; zero values are
    /// dropped.
    /// </summary>
    private bool IsActiveRelative(HidReport report, HidValueType id) =>
        id == HidValueType.Relative && report.Values[0] != 0;

    /// <summary>
    /// An Absolute report passes when its usage has no cached value yet or its bytes differ; for
    /// example, a usage reporting {1}, {1}, {0} passes the first {1} and the {0} only.
    /// </summary>
    private bool IsChangedPulse(HidReport report, HidValueType id) =>
        id == HidValueType.Absolute && (!lastSeenValues.TryGetValue(report.Usage, out var lastValue) || !Enumerable.SequenceEqual(lastValue, report.Values));

    /// <summary>
    /// These are compared with the report's usage number, so the SignalType values must equal the
    /// HID usage codes.
    /// </summary>
    private static readonly int[] UsagesWithoutCallLock = { (int)SignalType.HookSwitch, (int)SignalType.Redial };
}
