/*
 * Registers a recurring periodic computation task with the scheduler, but only when a
 * configuration flag turns it on. When it is on, `ComputationOptions` is read and validated into a
 * static field, and `PeriodicStateDurationComputeMethod` is registered for scheduling.
 * `GetRecurringPeriod` then turns the validated `RecomputationPeriod` into a daily or an hourly
 * recurring period when the scheduler's callback runs. The order matters:
 * `CheckComputationOptions` must fill the static field before `GetRecurringPeriod` reads it. When
 * the flag is false or missing, nothing is registered and the field stays null.
 */
namespace Lordetro.Em2s.Application.Foundation;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.ComputeMethods.State;
using Lordetro.Em2s.Application.Foundation.Compute;
using Lordetro.Em2s.Application.Scheduler;
using Lordetro.Em2s.Application.TimeSeries;
using System;
using System.Linq;

internal static class ScheduledComputationMethodsTaskExtensions
{
    /// <summary>
    /// The key is read as a boolean and defaults to false when absent.
    /// </summary>
    private const string ForcePeriodicComputationsKey = "Em2s:ComputationOptions:PeriodicComputations:ForcePeriodicComputations";
    /// <summary>
    /// Days may only be 0, which means an hourly period, or 1, which means a daily period.
    /// </summary>
    private static readonly int[] AllowedDaysValues = [0, 1];
    /// <summary>
    /// Every value divides 24 evenly. Each value must also match an `HourRecurringPeriodValue`
    /// member in `GetHourRecurringPeriodValue`.
    /// </summary>
    private static readonly int[] AllowedHoursValues = [1, 2, 3, 4, 6, 8, 12];
    /// <summary>
    /// Null until `CheckComputationOptions` assigns it. `GetRecurringPeriod` dereferences it, so it
    /// must not run before that.
    /// </summary>
    private static ComputationOptions computationOptions = null!;

    internal static void RegisterComputeMethodsToSchedule(this RuntimeInitializationContext context)
    {
        var forcePeriodicComputations = context.Configuration.GetValue(ForcePeriodicComputationsKey, false);

        if (!forcePeriodicComputations)
        {
            return;
        }

        CheckComputationOptions(context.Configuration);

        // The platform's periodic method; modules register theirs the same way.
        context.Services.AddSingleton(new ScheduledComputationRegistration(typeof(PeriodicStateDurationComputeMethod)));

        // The period is computed inside the callback, after validation has populated
        // `computationOptions`.
        context.Features.Scheduler(schedulerOptions =>
        {
            schedulerOptions.RegisterTasks(taskContext =>
            {
                var recurringPeriod = GetRecurringPeriod();

                // Each registration gets a fresh unique id. The task runs once right after
                // startup, then on every trigger.
                var taskOptions = new ScheduledTaskOptions
                {
                    RunImmediatelyAfterStartup = true,
                    Triggers = { new ScheduledTaskTrigger(recurringPeriod) },
                }.WithUniqueId(Guid.NewGuid());

                taskContext.RegisterTask(
                    LocalizableString.FromString("Scheduled Periodic Computation"),
                    _ => new ScheduledPeriodicComputationTaskWorkflow(),
                    taskOptions);
            });
        });
    }

    /// <summary>
    /// A non-zero Days value, which validation limits to 1, gives a daily period with the
    /// configured offset. Otherwise the period is hourly. For example, 1.00:00:00 gives a daily
    /// period, and 06:00:00 gives Every6Hours.
    /// </summary>
    internal static RecurringPeriod GetRecurringPeriod()
    {
        if (computationOptions.PeriodicComputations.RecomputationPeriod.Days != 0)
        {
            return new DailyRecurringPeriod(computationOptions.PeriodicComputations.RecomputationPeriodOffset);
        }

        return new HourRecurringPeriod(GetHourRecurringPeriodValue(), computationOptions.PeriodicComputations.RecomputationPeriodOffset);
    }

    private static void CheckComputationOptions(IConfiguration configuration)
    {
        computationOptions = configuration.GetSection(ComputationOptions.Key).Get<ComputationOptions>()!;

        // A period that mixes days and hours, such as 1.06:00:00, is rejected.
        if (computationOptions.PeriodicComputations.RecomputationPeriod.Days != 0)
        {
            if (computationOptions.PeriodicComputations.RecomputationPeriod.Hours != 0)
            {
                throw new NotSupportedException($"ReComputationPeriod : \"{computationOptions.PeriodicComputations.RecomputationPeriod}\" not supported, it must not be a daily and hourly recurring period at the same time");
            }
        }

        // Any minutes or seconds, as in 01:30:00, are rejected.
        if (computationOptions.PeriodicComputations.RecomputationPeriod.Minutes != 0 || computationOptions.PeriodicComputations.RecomputationPeriod.Seconds != 0)
        {
            throw new NotSupportedException($"ReComputationPeriod : \"{computationOptions.PeriodicComputations.RecomputationPeriod}\" not supported, it must not contain minutes and seconds");
        }

        // Values such as 2.00:00:00 fail here.
        if (!AllowedDaysValues.Contains(computationOptions.PeriodicComputations.RecomputationPeriod.Days))
        {
            throw new NotSupportedException($"ReComputationPeriod : \"{computationOptions.PeriodicComputations.RecomputationPeriod}\" not supported, allowed daily recurring period values \u200B\u200Bare : {string.Join(", ", AllowedDaysValues)}");
        }

        // Only hourly periods are checked against the hour list. A zero period, 00:00:00, has
        // Hours 0, which is not in the list, so it is rejected.
        if (computationOptions.PeriodicComputations.RecomputationPeriod.Days == 0)
        {
            if (!AllowedHoursValues.Contains(computationOptions.PeriodicComputations.RecomputationPeriod.Hours))
            {
                throw new NotSupportedException($"ReComputationPeriod : \"{computationOptions.PeriodicComputations.RecomputationPeriod}\" not supported, allowed hourly recurring period values \u200B\u200Bare : {string.Join(", ", AllowedHoursValues)}");
            }
        }
    }

    /// <summary>
    /// Matches the validated hour count against each enum member's integer value. Any hour count
    /// with no matching member throws.
    /// </summary>
    private static HourRecurringPeriodValue GetHourRecurringPeriodValue()
    {
        var hourPeriod = computationOptions.PeriodicComputations.RecomputationPeriod.Hours;

        switch (hourPeriod)
        {
            case (int)HourRecurringPeriodValue.Every1Hours:
                return HourRecurringPeriodValue.Every1Hours;

            case (int)HourRecurringPeriodValue.Every2Hours:
                return HourRecurringPeriodValue.Every2Hours;

            case (int)HourRecurringPeriodValue.Every3Hours:
                return HourRecurringPeriodValue.Every3Hours;

            case (int)HourRecurringPeriodValue.Every4Hours:
                return HourRecurringPeriodValue.Every4Hours;

            case (int)HourRecurringPeriodValue.Every6Hours:
                return HourRecurringPeriodValue.Every6Hours;

            case (int)HourRecurringPeriodValue.Every8Hours:
                return HourRecurringPeriodValue.Every8Hours;

            case (int)HourRecurringPeriodValue.Every12Hours:
                return HourRecurringPeriodValue.Every12Hours;

            default:
                throw new NotSupportedException($"Invalid hour period value '{computationOptions.PeriodicComputations.RecomputationPeriod.Hours}'");
        }
    }
}
