/*
 * Abstract serializable base for exclusivity rules. A subclass's CanExecute decides whether a
 * pipeline may start while other tasks are running.
 */
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace Lordetro.Em2s.Application.Foundation.Tasks;

[DataContract(Namespace = "http://schemas.lordetro-env.com/aquadvanced/1.0.0")]
[LocalizableDisplayName(typeof(TasksResources), nameof(TasksResources.ExclusivitySettings))]
public abstract class ExclusivitySettingsBase
{
	public abstract ExclusiveExecutionResult CanExecute(ExclusiveExecutionContext context);
}
