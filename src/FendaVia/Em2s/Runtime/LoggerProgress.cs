using Microsoft.Extensions.Logging;

namespace FendaVia.Em2s.Runtime;

/// <summary>
/// Represent a progress provider which reports progress to a <see cref="ILogger"/>.
/// </summary>
public class LoggerProgress : IProgress
{
    private readonly ILogger logger;
    private readonly string tracePrefix;
    private readonly LogLevel level;

    /// <summary>
    /// Initializes a new instance of the <see cref="LoggerProgress"/> class.
    /// </summary>
    /// <param name="logger">The logger to use</param>
    /// <param name="tracePrefix">A prefix for all progress messages</param>
    public LoggerProgress(ILogger logger, string tracePrefix = "", LogLevel level = LogLevel.Debug)
    {
        ValidationHelper.IsNotNull(logger, nameof(logger));
        this.logger = logger;
        this.tracePrefix = tracePrefix;
        this.level = level;
    }

    /// <summary>
    /// Report progress.
    /// </summary>
    /// <param name="value">The progress value between 0 and 1.</param>
    /// <param name="operation">The operation which progress is reported</param>
    public void Report(decimal? value, string operation)
    {
        // Value must lie between 0 and 1 inclusive.
        ValidationHelper.IsBetween(value, 0.0m, 1.0m, null);

        // Message is built as "prefix operation : value"; for example prefix "Load", operation
        // "Apply", value 0.5 gives "Load Apply : 0.5".
        string message = string.Empty;

        if (!string.IsNullOrWhiteSpace(tracePrefix))
        {
            message = tracePrefix + " ";
        }

        // Blank operations are left out so the message holds just the prefix and value.
        if (!string.IsNullOrWhiteSpace(operation))
        {
            message = message + operation + " : ";
        }

        // A null value formats as an empty string, leaving the message ending after the separator.
        message += $"{value}";

        // Logged at Debug unless another level is given, so progress stays hidden at default log
        // levels.
        logger.Log(level, message);
    }
}
