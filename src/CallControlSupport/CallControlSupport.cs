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
        /// Every ErrorCode that can be read must have an entry here, or the lookup in
        /// SwitchLineToState throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<ErrorCode, ConnectionState> lines = new Dictionary<ErrorCode, ConnectionState>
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

        public static IObservable<bool> ProbeFeatureReport(IHidChannel hidChannel, IObservableRequestor session)
        {
            // Devices that expose this feature report are switched by writing 1 and reading it
            // back. All others fall back to the line-state commands.
            var descr = hidChannel.FindDescriptor(0xFF30, 0xFFFF, ReportType.Feature);
            if (descr != null)
                return Observable.Defer(() =>
                {
                    hidChannel.SetFeatureReport(descr.UsagePage, descr.Usage, 1);
                    return hidChannel.GetFeatureReport(descr.UsagePage, descr.Usage).Select(it => it == 1);
                });

            return SwitchLineToState(session, ConnectionState.Connected);
        }

        private static IObservable<bool> SwitchLineToState(IObservableRequestor session, ConnectionState lineState)
        {
            // Example: with Connected as the target, Code7 or Code1 match but Code9 does not.
            bool IsInLineState(ErrorCode x) => lines[x] == lineState;

            var lineIsInState = session.Query<ErrorCode>(CommandDefinitions.LineStateCommand, null, 2500).Select(IsInLineState);

            // If no supported code maps to the target state, Find yields default(ErrorCode), which
            // is still sent.
            ErrorCode NextState(List<ErrorCode> supported) => supported.Find(IsInLineState);

            IObservable<bool> DoSet(ErrorCode lineStatus) => session.Send<ErrorCode>(CommandDefinitions.LineStateCommand, lineStatus, null, 2500);

            var requestLines = Observable.Defer(() =>
                session.Query<List<ErrorCode>>(CommandDefinitions.SupportedLineStates, null, 2500)
                       .Select(NextState)
                       .Select(DoSet)
                       .Switch()
                       .Catch(Observable.Return(false)));

            // Reports true at once when the line is already in the target state; otherwise asks to
            // switch it.
            var retval = ObservableOperators.SwitchOnCondition(lineIsInState, Observable.Return(true), requestLines);

            return retval;
        }
    }
}

namespace App.CallControl
{
    /// <summary>
    /// Only events from the configured source pass through. Every request uses that source, and the
    /// source argument the caller passes is ignored.
    /// </summary>
    internal class FilteredDeviceEventSource : IObservableRequestor
    {
        private readonly ReportFlags _address;
        private readonly IObservable<GnpPacket> _events;
        private readonly IObservableRequestor _inner;

        public ReportFlags Address => _address;

        public IObservable<GnpPacket> Events => _events;

        public FilteredDeviceEventSource(IObservableRequestor inner, ReportFlags address)
        {
            _inner = inner;
            _address = address;
            _events = _inner.Events.Where(IsFromSource);
        }

        public void Post<E>(IEncoder<E> apdu, E p, ReportFlags? _) => _inner.Post<E>(apdu, p, Address);

        public IObservable<R> Query<R>(IProjection<R> apdu, ReportFlags? _, int timeOut = 2500) => _inner.Query<R>(apdu, Address, timeOut);

        public IObservable<R> QueryWith<R, W>(IReadWriteCommand<R, W> apdu, W payload, ReportFlags? _, int timeOut = 2500) => _inner.QueryWith<R, W>(apdu, payload, Address, timeOut);

        public IObservable<bool> Send<W>(IEncoder<W> apdu, W payload, ReportFlags? _, int timeOut = 2500) => _inner.Send<W>(apdu, payload, Address, timeOut);

        private bool IsFromSource(GnpPacket packet) => packet.Source == Address;
    }
}
