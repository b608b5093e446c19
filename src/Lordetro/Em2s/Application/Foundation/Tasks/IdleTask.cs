/*
 * Task that only waits for its configured Duration. It logs and reports progress text before and
 * after the wait, and reports full progress at the end.
 */
using System.Diagnostics;
using System.Runtime.Serialization;

using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

namespace Lordetro.Em2s.Application.Foundation.Tasks;

[DataContract(Name = "IdleTask", Namespace = "http://schemas.lordetro.com/em2s/application/1.0.0")]
[LocalizableDisplayName(typeof(TasksResources), nameof(TasksResources.IdleTask))]
public class IdleTask : TaskBase
{
	[DataMember]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(TasksResources), nameof(TasksResources.Duration))]
	[PositiveTimeSpan]
	public TimeSpan Duration { get; set; }

	protected override async Task OnExecuteAsync(ITaskExecutionContext context)
	{
		var logger = context.GetService<ILogger<IdleTask>>();
		// Measures the real elapsed time, which can differ from Duration, for the completion
		// message.
		var swTask = Stopwatch.StartNew();
		var message = $"Executing Idle Task with Duration of [{Duration}]";

		logger.LogInformation(message);
		context.Progress.Report(message);
		// If the token is cancelled, the delay throws, so neither the completion message nor the
		// final progress is reported.
		await Task.Delay(Duration, context.CancellationToken);

		message = $"Executed Idle Task with Elapsed / Duration - {swTask.Elapsed} / [{Duration}]";
		logger.LogInformation(message);
		context.Progress.Report(1, 1, message);
	}
}
