// Stand-in for slf4net's LoggerFactory: hands out loggers that write one line per message to the console.
using System;

namespace slf4net
{
    /// <summary>
    /// Debug prints too: no level is filtered here, whereas slf4net leaves that filtering to its
    /// configured backend.
    /// </summary>
    public static class LoggerFactory
    {
        public static ILogger GetLogger(string name) => new ConsoleLogger(name);

        private class ConsoleLogger : ILogger
        {
            private readonly string _name;

            public ConsoleLogger(string name) => _name = name;

            public void Debug(string message) => Write("DEBUG", message);
            public void Info(string message) => Write("INFO", message);
            public void Warn(string message) => Write("WARN", message);
            public void Warn(Exception exception, string message) => Write("WARN", message + Environment.NewLine + exception);
            public void Error(string message) => Write("ERROR", message);

            private void Write(string level, string message) =>
                Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level,-5} {_name}: {message}");
        }
    }
}
