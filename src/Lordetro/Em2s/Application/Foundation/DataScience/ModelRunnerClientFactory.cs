/*
 * Builds model runner clients for a given base URL. Each client runs over its own HttpClient from
 * IHttpClientFactory, which optionally carries an API key header, and shares the injected options
 * monitor and the input and result converters.
 */
using Microsoft.Extensions.Options;
using Lordetro.Em2s.Application.Modeling;
using Lordetro.Em2s.Dss.Client;
using Lordetro.Em2s.Dss.Endpoint.Api.Client;
using Lordetro.Em2s.Dss.Endpoint.Api.Common.Converters;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

namespace Lordetro.Em2s.Application.Foundation.DataScience
{
    [ExcludeFromCodeCoverage]
    internal class ModelRunnerClientFactory : IModelRunnerClientFactory
    {
        private readonly IOptionsMonitor<ModelRunnerClientOptions> options;
        private readonly IModelInputConverter inputConverter;
        private readonly IModelResultConverter resultConverter;
        private readonly IHttpClientFactory httpClientFactory;

        public ModelRunnerClientFactory(IOptionsMonitor<ModelRunnerClientOptions> options, IModelInputConverter inputConverter, IModelResultConverter resultConverter, IHttpClientFactory httpClientFactory)
        {
            this.options = options;
            this.inputConverter = inputConverter;
            this.resultConverter = resultConverter;
            this.httpClientFactory = httpClientFactory;
        }

        public IModelRunnerClient Create(Uri url, string? apiKey = null)
        {
            // A fresh client per call keeps this header and base address off clients created for
            // other URLs.
            var httpClient = httpClientFactory.CreateClient();

            // A null or empty key means no X-Api-Key header is sent.
            if (!string.IsNullOrEmpty(apiKey))
            {
                httpClient.DefaultRequestHeaders.Add("X-Api-Key", apiKey);
            }

            httpClient.BaseAddress = url;

            return new ModelRunnerClient(options, httpClient, inputConverter, resultConverter);
        }
    }
}
