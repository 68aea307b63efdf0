// Stand-in for the SharpRaven package, which no registry here serves: it hands each event on to the
// Sentry SDK, which sends it to the DSN's project.
using System;
using Sentry;

namespace SharpRaven
{
    public class RavenClient
    {
        private readonly SentryClient _client;

        public RavenClient(string dsn)
        {
            _client = new SentryClient(new SentryOptions { Dsn = dsn });
        }

        /// <summary>
        /// Waits up to two seconds for the event to be sent, as callers may end the process right after.
        /// </summary>
        public string Capture(Data.SentryEvent @event)
        {
            var id = _client.CaptureEvent(@event.Event);
            _client.Flush(TimeSpan.FromSeconds(2));
            return id.ToString();
        }
    }
}

namespace SharpRaven.Data
{
    public class SentryEvent
    {
        internal Sentry.SentryEvent Event { get; }

        public SentryEvent(Exception exception)
        {
            Event = new Sentry.SentryEvent(exception);
        }

        public SentryEvent(string message)
        {
            Event = new Sentry.SentryEvent { Message = message };
        }
    }
}
