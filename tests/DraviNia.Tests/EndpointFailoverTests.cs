using System.Net;
using System.Net.Sockets;
using DraviNia.Services;
using Xunit;

namespace DraviNia.Tests;

/// <summary>
/// Line selection and fail-over of ClientEndpointService and DynamicEndpointHandler against two
/// plain listeners on 127.0.0.1 that play the server lines.
/// </summary>
public sealed class EndpointFailoverTests
{
    /// <summary>A server line: /api/client-config names Advertised, any other /api/ path answers Status with its own name after Delay.</summary>
    private sealed class Line : IDisposable
    {
        private readonly HttpListener _listener = new();
        public string Url { get; }
        public string Advertised { get; set; }
        public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;
        public TimeSpan Delay { get; set; }

        public Line()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            Advertised = Url;
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            _ = ServeAsync();
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening) _ = AnswerAsync(await _listener.GetContextAsync());
        }

        private async Task AnswerAsync(HttpListenerContext context)
        {
            var config = context.Request.Url!.AbsolutePath == "/api/client-config";
            if (!config) await Task.Delay(Delay);
            context.Response.StatusCode = config ? 200 : (int)Status;
            var body = config ? new EndpointConfiguration { BaseUrl = Advertised }.ToEnvelope() : Url;
            try { await using (var writer = new StreamWriter(context.Response.OutputStream)) await writer.WriteAsync(body); }
            catch (HttpListenerException) { /* the client gave up waiting */ }
        }

        public void Dispose() => _listener.Close();
    }

    [Fact]
    public async Task AFailingLineIsDroppedForTheOneTheConfigNowNames()
    {
        using var first = new Line();
        using var second = new Line();
        var cache = Path.Combine(Directory.CreateTempSubdirectory("dravinia-endpoint-").FullName, "endpoint.json");
        File.WriteAllText(cache, new EndpointConfiguration { BaseUrl = first.Url }.ToEnvelope());
        var now = DateTimeOffset.UtcNow;
        var endpoints = new ClientEndpointService(cache, now: () => now);
        var changed = 0;
        endpoints.Changed += () => changed++;
        using var http = new HttpClient(new DynamicEndpointHandler(endpoints, new Uri("https://config.example"), new HttpClientHandler()));

        // The first /api/ request waits for discovery and goes to the cached line.
        Assert.Equal(first.Url, await http.GetStringAsync("https://config.example/api/ping"));
        Assert.Equal(1, changed);

        // The line starts failing and the config now names the second line; the forced refresh
        // after a 5xx waits for the 15-second spacing.
        first.Status = HttpStatusCode.BadGateway;
        first.Advertised = second.Url;
        now = now.AddSeconds(20);
        Assert.Equal(HttpStatusCode.BadGateway, (await http.GetAsync("https://config.example/api/ping")).StatusCode);
        // Changed is raised last (after the switch and the cache file are written), so it is waited for.
        for (var i = 0; i < 100 && changed < 2; i++) await Task.Delay(50);

        Assert.Equal(second.Url, await http.GetStringAsync("https://config.example/api/ping"));
        Assert.Equal(2, changed);
        Assert.Equal(second.Url, EndpointConfiguration.Parse(File.ReadAllText(cache)).BaseUrl);

        // A request that outlives the client's timeout fails the line too, as PelnorioApiClient
        // sends it (its own token set on the request, never cancelled).
        second.Delay = TimeSpan.FromSeconds(3);
        second.Advertised = first.Url;
        now = now.AddSeconds(20);
        using var slow = new HttpRequestMessage(HttpMethod.Get, "https://config.example/api/ping");
        slow.Options.Set(DynamicEndpointHandler.CallerToken, CancellationToken.None);
        using var impatient = new HttpClient(new DynamicEndpointHandler(endpoints, new Uri("https://config.example"), new HttpClientHandler()))
        {
            Timeout = TimeSpan.FromSeconds(1)
        };
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => impatient.SendAsync(slow));
        for (var i = 0; i < 100 && endpoints.Current.BaseUrl != first.Url; i++) await Task.Delay(50);
        Assert.Equal(first.Url, endpoints.Current.BaseUrl);
    }
}
