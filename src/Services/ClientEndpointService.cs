/*
 * Finds the server endpoint configuration over HTTP, keeps it cached on disk and refreshes it in
 * the background. The first EnsureInitializedAsync call starts an initial refresh and an endless
 * 15-second poll loop, then waits a bounded time for an endpoint. RefreshAsync tries a fixed
 * bootstrap host and then the last known base URL. It publishes the first config that parses,
 * saves it, schedules the next check and raises Changed when the base URL differs. Failed
 * refreshes back off exponentially, and diagnostics are appended to a log beside the cache file.
 */
using System.Collections.Concurrent;
using System.Net.Http.Headers;

namespace DraviNia.Services;

/// <summary>Maintains the endpoint cache and quietly switches when the server config changes.</summary>
public sealed class ClientEndpointService
{
    private readonly string _path;
    private readonly HttpClient _transport;
    private readonly SemaphoreSlim _refreshGate = new(1, 1);
    private readonly object _startLock = new();
    private readonly Func<DateTimeOffset> _now;
    private Task? _initial;
    private EndpointConfiguration? _current;
    /// <summary>
    /// A non-forced refresh is skipped before this time, and after a failure a forced one is
    /// skipped too.
    /// </summary>
    private DateTimeOffset _nextCheck;
    private DateTimeOffset _lastAttempt;
    private string? _discoveryHost;
    private int _failures;

    /// <summary>
    /// Pairs with the Volatile.Write in RefreshAsync, because callers read the endpoint without
    /// taking the refresh gate.
    /// </summary>
    public EndpointConfiguration? CurrentOrNull => Volatile.Read(ref _current);
    public EndpointConfiguration Current => CurrentOrNull ?? throw new HttpRequestException("暂时无法获取服务器地址，请检查网络后重试");
    public event Action? Changed;

    public ClientEndpointService(string path, HttpClient? transport = null, Func<DateTimeOffset>? now = null)
    {
        _path = path;
        // The default transport does not follow redirects and gives each request 4 seconds.
        _transport = transport ?? new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(4) };
        _now = now ?? (() => DateTimeOffset.UtcNow);
        try
        {
            // Only the cached BaseUrl is kept, as a discovery host; it is not published as
            // Current.
            var cached = EndpointConfiguration.Parse(File.ReadAllText(_path));
            _discoveryHost = cached.BaseUrl;
        }
        catch (Exception) { /* first launch may not have a cache */ }
    }

    public async Task EnsureInitializedAsync(CancellationToken token = default)
    {
        Task initial;
        // The lock makes sure concurrent callers start only one initial refresh and one poll loop.
        lock (_startLock)
        {
            if (_initial is null)
            {
                _initial = Task.Run(() => RefreshAsync(false));
                _ = Task.Run(PollAsync);
            }

            initial = _initial;
        }

        // Cached endpoints let startup continue immediately.
        if (CurrentOrNull is not null) return;
        try { await initial.WaitAsync(TimeSpan.FromSeconds(6), token).ConfigureAwait(false); }
        catch (TimeoutException) { /* handled below */ }
        if (CurrentOrNull is null)
        {
            token.ThrowIfCancellationRequested();
            // Starts a forced refresh without awaiting it, then reads Current so the call throws
            // HttpRequestException while no endpoint is known.
            _ = RefreshAsync(true);
            _ = Current; // Produces the normal connection error if everything failed.
        }
    }

    private async Task PollAsync()
    {
        while (true)
        {
            await Task.Delay(TimeSpan.FromSeconds(15)).ConfigureAwait(false);
            await RefreshAsync().ConfigureAwait(false);
        }
    }

    public async Task RefreshAsync(bool force = false)
    {
        // A zero timeout makes a caller return at once while another refresh is running, instead
        // of waiting for it.
        if (!await _refreshGate.WaitAsync(0).ConfigureAwait(false)) return;
        try
        {
            var now = _now();
            // Even a forced refresh needs 15 seconds since the last attempt; for example, a force
            // 10 seconds later returns without fetching.
            if (now - _lastAttempt < TimeSpan.FromSeconds(15) || (!force && now < _nextCheck)) return;
            if (_failures > 0 && now < _nextCheck) return;
            _lastAttempt = now;
            // One 12-second budget covers all hosts together, while the transport's own timeout
            // limits each request.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(12));
            EndpointConfiguration? candidate = null;
            // OfType drops a null discovery host, and Distinct stops the same host from being
            // fetched twice.
            foreach (var host in new[] { "https://config.example", _discoveryHost }.OfType<string>().Distinct())
            {
                try { candidate = await FetchAsync(host, timeout.Token).ConfigureAwait(false); break; }
                catch (Exception) { /* try next known bootstrap source */ }
            }
            // Throwing here goes to the catch below, so an all-hosts failure counts toward
            // backoff.
            if (candidate is null) throw new IOException("配置暂时不可用");
            var changed = candidate.BaseUrl != CurrentOrNull?.BaseUrl;
            var updated = candidate with { CheckedAt = now.ToUnixTimeMilliseconds() };
            Volatile.Write(ref _current, updated);
            _discoveryHost = updated.BaseUrl;
            Save(updated);
            _failures = 0;
            _nextCheck = now.AddSeconds(updated.RefreshAfterSeconds);
            if (changed) Changed?.Invoke();
            if (changed) Diagnostic($"selected {updated.BaseUrl}, source={updated.SourcePlatform}, version={updated.Version}");
        }
        catch (Exception ex)
        {
            Diagnostic("refresh failed (" + ex.GetType().Name + "); active=" + (CurrentOrNull?.BaseUrl ?? "unavailable"));
            _failures = Math.Min(_failures + 1, 5);
            // The backoff grows with each failure: 15, 30, 60, 120, then 240 seconds, where the
            // failure count caps at 5.
            _nextCheck = _now().AddSeconds(Math.Min(15 * (1 << (_failures - 1)), 300));
        }
        finally { _refreshGate.Release(); }
    }

    public async Task ConnectionFailedAsync(string host)
    {
        // A failure on a host that is no longer active triggers no refresh.
        if (host == CurrentOrNull?.BaseUrl) await RefreshAsync(true).ConfigureAwait(false);
    }

    private async Task<EndpointConfiguration> FetchAsync(string host, CancellationToken token)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, $"{host}/api/client-config?platform=windows");
        using var response = await _transport.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        // Buffers the body with a 64 KiB limit, so a larger response throws before it is parsed
        // and the next host is tried.
        await response.Content.LoadIntoBufferAsync(64 * 1024, token).ConfigureAwait(false);
        return EndpointConfiguration.Parse(await response.Content.ReadAsStringAsync(token).ConfigureAwait(false));
    }

    private void Save(EndpointConfiguration config)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path + ".tmp", config.ToEnvelope());
            File.Move(_path + ".tmp", _path, true);
        }
        catch (Exception) { /* Network selection remains usable for this process. */ }
    }

    private void Diagnostic(string message)
    {
        try
        {
            var log = Path.ChangeExtension(_path, ".log");
            Directory.CreateDirectory(Path.GetDirectoryName(log)!);
            // A log over 256 KiB is moved to ".previous", replacing the older copy there.
            if (File.Exists(log) && new FileInfo(log).Length > 256 * 1024) File.Move(log, log + ".previous", true);
            File.AppendAllText(log, $"{DateTimeOffset.UtcNow:O} {message}{Environment.NewLine}");
        }
        catch { /* Diagnostics must never affect chat delivery. */ }
    }
}
