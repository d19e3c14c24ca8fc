/*
 * Stands in for a device that cannot handle GNP commands. Events never emits anything, and every
 * request fails with a FeatureNotSupported exception. Query, QueryWith and Send return observables
 * that fail only when subscribed, whereas Post throws immediately at the call.
 */
using System;
using System.Reactive.Linq;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using CallControlSupport;

namespace App.CallControl
{
    internal class UnsupportedGnpDevice : IObservableRequestor
    {
        /// <summary>
        /// Reports the Busylight address even though nothing is ever sent to it.
        /// </summary>
        public ReportFlags Address => ReportFlags.Busylight;

        /// <summary>
        /// Never neither emits nor completes, so subscribers wait indefinitely rather than finish.
        /// </summary>
        public IObservable<GnpPacket> Events => Observable.Never<GnpPacket>();

        public IObservable<R> Query<R>(IProjection<R> message, ReportFlags? address, int timeoutMs = 2500) =>
            Observable.Throw<R>(new FenlarioException("This device does not support GNP commands", ErrorType.FeatureNotSupported));

        public IObservable<R> QueryWith<R, W>(IReadWriteCommand<R, W> message, W value, ReportFlags? address, int timeoutMs = 2500)
            => Observable.Throw<R>(new FenlarioException("This device does not support GNP commands", ErrorType.FeatureNotSupported));

        public void Post<E>(IEncoder<E> message, E value, ReportFlags? address)
            => throw new FenlarioException("This device does not support GNP commands", ErrorType.FeatureNotSupported);

        public IObservable<bool> Send<W>(IEncoder<W> message, W value, ReportFlags? address, int timeoutMs = 2500)
            => Observable.Throw<bool>(new FenlarioException("This device does not support GNP commands", ErrorType.FeatureNotSupported));
    }

}
