/*
 * Immutable record pairing a runtime scheduler with the pipeline task currently executing.
 */
using FendaVia.Em2s.Runtime;

namespace Lordetro.Em2s.Application.Foundation.Tasks;

public record ExclusiveExecutionContext(
    IRuntimeScheduler RuntimeScheduler,
    PipelineTask ExecutingPipeline );
