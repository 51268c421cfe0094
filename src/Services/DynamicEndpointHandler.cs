using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DraviNia.Services;

/// <summary>
/// 每次请求前把 BaseAddress 替换成「当前选中线路」的 URL。
/// </summary>
public sealed class DynamicEndpointHandler : DelegatingHandler
{
    private readonly ClientEndpointService endpoints;
    private readonly Uri initialBase;

    /// <summary>
    /// The caller's own token, set on the request by the sender. The token SendAsync gets is also
    /// cancelled by HttpClient.Timeout, so only this one tells a timeout from the caller's cancel.
    /// </summary>
    public static readonly HttpRequestOptionsKey<CancellationToken> CallerToken = new(nameof(CallerToken));

    public DynamicEndpointHandler(ClientEndpointService endpoints, Uri initialBase, HttpMessageHandler inner) : base(inner)
    {
        this.endpoints = endpoints;
        this.initialBase = initialBase;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
    {
        var url = request.RequestUri;

        // 跳过场景：
        //   ① 主机与 initialBase 不同的请求
        //   ② 路径不以 /api/ 开头的请求
        if (url.GetLeftPart(UriPartial.Authority) != initialBase.GetLeftPart(UriPartial.Authority)
            || !url.AbsolutePath.StartsWith("/api/", StringComparison.Ordinal))
        {
            return await base.SendAsync(request, token).ConfigureAwait(false);
        }

        // Initialization must finish before Current is read, so the first /api/ request waits for
        // it instead of using an unset line.
        await endpoints.EnsureInitializedAsync(token).ConfigureAwait(false);
        var config = endpoints.Current;
        // Only scheme, host and port are replaced; path and query are kept, so BaseUrl should not
        // end with a slash or the path gets a double slash.
        request.RequestUri = new Uri(config.BaseUrl + url.PathAndQuery);

        try
        {
            var response = await base.SendAsync(request, token).ConfigureAwait(false);

            // HTTP 层错误也要摘除线路（5xx / 408），让下一次请求换 URL。
            var status = response.StatusCode;
            if (status == HttpStatusCode.RequestTimeout || (int)status >= 500)
            {
                // Not awaited, so marking the line as failed never delays or fails this response;
                // the caller still gets the 5xx or 408 as returned.
                _ = endpoints.ConnectionFailedAsync(config.BaseUrl);
            }

            return response;
        }
        catch (HttpRequestException)
        {
            // DNS / TCP 连接失败 / TLS 握手失败 等网络层异常
            _ = endpoints.ConnectionFailedAsync(config.BaseUrl);
            // The line is reported, but this request is not retried on another line; the exception
            // reaches the caller unchanged.
            throw;
        }
        catch (OperationCanceledException) when (!(request.Options.TryGetValue(CallerToken, out var callerToken) ? callerToken : token).IsCancellationRequested)
        {
            // 非调用方取消（超时）也视为线路失败，异常继续抛给调用方
            _ = endpoints.ConnectionFailedAsync(config.BaseUrl);
            // Cancellation asked for by the caller (its CallerToken, or this token when none is
            // set) does not match this filter, so it never counts against the line.
            throw;
        }
    }
}
