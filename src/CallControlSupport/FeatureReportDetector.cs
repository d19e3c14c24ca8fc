/*
 * Probes a HID channel in one of two ways. When the channel has a feature descriptor on usage page
 * 0xFF30 with usage 0xFFFF, the probe writes 1 and reports whether reading it back gives 1.
 * Otherwise it reads the line state and, unless that already counts as Connected, sends a
 * supported line state that does.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using CallControlSupport;
using Fenlario.NET.Sdk.Comm;
using Fenlario.NET.Sdk.DTOs.Events;

namespace CallControlSupport
{
    internal static class FeatureReportDetector
    {
        /// <summary>
        /// Groups each line ErrorCode by the ConnectionState it counts as. SwitchLineToState
        /// matches codes against these groups, and a code missing here would throw on lookup.
        /// </summary>
        private static readonly Dictionary<ErrorCode, ConnectionState> lineConnectionStates = new Dictionary<ErrorCode, ConnectionState>
        {
            {ErrorCode.Invalid, ConnectionState.Connected},
            {ErrorCode.Pending, ConnectionState.Connected},
            {ErrorCode.Failed, ConnectionState.Connected},
            {ErrorCode.Timeout, ConnectionState.Connected},
            {ErrorCode.Denied, ConnectionState.Connected},
            {ErrorCode.NotSupported, ConnectionState.Connected},
            {ErrorCode.Overflow, ConnectionState.Connected},
            {ErrorCode.Aborted, ConnectionState.Connected},
            {ErrorCode.Unexpected, ConnectionState.Connected},
            {ErrorCode.Success, ConnectionState.Disconnected},
            {ErrorCode.Cancelled, ConnectionState.Disconnected},
            {ErrorCode.Unknown, ConnectionState.Disconnected},
            {ErrorCode.Unavailable, ConnectionState.Connecting},
            {ErrorCode.Conflict, ConnectionState.Connecting},
        };

        public static IObservable<bool> ProbeFeatureReport(IHidChannel hidChannel, IObservableRequestor requests)
        {
            var descr = hidChannel.FindDescriptor(0xFF30, 0xFFFF, ReportType.Feature);
            if (descr != null)
                return Observable.Defer(() =>
                {
                    // Defer delays the write until subscription, so each write happens just before
                    // the read it is paired with.
                    hidChannel.SetFeatureReport(descr.UsagePage, descr.Usage, 1);
                    return hidChannel.GetFeatureReport(descr.UsagePage, descr.Usage).Select(it => it == 1);
                });

            return SwitchLineToState(requests, ConnectionState.Connected);
        }

        private static IObservable<bool> SwitchLineToState(IObservableRequestor requests, ConnectionState lineState)
        {
            bool IsInLineState(ErrorCode x) => lineConnectionStates[x] == lineState;

            var lineIsInState = requests.Query<ErrorCode>(CommandDefinitions.LineStateCommand, null, 2500).Select(IsInLineState);

            // Picks the first supported code that counts as the target state. For Connected,
            // supported [Success, Pending] picks Pending, since Success counts as Disconnected.
            ErrorCode NextState(List<ErrorCode> supported) => supported.Find(IsInLineState);

            IObservable<bool> DoSet(ErrorCode lineStatus) => requests.Send<ErrorCode>(CommandDefinitions.LineStateCommand, lineStatus, null, 2500);

            var requestLines = Observable.Defer(() =>
                requests.Query<List<ErrorCode>>(CommandDefinitions.SupportedLineStates, null, 2500)
                       .Select(NextState)
                       .Select(DoSet)
                       .Switch()
                       .Catch(Observable.Return(false)));

            return ObservableOperators.SwitchOnCondition(lineIsInState, Observable.Return(true), requestLines);
        }
    }
}
