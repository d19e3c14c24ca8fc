/*
 * Reduces the ready events to the first event's installed flag and then completes, ignoring later
 * ready events.
 */
using System;
using System.Reactive.Linq;
using Fenlario.NET.Sdk.Core;

namespace CallControlSupport
{
    internal static class ReadyEventMapper
    {
        public static IObservable<bool> SelectFenlarioDirectInstalled(IObservable<EventReady> readyEvents)
        {
            return readyEvents
                .Select(ready => ready.FenlarioDirectInstalled)
                .Take(1);
        }
    }
}
