using System.Text;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using SharpRaven;
using SharpRaven.Data;

namespace BelsaRen.Utils
{
    public static class Logger
    {
        /// <summary>
        /// Logs everything to filePath, and sends errors and worse to Sentry. The file is locked only
        /// while written, as it is read while the program runs.
        /// </summary>
        public static void ConfigureFileAppender(string filePath, string sentryDSN)
        {
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline%exception");
            layout.ActivateOptions();
            var fileAppender = new FileAppender
            {
                File = filePath,
                AppendToFile = true,
                Encoding = Encoding.UTF8,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            fileAppender.ActivateOptions();
            var sentryAppender = new SentryAppender(sentryDSN) { Threshold = Level.Error };
            BasicConfigurator.Configure(fileAppender, sentryAppender);
        }

        private class SentryAppender : AppenderSkeleton
        {
            private readonly RavenClient _ravenClient;

            public SentryAppender(string dsn)
            {
                _ravenClient = new RavenClient(dsn);
            }

            protected override void Append(LoggingEvent loggingEvent)
            {
                _ravenClient.Capture(loggingEvent.ExceptionObject != null
                    ? new SentryEvent(loggingEvent.ExceptionObject)
                    : new SentryEvent(loggingEvent.RenderedMessage));
            }
        }
    }
}
