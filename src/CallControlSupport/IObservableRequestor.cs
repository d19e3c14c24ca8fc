using App.CallControl;

namespace CallControlSupport;

/// <summary>
/// Sends packets to a device and reads replies. Queries time out after 2500 ms by default, and
/// a null GNP address falls back to Address.
/// </summary>
internal interface IObservableRequestor
{
    ReportFlags Address { get; }
    IObservable<GnpPacket> Events { get; }

    void Post<E>(IEncoder<E> encoder, E value, ReportFlags? address);
    IObservable<R> Query<R>(IProjection<R> projection, ReportFlags? address, int timeout = 2500);
    IObservable<R> QueryWith<R, W>(IReadWriteCommand<R, W> command, W value, ReportFlags? address, int timeout = 2500);
    /// <summary>
    /// Emits true or false to report whether the write was acknowledged within the timeout.
    /// </summary>
    IObservable<bool> Send<W>(IEncoder<W> encoder, W value, ReportFlags? address, int timeout = 2500);
}
