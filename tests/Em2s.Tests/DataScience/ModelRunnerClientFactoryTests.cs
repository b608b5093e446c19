/*
 * Checks that the model runner client factory, resolved from a minimal host, asks the registered
 * IHttpClientFactory for one new HttpClient per client it creates. It sets that client's base
 * address to the given URL and adds an X-Api-Key default header only when a key is passed. A
 * recording factory replaces the real one so that the test can inspect every HttpClient handed
 * out.
 */
using Lordetro.Em2s.Application.Modeling;
using Lordetro.Em2s.Dss.Endpoint.Api.Client;
using Microsoft.Extensions.DependencyInjection;
using static Em2s.Tests.Runtime.RuntimeHostTests;

namespace Em2s.Tests.DataScience;

[Collection("Database")]
public class ModelRunnerClientFactoryTests
{
    /// <summary>
    /// Runs before each test, since xUnit makes a new instance for every test.
    /// </summary>
    public ModelRunnerClientFactoryTests() => TestDatabase.Reset();

    [Fact]
    public async Task EachClientGetsItsOwnHttpClientOnTheUrlWithTheKeyHeaderOnlyWhenAKeyIsGiven()
    {
        var httpClients = new RecordingHttpClientFactory();
        await using var app = await StartAsync(["--Em2s:Mode=Minimal"], runtime => runtime.Services.AddSingleton<IHttpClientFactory>(httpClients));
        var factory = app.Services.GetRequiredService<IModelRunnerClientFactory>();

        Assert.IsType<ModelRunnerClient>(factory.Create(new Uri("http://models.test/"), "secret"));
        factory.Create(new Uri("http://other.test/"));

        Assert.Equal([new Uri("http://models.test/"), new Uri("http://other.test/")], httpClients.Created.Select(c => c.BaseAddress));
        // The key passed to the first Create is the only value of that header.
        Assert.Equal(["secret"], httpClients.Created[0].DefaultRequestHeaders.GetValues("X-Api-Key"));
        Assert.False(httpClients.Created[1].DefaultRequestHeaders.Contains("X-Api-Key"));
    }

    /// <summary>
    /// Ignores the client name and keeps each HttpClient it returns, in creation order.
    /// </summary>
    private sealed class RecordingHttpClientFactory : IHttpClientFactory
    {
        public List<HttpClient> Created { get; } = [];

        public HttpClient CreateClient(string name)
        {
            Created.Add(new HttpClient());
            // ^1 indexes the last element, which is the client just added.
            return Created[^1];
        }
    }
}
