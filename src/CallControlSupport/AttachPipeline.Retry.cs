using System;
using System.Reactive.Linq;
using App.CallControl;

namespace CallControlSupport
{
    internal partial class AttachPipeline
    {
        /// <summary>
        /// Queries one value at the given address, asking again after the growing retry delays.
        /// </summary>
        public static IObservable<T> QueryWithRetry<T>(IObservableRequestor requestor, IProjection<T> projection,
            ReportFlags address, int timeoutMs, int retries, int delayMs)
            => requestor.Query(projection, address, timeoutMs)
                .RetryWhen(ObservableOperators.CreateRetryDelay(retries, delayMs));
    }
}
