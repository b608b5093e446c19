namespace Lordetro.Em2s.Application.Foundation;

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FendaVia.Em2s;
using Lordetro.Em2s.Application.Web.API.Settings;

/// <summary>
/// Provides methods for formatting parameters based on their types and culture information.
/// </summary>
internal static class ParametersFormatting
{
    /// <summary>
    /// Formats a collection of parameters based on their types and the specified culture information.
    /// </summary>
    /// <param name="parameters">The collection of parameters to format.</param>
    /// <param name="webApplicationTimeService">The service for converting time between different time zones.</param>
    /// <param name="formatProvider">An object that provides culture-specific formatting information.</param>
    /// <returns>An array of formatted parameters as strings.</returns>
    internal static string[] FormatParameters(IReadOnlyList<object> parameters, WebApplicationTimeService webApplicationTimeService, IFormatProvider formatProvider)
    {
        ValidationHelper.IsNotNull(webApplicationTimeService, null);
        ValidationHelper.IsNotNull(formatProvider, null);

        if (parameters.Count == 0)
        {
            return [];
        }

        var formattedParameters = new List<string>();

        // Elements whose runtime type is not one of the handled types are dropped, so the result
        // can be shorter than the input and positions no longer line up. A null element throws on
        // GetType.
        foreach (var param in parameters)
        {
            var valueType = param.GetType();

            if (valueType == typeof(DateTime))
            {
                // Dates are first converted to web application time and then written with the
                // culture's general date and time pattern.
                var localTimePar = webApplicationTimeService.ConvertToWebApplicationTime((DateTime)param);
                formattedParameters.Add(localTimePar.ToString("G", formatProvider));
            }
            else if (valueType == typeof(double))
            {
                var doublePar = Convert.ToDouble(param);
                formattedParameters.Add(doublePar.ToString("g", formatProvider));
            }
            else if (valueType == typeof(decimal))
            {
                var decimalPar = Convert.ToDecimal(param);
                formattedParameters.Add(decimalPar.ToString("g", formatProvider));
            }
            else if (valueType == typeof(int))
            {
                var intPar = Convert.ToInt32(param);
                // "n0" writes group separators with no decimals, so 1234567 becomes "1,234,567"
                // under an English culture.
                formattedParameters.Add(intPar.ToString("n0", formatProvider));
            }
            else if (valueType == typeof(string))
            {
                var strPar = param.ToString() ?? string.Empty;

                // Empty strings are skipped, which also shifts the positions of any later
                // parameters.
                if (!string.IsNullOrEmpty(strPar))
                {
                    formattedParameters.Add(strPar);
                }
            }
        }

        return formattedParameters.ToArray();
    }

    /// <summary>
    /// Safely formats a string with the specified arguments.
    /// </summary>
    /// <param name="value">The string value to format.</param>
    /// <param name="args">The arguments to format the string with.</param>
    /// <returns>The formatted string if the number of placeholders matches the number of arguments; otherwise, the original string.</returns>
    internal static string SafeFormat(string value, params object[] args)
    {
        // Counts every brace-delimited token, escaped ones included, so "{{x}}" counts as one
        // placeholder. "Hi {0} and {1}" counts two.
        var argCount = Regex.Matches(value, "{(.*?)}").Count;

        // When the counts differ the template comes back unformatted instead of string.Format
        // throwing on a missing argument.
        return (args is null) || (argCount != args!.Length) ? value : string.Format(value, args);
    }
}
