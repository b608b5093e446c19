/*
 * Sets the previous-value extension flag on compute methods when defaults are applied, choosing
 * the branch by runtime type. Periodic state duration methods are always set to extend. Methods
 * implementing IMethodWithPreviousValueExtension, or deriving from the double recurrent or
 * instantaneous bases, take the configured default. Any other compute method is left unchanged.
 */
using Microsoft.Extensions.Options;
using FendaVia.Em2s.ComputeMethods;
using FendaVia.Em2s.ComputeMethods.State;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.Foundation.Configuration;

internal class ComputeMethodDefaultValueHandler : DefaultValueProcessorHandler<ComputeMethodBase>
{
    private readonly IOptions<ComputationOptions> computationOptions;

    public ComputeMethodDefaultValueHandler(IOptions<ComputationOptions> computationOptions)
    {
        this.computationOptions = computationOptions;
    }

    /// <summary>
    /// Reads the options value on each access instead of caching it in the constructor.
    /// </summary>
    private ComputationOptions ComputationOptions => computationOptions.Value;

    public override void ApplyDefaultValues(ComputeMethodBase instance)
    {
        // Only the first matching branch runs, so an instance matching several checks gets the
        // forced true only because this check comes first.
        if (instance is PeriodicStateDurationComputeMethod periodicStateDurationComputeMethod)
        {
            periodicStateDurationComputeMethod.ExtendPreviousValue = true;
        }
        else if (instance is IMethodWithPreviousValueExtension methodWithPreviousValueExtension)
        {
            methodWithPreviousValueExtension.ExtendPreviousValue = ComputationOptions.DefaultExtendPreviousValue;
        }
        else if (instance is RecurrentComputeMethodBase<double> recurrentComputeMethodBase)
        {
            recurrentComputeMethodBase.BaseExtendPreviousValue = ComputationOptions.DefaultExtendPreviousValue;
        }
        else if (instance is InstantaneousComputeMethodBase<double> instantaneousComputeMethodBase)
        {
            instantaneousComputeMethodBase.BaseExtendPreviousValue = ComputationOptions.DefaultExtendPreviousValue;
        }
    }
}
