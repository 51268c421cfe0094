/*
 * Uploads a local file straight to Alibaba Cloud OSS with temporary credentials issued by a
 * backend API, then has the backend finalize it and returns the file URL the backend reports.
 * OssDirectUploader asks IOssUploadApi to begin a task and get a grant, builds an OSS client whose
 * credentials come from UploadCredentials, and sends the file as one PUT or as 8 MiB multipart
 * parts. Every OSS call goes through ExecuteAsync, which refreshes credentials near expiry and
 * retries once on a token error. OssUploadApi makes the backend calls as bearer-authenticated JSON
 * POSTs with a short retry loop.
 */
using System.Net;
using System.Net.Http.Json;
using AlibabaCloud.OSS.V2;
using AlibabaCloud.OSS.V2.Credentials;
using AlibabaCloud.OSS.V2.Models;
using AlibabaCloud.OSS.V2.Retry;
using DraviNia.Models;

namespace DraviNia.Services;

/// <summary>
/// UploadAsync keeps all per-upload state in locals, so one instance holds only the API and the
/// optional transport hook, and each upload gets its own credentials and client.
/// </summary>
internal sealed class OssDirectUploader
{
    private readonly IOssUploadApi _api;
    /// <summary>
    /// The hook runs after the defaults below are set, so it can override any of them.
    /// </summary>
    private readonly Action<Configuration>? _configureTransport;

    /// <summary>
    /// Redirects are not followed and the client-wide timeout is infinite, so time limits here rest
    /// on the handler settings and each call's cancellation token.
    /// </summary>
    private static readonly HttpClient SharedHttp = new(new SocketsHttpHandler
    {
        AllowAutoRedirect = false,
        MaxConnectionsPerServer = 16,
        ConnectTimeout = TimeSpan.FromSeconds(10),
        PooledConnectionLifetime = TimeSpan.FromMinutes(10),
        PooledConnectionIdleTimeout = TimeSpan.FromMinutes(2),
        Expect100ContinueTimeout = TimeSpan.FromMilliseconds(100)
    })
    {
        Timeout = Timeout.InfiniteTimeSpan
    };

    public OssDirectUploader(IOssUploadApi api, Action<Configuration>? configureTransport = null)
    {
        _api = api;
        _configureTransport = configureTransport;
    }

    /// <summary>
    /// Reported progress climbs to 0.98 during transfer, is 0.99 before the backend finalize call,
    /// and is 1 once the URL is returned.
    /// </summary>
    public async Task<string> UploadAsync(string filePath, string type, IProgress<double>? progress, CancellationToken token)
    {
        var size = new FileInfo(filePath).Length;
        // A fresh 32-hex-digit id per call means every call begins its own backend task.
        var requestId = Guid.NewGuid().ToString("N");
        var grant = await _api.BeginAsync(requestId, Path.GetFileName(filePath), size, type, token).ConfigureAwait(false);
        string? uploadId = null;
        using var credentials = new UploadCredentials(_api, grant);
        try
        {
            // The test is <=, so a file of exactly 104,857,600 bytes still goes as a single PUT.
            const long maxSinglePutSize = 100L * 1024 * 1024;
            var configuration = Configuration.LoadDefault();
            // These are SDK-level retries and timeouts; ExecuteAsync separately adds only the one
            // retry after a token error.
            configuration.Retryer = ExponentialBackoff.Shared();
            configuration.ConnectTimeout = TimeSpan.FromSeconds(10);
            configuration.ReadWriteTimeout = TimeSpan.FromSeconds(60);
            configuration.RequestTimeout = TimeSpan.FromHours(2);
            configuration.MaxConnections = 6;
            configuration.UploadEventIntervalBytes = 1024 * 1024;
            _configureTransport?.Invoke(configuration);
            using var client = new Client(grant.Region,
                new CredentialsProviderFunc(credentials.GetCredentials), configuration);
            var partSize = 8 * 1024 * 1024;
            // One slot per 8 MiB part, rounded up, and at least one so a zero-byte file still has
            // slot 0; a 20 MiB file gets 3 slots of 8, 8 and 4 MiB.
            var progressBytes = new long[Math.Max(1, (int)((size + partSize - 1) / partSize))];
            var progressLock = new object();

            // Keeps the largest count seen per slot, capped at that part's length, so a retried
            // attempt whose counter restarts at zero does not move progress back; the lock is
            // needed because parts report from parallel tasks.
            void Report(int index, long sent)
            {
                lock (progressLock)
                {
                    progressBytes[index] = Math.Max(progressBytes[index], Math.Min(sent, Math.Min(partSize, size - (long)index * partSize)));
                    progress?.Report(0.98 * progressBytes.Sum() / size);
                }
            }

            if (size <= maxSinglePutSize)
            {
                await ExecuteAsync(async ct =>
                {
                    // The stream is created inside the lambda, so a retry after a token refresh
                    // reads the slice again from its start.
                    using var stream = new UploadSliceStream(filePath, 0, size, size);
                    return await client.PutObjectAsync(new PutObjectRequest
                    {
                        Bucket = grant.Bucket,
                        Key = grant.ObjectKey,
                        Body = stream,
                        ProgressFn = (_, transferred, _) => Report(0, transferred)
                    }, null, ct).ConfigureAwait(false);
                }, credentials, token).ConfigureAwait(false);
            }
            else
            {
                var initResult = await ExecuteAsync(ct => client.InitiateMultipartUploadAsync(new InitiateMultipartUploadRequest
                {
                    Bucket = grant.Bucket,
                    Key = grant.ObjectKey
                }, cancellationToken: ct), credentials, token).ConfigureAwait(false);
                // uploadId is set before any part is sent, so the catch block can abort the
                // multipart upload if a later step fails.
                uploadId = initResult.UploadId ?? throw new InvalidOperationException("OSS上传初始化缺少任务标识");

                // A 250 MiB file gives 32 parts: 31 of 8 MiB and a last one of 2 MiB.
                var parts = new UploadPart[(int)((size + partSize - 1) / partSize)];
                // Up to eight parts run at once; if one throws, ForEachAsync cancels the rest and
                // rethrows, which lands in the catch below.
                await Parallel.ForEachAsync(Enumerable.Range(0, parts.Length),
                    new ParallelOptions { MaxDegreeOfParallelism = 8, CancellationToken = token },
                    async (index, ct) =>
                {
                    // Only the last part can be shorter than partSize; the long cast keeps the
                    // offset from overflowing int on large files.
                    var length = Math.Min(partSize, size - (long)index * partSize);
                    var part = await ExecuteAsync(async attemptToken =>
                    {
                        using var stream = new UploadSliceStream(filePath, (long)index * partSize, length, size);
                        return await client.UploadPartAsync(new UploadPartRequest
                        {
                            Bucket = grant.Bucket,
                            Key = grant.ObjectKey,
                            UploadId = uploadId,
                            PartNumber = index + 1,
                            Body = stream,
                            ContentLength = length,
                            ProgressFn = (_, transferred, _) => Report(index, transferred)
                        }, null, attemptToken).ConfigureAwait(false);
                    }, credentials, ct).ConfigureAwait(false);
                    // The ETag of every part is needed by the complete request, so a part without
                    // one fails the whole upload.
                    if (string.IsNullOrWhiteSpace(part.ETag)) throw new InvalidOperationException("OSS分片缺少校验标识");
                    // Each task writes only its own index, so the array needs no lock and stays
                    // ordered by part number.
                    parts[index] = new UploadPart { PartNumber = index + 1, ETag = part.ETag };
                    // Marks the part fully sent even if the SDK's progress callbacks stopped short
                    // of its length.
                    Report(index, length);
                }).ConfigureAwait(false);
                await ExecuteAsync(ct => client.CompleteMultipartUploadAsync(new CompleteMultipartUploadRequest
                {
                    Bucket = grant.Bucket,
                    Key = grant.ObjectKey,
                    UploadId = uploadId,
                    CompleteMultipartUpload = new CompleteMultipartUpload { Parts = parts.ToList() }
                }, cancellationToken: ct), credentials, token).ConfigureAwait(false);
            }

            progress?.Report(0.99);
            // The backend finalize uses the task id, not the OSS upload id, and its URL is
            // returned only after CompleteAsync has checked it.
            var url = await _api.CompleteAsync(grant.TaskId, token).ConfigureAwait(false);
            progress?.Report(1);
            return url;
        }
        catch (Exception exception)
        {
            // A cancelled or failed multipart upload is aborted, so its parts are not left behind.
            // A single PUT has no upload id. CancellationToken.None lets the abort go out even
            // though the caller's token is already cancelled, and abort errors are swallowed so
            // a cancellation is rethrown unchanged; any other error stays as the inner exception.
            if (uploadId is not null)
            {
                try { await _api.AbortAsync(grant.TaskId, uploadId, CancellationToken.None).ConfigureAwait(false); }
                catch { }
            }
            if (exception is OperationCanceledException) throw;
            throw new InvalidOperationException("文件上传失败，请检查OSS对象存储服务的访问权限或网络连接后重试", exception);
        }
    }

    /// <summary>
    /// Accepts a grant only if the task id is 32 hex digits, every credential and location field is
    /// non-blank, the expiration lies in the future, and the endpoint is exactly the HTTPS root of
    /// the accelerate host on the default port, with no path, query or user info.
    /// </summary>
    internal static void ValidateGrant(OssUploadGrant? grant)
    {
        if (grant is null || !Guid.TryParseExact(grant.TaskId, "N", out _) ||
            string.IsNullOrWhiteSpace(grant.AccessKeyId) || string.IsNullOrWhiteSpace(grant.AccessKeySecret) ||
            string.IsNullOrWhiteSpace(grant.SecurityToken) || string.IsNullOrWhiteSpace(grant.Bucket) ||
            string.IsNullOrWhiteSpace(grant.ObjectKey) || string.IsNullOrWhiteSpace(grant.Region) ||
            grant.Expiration <= DateTimeOffset.UtcNow || !Uri.TryCreate(grant.Endpoint, UriKind.Absolute, out var uri) ||
            uri.Scheme != Uri.UriSchemeHttps || uri.Host != "oss-accelerate.aliyuncs.com" ||
            !uri.IsDefaultPort || uri.AbsolutePath != "/" || uri.Query.Length != 0 || uri.UserInfo.Length != 0)
            throw new InvalidOperationException("服务器返回的OSS加速上传配置或临时凭证无效");
    }

    private sealed class UploadCredentials : ICredentialsProvider, IDisposable
    {
        private readonly IOssUploadApi _api;
        /// <summary>
        /// The grant is replaced as a whole object under the gate and read with Volatile, so a
        /// reader sees either the old grant or the new one, never a mix.
        /// </summary>
        private OssUploadGrant _grant;
        private readonly SemaphoreSlim _refreshGate = new(1, 1);

        public UploadCredentials(IOssUploadApi api, OssUploadGrant initial)
        {
            _api = api;
            _grant = initial;
        }

        /// <summary>
        /// Passed to the SDK as its credentials function; it takes no lock, so it never waits on a
        /// refresh in progress.
        /// </summary>
        public Credentials GetCredentials()
        {
            var grant = Volatile.Read(ref _grant);
            return new Credentials(grant.AccessKeyId, grant.AccessKeySecret, grant.SecurityToken,
                grant.Expiration.UtcDateTime);
        }

        /// <summary>
        /// With no failed token it refreshes only when the grant expires within two minutes; with
        /// one it refreshes only if the current token is still that token. If eight parts fail with
        /// the same expired token, the first refreshes and the other seven see a different token
        /// and return.
        /// </summary>
        public async Task EnsureFreshAsync(string? failedToken, CancellationToken token)
        {
            await _refreshGate.WaitAsync(token).ConfigureAwait(false);
            try
            {
                // A plain read is enough here because writes happen only while holding the gate.
                var current = _grant;
                if (failedToken is null ? current.Expiration > DateTimeOffset.UtcNow.AddMinutes(2)
                    : current.SecurityToken != failedToken) return;
                var fresh = await _api.RefreshAsync(current.TaskId, token).ConfigureAwait(false);
                ValidateGrant(fresh);
                // A refreshed grant must keep the same task, bucket, key, region and endpoint,
                // since the client and any upload id already in use depend on them.
                if (fresh.TaskId != current.TaskId || fresh.Bucket != current.Bucket || fresh.ObjectKey != current.ObjectKey ||
                    fresh.Region != current.Region || fresh.Endpoint != current.Endpoint)
                    throw new InvalidOperationException("刷新后的上传任务不一致");
                Volatile.Write(ref _grant, fresh);
            }
            finally { _refreshGate.Release(); }
        }

        public void Dispose() => _refreshGate.Dispose();
    }

    private static async Task<T> ExecuteAsync<T>(Func<CancellationToken, Task<T>> operation,
        UploadCredentials credentials, CancellationToken token)
    {
        await credentials.EnsureFreshAsync(null, token).ConfigureAwait(false);
        // The token is captured before the call so EnsureFreshAsync can tell whether another
        // caller has already replaced it.
        var usedToken = credentials.GetCredentials().SecurityToken;
        try { return await operation(token).ConfigureAwait(false); }
        catch (Exception ex) when (FindServiceError(ex)?.ErrorCode is "SecurityTokenExpired" or "InvalidSecurityToken" or "ExpiredToken")
        {
            await credentials.EnsureFreshAsync(usedToken, token).ConfigureAwait(false);
            // The retry happens once; a second token error or any other failure propagates to the
            // caller.
            return await operation(token).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Walks the InnerException chain and returns the first ServiceException, or null when there is
    /// none.
    /// </summary>
    private static ServiceException? FindServiceError(Exception ex)
    {
        for (var current = ex; current is not null; current = current.InnerException)
        {
            if (current is ServiceException service) return service;
        }
        return null;
    }
}

internal sealed class OssUploadApi : IOssUploadApi
{
    /// <summary>
    /// Web defaults use camelCase property names and case-insensitive matching when reading.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions =
        new(System.Text.Json.JsonSerializerDefaults.Web);
    /// <summary>
    /// Every backend reply is wrapped in this envelope, and Code 200 marks success.
    /// </summary>
    private sealed class UploadResponse<T>
    {
        public int Code { get; set; }
        public string? Message { get; set; }
        public T? Data { get; set; }
    }

    private readonly HttpClient _http;
    private readonly string _bearerToken;

    public OssUploadApi(HttpClient http, string bearerToken)
    {
        _http = http;
        _bearerToken = bearerToken;
    }

    /// <summary>
    /// The paths are relative, so the HttpClient passed in must have a BaseAddress.
    /// </summary>
    public Task<OssUploadGrant> BeginAsync(string requestId, string filename, long size, string type, CancellationToken token) =>
        PostAsync<OssUploadGrant>("upload/oss/init",
            new { requestId, filename, size, type }, token);

    public Task<OssUploadGrant> RefreshAsync(string taskId, CancellationToken token) =>
        PostAsync<OssUploadGrant>($"upload/oss/{Uri.EscapeDataString(taskId)}/credentials", null, token);

    private sealed class CompletedUpload
    {
        public string Url { get; set; } = "";
    }

    public async Task<string> CompleteAsync(string taskId, CancellationToken token)
    {
        var result = await PostAsync<CompletedUpload>($"upload/oss/{Uri.EscapeDataString(taskId)}/complete",
            null, token).ConfigureAwait(false);
        // Only an absolute https URL is accepted as the finished file's address.
        if (!Uri.TryCreate(result.Url, UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps)
            throw new InvalidOperationException("上传确认未返回有效文件地址");
        return result.Url;
    }

    /// <summary>
    /// The returned data is ignored, but the reply must still carry Code 200 and non-null data, or
    /// the call throws.
    /// </summary>
    public async Task AbortAsync(string taskId, string uploadId, CancellationToken token) =>
        await PostAsync<System.Text.Json.JsonElement>($"upload/oss/{Uri.EscapeDataString(taskId)}/abort?uploadId={Uri.EscapeDataString(uploadId ?? "")}",
            null, token).ConfigureAwait(false);

    /// <summary>
    /// Makes at most three attempts, waiting 400 ms and then 800 ms. 401 and 403 fail at once; 5xx,
    /// 429, network errors and timeouts not caused by the caller's token are retried, and a
    /// cancellation by the caller's token propagates unchanged.
    /// </summary>
    private async Task<T> PostAsync<T>(string path, object? body, CancellationToken token)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, path);
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _bearerToken);
                if (body is not null) request.Content = System.Net.Http.Json.JsonContent.Create(body, options: JsonOptions);
                using var response = await _http.SendAsync(request, token).ConfigureAwait(false);
                if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                    throw new InvalidOperationException("登录已失效或没有上传权限，请重新登录后重试");
                // On the third attempt a 5xx or 429 is no longer retried and falls through to the
                // envelope check, which throws.
                if (attempt < 2 && (response.StatusCode >= HttpStatusCode.InternalServerError ||
                    response.StatusCode == HttpStatusCode.TooManyRequests))
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(400 * (1 << attempt)), token).ConfigureAwait(false);
                    continue;
                }
                UploadResponse<T>? result;
                // A body that is not the expected JSON envelope is reported as a backend that
                // lacks this upload interface.
                try { result = await response.Content.ReadFromJsonAsync<UploadResponse<T>>(JsonOptions, token).ConfigureAwait(false); }
                catch (System.Text.Json.JsonException)
                {
                    throw new InvalidOperationException("服务器尚未提供可用的OSS直传接口，请更新后台后重试");
                }
                if (!response.IsSuccessStatusCode || result?.Code != 200)
                    throw new InvalidOperationException(result?.Message ?? "上传授权失败，请检查登录状态或稍后重试");
                return result.Data ?? throw new InvalidOperationException("上传接口未返回所需数据，请检查后台版本");
            }
            catch (HttpRequestException) when (attempt < 2)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(400 * (1 << attempt)), token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested && attempt < 2)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(400 * (1 << attempt)), token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                throw new InvalidOperationException("上传服务响应超时，请稍后重试");
            }
        }
    }
}
