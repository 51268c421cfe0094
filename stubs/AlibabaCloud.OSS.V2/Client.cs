// Stand-in for the Aliyun OSS SDK (AlibabaCloud.OSS.V2), which is not served. It holds only the types and members
// src/Services/OssDirectUploader.cs uses and does the real transfer over HTTP, path-style
// ({Endpoint}/{bucket}/{key}), against the object store the chat server stand-in serves. The endpoint comes from
// Configuration.Endpoint, which LoadDefault reads from the OSS_ENDPOINT environment variable (for the local stand-in:
// OSS_ENDPOINT=http://127.0.0.1:5080/oss); without it the region's public host is used.
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using AlibabaCloud.OSS.V2.Credentials;
using AlibabaCloud.OSS.V2.Models;
using AlibabaCloud.OSS.V2.Retry;

namespace AlibabaCloud.OSS.V2;

/// <summary>Reports bytes sent: this chunk, so far, and the body's total.</summary>
public delegate void ProgressFunc(long increment, long transferred, long total);

public sealed class Configuration
{
    /// <summary>Object store base address; null means https://oss-{region}.aliyuncs.com.</summary>
    public string? Endpoint { get; set; }
    public IRetryer? Retryer { get; set; }
    public TimeSpan? ConnectTimeout { get; set; }
    public TimeSpan? ReadWriteTimeout { get; set; }
    public TimeSpan? RequestTimeout { get; set; }
    public int? MaxConnections { get; set; }
    public long? UploadEventIntervalBytes { get; set; }

    public static Configuration LoadDefault() => new()
    {
        Endpoint = Environment.GetEnvironmentVariable("OSS_ENDPOINT") is { Length: > 0 } endpoint ? endpoint : null
    };
}

public sealed class OperationOptions;

/// <summary>An error answer of the object store; ErrorCode is its code, e.g. "InvalidSecurityToken".</summary>
public class ServiceException(int statusCode, string errorCode, string message) : Exception(message)
{
    public int StatusCode { get; } = statusCode;
    public string ErrorCode { get; } = errorCode;
}

public sealed class Client : IDisposable
{
    private readonly ICredentialsProvider _credentials;
    private readonly Configuration _configuration;
    private readonly HttpClient _http;
    private readonly string _endpoint;

    public Client(string region, ICredentialsProvider credentialsProvider, Configuration configuration)
    {
        _credentials = credentialsProvider;
        _configuration = configuration;
        _endpoint = (configuration.Endpoint ?? $"https://oss-{region}.aliyuncs.com").TrimEnd('/');
        _http = new HttpClient(new SocketsHttpHandler
        {
            ConnectTimeout = configuration.ConnectTimeout ?? TimeSpan.FromSeconds(10),
            MaxConnectionsPerServer = configuration.MaxConnections ?? int.MaxValue
        })
        { Timeout = configuration.RequestTimeout ?? TimeSpan.FromMinutes(100) };
    }

    public async Task<PutObjectResult> PutObjectAsync(PutObjectRequest request, OperationOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(HttpMethod.Put, request.Bucket, request.Key, "", request.Body,
            request.Body is null ? null : () => Body(request.Body, null, request.ProgressFn), cancellationToken).ConfigureAwait(false);
        return new PutObjectResult { ETag = response.Headers.ETag?.Tag };
    }

    public async Task<InitiateMultipartUploadResult> InitiateMultipartUploadAsync(InitiateMultipartUploadRequest request,
        OperationOptions? options = null, CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(HttpMethod.Post, request.Bucket, request.Key, "?uploads", null, null,
            cancellationToken).ConfigureAwait(false);
        // Reads the answer as JSON. The real OSS service answers this call with an XML
        // InitiateMultipartUploadResult document, and the SDK parses that XML for the UploadId.
        return await response.Content.ReadFromJsonAsync<InitiateMultipartUploadResult>(cancellationToken).ConfigureAwait(false)
            ?? new InitiateMultipartUploadResult();
    }

    public async Task<UploadPartResult> UploadPartAsync(UploadPartRequest request, OperationOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(HttpMethod.Put, request.Bucket, request.Key,
            $"?partNumber={request.PartNumber}&uploadId={Uri.EscapeDataString(request.UploadId ?? "")}", request.Body,
            request.Body is null ? null : () => Body(request.Body, request.ContentLength, request.ProgressFn),
            cancellationToken).ConfigureAwait(false);
        return new UploadPartResult { ETag = response.Headers.ETag?.Tag };
    }

    public async Task<CompleteMultipartUploadResult> CompleteMultipartUploadAsync(CompleteMultipartUploadRequest request,
        OperationOptions? options = null, CancellationToken cancellationToken = default)
    {
        using var response = await SendAsync(HttpMethod.Post, request.Bucket, request.Key,
            $"?uploadId={Uri.EscapeDataString(request.UploadId ?? "")}", null,
            () => JsonContent.Create(request.CompleteMultipartUpload ?? new CompleteMultipartUpload()), cancellationToken)
            .ConfigureAwait(false);
        return new CompleteMultipartUploadResult { ETag = response.Headers.ETag?.Tag };
    }

    public void Dispose() => _http.Dispose();

    private ProgressContent Body(Stream body, long? length, ProgressFunc? progress) =>
        new(body, length ?? (body.CanSeek ? body.Length - body.Position : null), progress,
            _configuration.UploadEventIntervalBytes ?? 0);

    /// <summary>
    /// Signs with the current credentials (HMAC-SHA256 of method, path and date under the secret) and sends. Transient
    /// faults (network errors, 5xx, 429) are retried by the configured retryer when the body can be read again from its
    /// start; an error answer becomes a ServiceException.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string? bucket, string? key, string query,
        Stream? body, Func<HttpContent>? makeContent, CancellationToken token)
    {
        // Puts the bucket first in the path. By default the real SDK puts the bucket in the host
        // name instead (bucket.oss-region.aliyuncs.com).
        var path = $"/{Uri.EscapeDataString(bucket ?? "")}/{string.Join('/', (key ?? "").Split('/').Select(Uri.EscapeDataString))}";
        var start = body is { CanSeek: true } ? body.Position : 0;
        var retryer = _configuration.Retryer;
        for (var attempt = 1; ; attempt++)
        {
            var canRetry = retryer?.ShouldRetry(attempt) == true && (body is null || body.CanSeek);
            if (body is { CanSeek: true }) body.Position = start;
            var credentials = _credentials.GetCredentials();
            var date = DateTimeOffset.UtcNow.ToString("R");
            using var request = new HttpRequestMessage(method, _endpoint + path + query) { Content = makeContent?.Invoke() };
            // The string signed here holds only the method, path and date. Real OSS signatures
            // also cover the content type, the x-oss- headers and subresources such as uploads,
            // uploadId and partNumber.
            var signature = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(credentials.AccessKeySecret),
                Encoding.UTF8.GetBytes($"{method.Method}\n{path}\n{date}")));
            request.Headers.TryAddWithoutValidation("Authorization", $"OSS {credentials.AccessKeyId}:{signature}");
            request.Headers.TryAddWithoutValidation("x-oss-date", date);
            request.Headers.TryAddWithoutValidation("x-oss-security-token", credentials.SecurityToken);
            HttpResponseMessage response;
            try
            {
                response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
            }
            catch (HttpRequestException) when (canRetry)
            {
                await Task.Delay(retryer!.Delay(attempt), token).ConfigureAwait(false);
                continue;
            }
            if (response.IsSuccessStatusCode) return response;
            using (response)
            {
                var status = (int)response.StatusCode;
                if ((status >= 500 || status == 429) && canRetry)
                {
                    await Task.Delay(retryer!.Delay(attempt), token).ConfigureAwait(false);
                    continue;
                }
                ErrorBody? error = null;
                // Reads the error body as JSON. The real service sends errors as an XML Error
                // document with Code and Message elements.
                try { error = await response.Content.ReadFromJsonAsync<ErrorBody>(token).ConfigureAwait(false); }
                catch (System.Text.Json.JsonException) { }
                throw new ServiceException(status, error?.Code ?? $"Http{status}", error?.Message ?? response.ReasonPhrase ?? "");
            }
        }
    }

    private sealed record ErrorBody(string? Code, string? Message);

    /// <summary>Streams the body, reporting progress at most every intervalBytes.</summary>
    private sealed class ProgressContent(Stream body, long? length, ProgressFunc? progress, long intervalBytes) : HttpContent
    {
        protected override async Task SerializeToStreamAsync(Stream stream, System.Net.TransportContext? context)
        {
            var buffer = new byte[81920];
            long transferred = 0, reported = 0;
            int read;
            while ((read = await body.ReadAsync(buffer).ConfigureAwait(false)) > 0)
            {
                await stream.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
                transferred += read;
                if (transferred - reported >= intervalBytes)
                {
                    progress?.Invoke(transferred - reported, transferred, length ?? -1);
                    reported = transferred;
                }
            }
            if (transferred != reported) progress?.Invoke(transferred - reported, transferred, length ?? -1);
        }

        protected override bool TryComputeLength(out long computed)
        {
            computed = length ?? 0;
            return length is not null;
        }
    }
}
