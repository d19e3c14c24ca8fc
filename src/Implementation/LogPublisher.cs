/*
 * Posted events are pushed into a subject; subscribers read them through Events, which wraps that
 * subject.
 */
using System;
using System.Reactive.Subjects;
using CallControlSupport;
using Fenlario.NET.Sdk.Core;

namespace Implementation
{
    internal class LogPublisher : ILogEventStream
    {
        private readonly IObservable<LogEvent> _onReportEvent;
        public IObservable<LogEvent> Events => _onReportEvent;
        private readonly ISubject<LogEvent> _events = new Subject<LogEvent>();

        public LogPublisher()
        {
            // The _events initializer runs before this constructor body, so the subject exists
            // when it is wrapped here.
            _onReportEvent = ObservableOperators.ShareReplayAndConnect(_events, -1);
        }

        public void Post(LogEvent logEvent)
        {
            _events.OnNext(logEvent);
        }
    }
}
