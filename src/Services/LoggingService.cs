/*
 * Writes application log entries through one shared NLog logger and tags each entry with a
 * component name and an operation id, so entries from one operation can be grouped. A static
 * constructor gets the logger and creates the per-user Logs folder before any member is used. Each
 * public method builds an event with CreateLogEvent at its own level and passes it to that logger.
 * The Error overload that takes an exception, and Fatal, also attach that exception to the event.
 */
using System;
using System.IO;
using NLog;

namespace velneTo.Services
{
    /// <summary>
    /// Centralized logging service using NLog for the zenbeRex Print Driver application
    /// </summary>
    public class LoggingService
    {
        private static readonly NLog.Logger _logger;

        static LoggingService()
        {
            // GetCurrentClassLogger names the logger after this class, and CreateLogEvent reuses
            // that name for every event.
            _logger = NLog.LogManager.GetCurrentClassLogger();

            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string logDirectory = Path.Combine(appDataPath, "zenbeRex Print Driver", "Logs");

            // Runs once per process, on first use of any member; if creating the folder throws,
            // that first use fails with a TypeInitializationException.
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
        }

        private static LogEventInfo CreateLogEvent(
            LogLevel level,
            string component,
            string guid,
            string? message,
            object?[] args)
        {
            // The null argument is the format provider, and message is a template filled from
            // args: Info("Auth0Service", id, "Login for {0}", "x") gives the text "Login for x",
            // with component and guid carried as event properties rather than in the text.
            return new LogEventInfo(level, _logger.Name, null, message, args)
            {
                Properties =
                {
                    ["component"] = component,
                    ["guid"] = guid
                }
            };
        }

        public static void Trace(string component, string guid, string message, params object[] args)
        {
            var logEvent = CreateLogEvent(LogLevel.Trace, component, guid, message, args);
            _logger.Log(logEvent);
        }

        public static void Debug(string component, string guid, string message, params object[] args)
        {
            var logEvent = CreateLogEvent(LogLevel.Debug, component, guid, message, args);
            _logger.Log(logEvent);
        }

        public static void Info(string component, string guid, string message, params object[] args)
        {
            var logEvent = CreateLogEvent(LogLevel.Info, component, guid, message, args);
            _logger.Log(logEvent);
        }

        /// <summary>
        /// Maps to NLog's Warn level.
        /// </summary>
        public static void Warning(string component, string guid, string message, params object[] args)
        {
            var logEvent = CreateLogEvent(LogLevel.Warn, component, guid, message, args);
            _logger.Log(logEvent);
        }

        public static void Error(string component, string guid, string message, params object[] args)
        {
            var logEvent = CreateLogEvent(LogLevel.Error, component, guid, message, args);
            _logger.Log(logEvent);
        }

        /// <summary>
        /// The exception is set on the event rather than passed in args, so the template's
        /// placeholders still index only args.
        /// </summary>
        public static void Error(string component, string guid, Exception exception, string message, params object[] args)
        {
            var logEvent = CreateLogEvent(LogLevel.Error, component, guid, message, args);
            logEvent.Exception = exception;
            _logger.Log(logEvent);
        }

        public static void Fatal(string component, string guid, Exception exception, string message, params object[] args)
        {
            var logEvent = CreateLogEvent(LogLevel.Fatal, component, guid, message, args);
            logEvent.Exception = exception;
            _logger.Log(logEvent);
        }
    }
}
