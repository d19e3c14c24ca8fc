/*
 * Narrows a shared requestor to one device address. Events keeps only the packets whose Source
 * equals that address. Each request goes to the inner requestor with that address in place of the
 * one the caller passes. One instance therefore acts as a requestor bound to a single device on a
 * shared channel.
 */
using System;
using System.Reactive.Linq;
using CallControlSupport;

namespace App.CallControl
{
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

        /// <summary>
        /// The caller's address argument is ignored, so passing null still reaches Address; the
        /// same holds for the three methods below.
        /// </summary>
        public void Post<E>(IEncoder<E> apdu, E p, ReportFlags? _) => _inner.Post<E>(apdu, p, Address);

        public IObservable<R> Query<R>(IProjection<R> apdu, ReportFlags? _, int timeOut = 2500) => _inner.Query<R>(apdu, Address, timeOut);

        public IObservable<R> QueryWith<R, W>(IReadWriteCommand<R, W> apdu, W payload, ReportFlags? _, int timeOut = 2500) => _inner.QueryWith<R, W>(apdu, payload, Address, timeOut);

        public IObservable<bool> Send<W>(IEncoder<W> apdu, W payload, ReportFlags? _, int timeOut = 2500) => _inner.Send<W>(apdu, payload, Address, timeOut);

        private bool IsFromSource(GnpPacket packet) => packet.Source == Address;
    }
}
