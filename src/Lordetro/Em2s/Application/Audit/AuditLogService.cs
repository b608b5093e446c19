/*
 * Records and reads audit log entries through IAuditLogRepository, which each call resolves inside
 * its own service scope taken from the root service provider. Writing flows from
 * LogForCurrentUserAsync, which takes the user name from the current HTTP context, into
 * LogForUserAsync, which checks the parameter types before storing the entry with the current UTC
 * time. Reading loads the stored models for a query and turns each one into an AuditLog by looking
 * up its category and action keys in the registered action definitions.
 */
using System.Globalization;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Foundation;
using Lordetro.Em2s.Application.Web.API.Settings;

namespace Lordetro.Em2s.Application.Audit
{
    internal class AuditLogService : IAuditLogService
    {
        /// <summary>
        /// Holds the known action definitions. Only reading matches stored keys against them;
        /// writing takes its keys straight from the definition passed in.
        /// </summary>
        private readonly AuditLogActionRegistrations auditLogActionRegistrations;
        private readonly IRootServiceProvider rootServiceProvider;
        private readonly ITimeService timeService;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly ILogger<IAuditLogService> logger;
        /// <summary>
        /// Used only to format parameters when stored entries are shown; the time an entry is
        /// logged comes from timeService instead.
        /// </summary>
        private readonly WebApplicationTimeService webApplicationTimeService;



        public AuditLogService(IRootServiceProvider rootServiceProvider,
                               AuditLogActionRegistrations auditLogActionRegistrations,
                               ITimeService timeService,
                               IHttpContextAccessor httpContextAccessor,
                               ILogger<AuditLogService> logger,
                               WebApplicationTimeService webApplicationTimeService)
        {
            this.rootServiceProvider = rootServiceProvider;
            this.auditLogActionRegistrations = auditLogActionRegistrations;
            this.timeService = timeService;
            this.httpContextAccessor = httpContextAccessor;
            this.logger = logger;
            this.webApplicationTimeService = webApplicationTimeService;
        }

        public async Task<IReadOnlyCollection<AuditLog>> GetLogsAsync(AuditLogQuery query)
        {
            var auditLogs = new List<AuditLog>();

            // The repository is resolved inside a service scope opened for this call, so no scoped
            // repository is held in a field of this service.
            var auditLogsModel = await rootServiceProvider.RunUnderServiceScopeAsync<Foundation.Audit.IAuditLogRepository, Foundation.Audit.AuditLogModel[]>(auditLogRepository => auditLogRepository.GetLogsAsync(query));
            foreach (var auditLogModel in auditLogsModel)
            {
                auditLogs.Add(TranslateCategoryAndAction(auditLogModel));
            }

            return auditLogs.AsReadOnlyCollection();
        }

        public async Task LogForUserAsync(AuditLogActionDefinition action, string userName, params object[] parameters)
        {

            // Validation runs before the model is built. An invalid parameter throws
            // ArgumentException and nothing is written.
            CheckParametersType(action, parameters);

            // LogTime always comes from timeService as UTC. The parameters are stored as the array
            // that was passed in, after the type check above.
            var auditLogModel = new Foundation.Audit.AuditLogModel
            {
                User = userName,
                LogTime = timeService.GetCurrentUtcTime(),
                CategoryKey = action.Category.Key,
                ActionKey = action.Key,
                Parameters = parameters
            };

            await rootServiceProvider.RunUnderServiceScopeAsync<Foundation.Audit.IAuditLogRepository>(auditLogRepository => auditLogRepository.CreateAsync(auditLogModel));
        }

        public Task LogForCurrentUserAsync(AuditLogActionDefinition action, params object[] parameters)
        {
            // HttpContext is null outside a request, for example in background work, and then the
            // fallback below applies.
            var currentUser = httpContextAccessor.HttpContext?.User;
            if (currentUser is null)
            {
                logger.LogWarning("Unable to get the current user");
                // Outside a request the entry is written under the user name "?" after a warning,
                // instead of failing.
                currentUser = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "?")]));
            }
            // An identity that has no name is logged with an empty user name.
            return LogForUserAsync(action, currentUser.Identity?.Name ?? string.Empty, parameters);
        }

        /// <summary>
        /// Accepts only parameters whose runtime type is exactly int, decimal, double, DateTime,
        /// string or Guid. For example, a long 5 or a float 1.5f throws, and so does a DateTime
        /// whose Kind is Local or Unspecified. A null array or a null element also throws, and each
        /// ArgumentException names the action key.
        /// </summary>
        private static void CheckParametersType(AuditLogActionDefinition action, object[] parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentException(action.Key + " : Parameter cannot be null");
            }

            foreach (var p in parameters)
            {
                if (p == null)
                {
                    throw new ArgumentException(action.Key + " : Parameter cannot be null");
                }

                var objectType = p.GetType();
                if (objectType != typeof(int) && objectType != typeof(decimal) && objectType != typeof(double) && objectType != typeof(DateTime) && objectType != typeof(string) && objectType != typeof(Guid))
                {
                    throw new ArgumentException($"{action.Key} : The type {p.GetType()} of the parameter {p} isn't supported");
                }

                // Convert.ToDateTime returns the boxed DateTime unchanged here, so Kind is the
                // value the caller supplied.
                if (objectType == typeof(DateTime) && Convert.ToDateTime(p).Kind != DateTimeKind.Utc)
                {
                    throw new ArgumentException($"{action.Key} : The kind of {p} Should be UTC");
                }
            }
        }

        /// <summary>
        /// Both keys are matched ignoring case, so a stored pair "entity"/"created" finds a
        /// definition registered as "Entity"/"Created". If several definitions match, the first one
        /// wins.
        /// </summary>
        private AuditLog TranslateCategoryAndAction(Foundation.Audit.AuditLogModel auditLogModel)
        {
            var action = auditLogActionRegistrations.AuditLogActions.FirstOrDefault(x =>
                x.Category.Key.Equals(auditLogModel.CategoryKey, StringComparison.OrdinalIgnoreCase) &&
                x.Key.Equals(auditLogModel.ActionKey, StringComparison.OrdinalIgnoreCase));

            var category = auditLogModel.CategoryKey;
            var actionText = auditLogModel.ActionKey;
            if (action != null)
            {
                // Parameters are formatted with the UI culture current at read time, not the
                // culture of whoever wrote the entry. The result is then put into the action's
                // display text through SafeFormat.
                var formattedParameters = ParametersFormatting.FormatParameters(auditLogModel.Parameters, webApplicationTimeService, CultureInfo.CurrentUICulture);
                category = action.Category.DisplayName;
                actionText = ParametersFormatting.SafeFormat(action.DisplayName, formattedParameters);
            }
            else
            {
                // With no matching definition, the raw keys stand in for both display texts and
                // the parameters are not formatted into the action text.
                logger.LogWarning("Audit log registration not found for {ActionKey} in {CategoryKey}", auditLogModel.ActionKey, auditLogModel.CategoryKey);
            }

            return new AuditLog()
            {
                User = auditLogModel.User,
                Time = auditLogModel.LogTime,
                CategoryKey = auditLogModel.CategoryKey,
                Category = category,
                ActionKey = auditLogModel.ActionKey,
                Action = actionText,
            };
        }
    }
}
