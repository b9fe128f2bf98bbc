// Stand-in for the Umbraco 8 host's logging (Umbraco.Core.Logging): a logger writing to the
// console, with the message forms the add-on uses (templates with values, or with value getters).
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Umbraco.Core.Logging
{
    public enum LogLevel { Debug, Info, Warn, Error }

    public interface ILogger
    {
        void Write(LogLevel level, Type reporting, Exception exception, string messageTemplate, object[] values);
    }

    public interface IProfilingLogger : ILogger { }

    public class ConsoleLogger : IProfilingLogger
    {
        public static LogLevel MinLevel = LogLevel.Info;

        public void Write(LogLevel level, Type reporting, Exception exception, string messageTemplate, object[] values)
        {
            if (level < MinLevel) return;
            // Values are written here as plain text; Umbraco's logger renders through Serilog,
            // which puts quotes around string values.
            Console.WriteLine("{0:HH:mm:ss} {1,-5} [{2}] {3}{4}", DateTime.Now, level, reporting.Name,
                Format(messageTemplate, values), exception == null ? string.Empty : " " + exception);
        }

        /// <summary>Fills {0} or {name} placeholders in order with the values.</summary>
        private static string Format(string template, object[] values)
        {
            if (template == null || values == null || values.Length == 0) return template;
            int index = 0;
            return Regex.Replace(template, @"\{[^{}]+\}", m =>
            {
                var position = int.TryParse(m.Value.Trim('{', '}'), out var n) ? n : index;
                index++;
                return position < values.Length ? Convert.ToString(values[position]) : m.Value;
            });
        }
    }

    public static class LoggerExtensions
    {
        /// <summary>Logs the message, then how long it took when disposed.</summary>
        public static IDisposable DebugDuration<T>(this ILogger logger, string message, params object[] values)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            logger.Debug<T>(message, values);
            return new Done(() => logger.Debug<T>(message + " ({0}ms)", values.Concat(new object[] { watch.ElapsedMilliseconds }).ToArray()));
        }

        private class Done : IDisposable
        {
            private readonly Action action;
            public Done(Action action) { this.action = action; }
            public void Dispose() => action();
        }

        /// <summary>
        /// This checks the console logger's static level, whatever logger is passed in; Umbraco
        /// asks the logger itself.
        /// </summary>
        public static bool IsEnabled<T>(this ILogger logger, LogLevel level) => level >= ConsoleLogger.MinLevel;

        private static object[] Values(Func<object>[] getters) => getters.Select(g => g()).ToArray();

        public static void Debug<T>(this ILogger logger, string message, params object[] values)
            => logger.Write(LogLevel.Debug, typeof(T), null, message, values);

        public static void Debug<T>(this ILogger logger, string message, params Func<object>[] values)
            => logger.Write(LogLevel.Debug, typeof(T), null, message, Values(values));

        public static void Info<T>(this ILogger logger, string message, params object[] values)
            => logger.Write(LogLevel.Info, typeof(T), null, message, values);

        public static void Info<T>(this ILogger logger, string message, params Func<object>[] values)
            => logger.Write(LogLevel.Info, typeof(T), null, message, Values(values));

        public static void Warn<T>(this ILogger logger, string message, params object[] values)
            => logger.Write(LogLevel.Warn, typeof(T), null, message, values);

        public static void Warn<T>(this ILogger logger, string message, params Func<object>[] values)
            => logger.Write(LogLevel.Warn, typeof(T), null, message, Values(values));

        public static void Warn<T>(this ILogger logger, Exception exception, string message, params object[] values)
            => logger.Write(LogLevel.Warn, typeof(T), exception, message, values);

        public static void Error<T>(this ILogger logger, string message, params object[] values)
            => logger.Write(LogLevel.Error, typeof(T), null, message, values);

        public static void Error<T>(this ILogger logger, Exception exception, string message, params object[] values)
            => logger.Write(LogLevel.Error, typeof(T), exception, message, values);

        public static void Error<T>(this ILogger logger, string message, Exception exception)
            => logger.Write(LogLevel.Error, typeof(T), exception, message, null);
    }
}
