/*
 * Checks the text LoggerProgress writes through a logger that keeps each formatted message.
 * Prefix, operation and value are joined into one line, a null value with a blank operation gives
 * an empty message, and a value above one is rejected.
 */
using FendaVia.Em2s.Runtime;
using Microsoft.Extensions.Logging;

namespace Em2s.Tests.Runtime;

public class LoggerProgressTests
{
    [Fact]
    public void ReportsAreLoggedWithPrefixAndOperation()
    {
        var logger = new ListLogger();

        // Prefix Load, operation Apply and value 0.5 give the message "Load Apply : 0.5".
        new LoggerProgress(logger, "Load").Report(0.5m, "Apply");
        new LoggerProgress(logger).Report(null, " ");

        Assert.Equal(["Load Apply : 0.5", ""], logger.Messages);
        Assert.Throws<ArgumentOutOfRangeException>(() => new LoggerProgress(logger).Report(1.5m, "Apply"));
    }

    private sealed class ListLogger : ILogger
    {
        public List<string> Messages { get; } = new();

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            Messages.Add(formatter(state, exception));
        }
    }
}
