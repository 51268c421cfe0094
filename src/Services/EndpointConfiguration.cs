using System.Text.Json;

namespace DraviNia.Services;

/// <summary>
/// The server line chosen by /api/client-config. The server's reply and the cache file share the
/// envelope {code, message, data}, so Parse reads both and ToEnvelope writes the cache.
/// </summary>
public sealed record EndpointConfiguration
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public string BaseUrl { get; init; } = "";
    public int RefreshAfterSeconds { get; init; } = 300;
    public string SourcePlatform { get; init; } = "";
    public string Version { get; init; } = "";
    /// <summary>Unix milliseconds of the fetch that produced this line; set by the client.</summary>
    public long CheckedAt { get; init; }

    public static EndpointConfiguration Parse(string json)
    {
        var envelope = JsonSerializer.Deserialize<Envelope>(json, JsonOptions);
        if (envelope?.Code != 200 || envelope.Data is null) throw new FormatException(envelope?.Message ?? "线路配置无效");
        var config = envelope.Data;
        // An absolute http(s) address is required; a trailing slash is dropped because
        // DynamicEndpointHandler appends the request path to BaseUrl.
        if (!Uri.TryCreate(config.BaseUrl, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
            throw new FormatException("线路配置缺少有效的服务器地址");
        return config with
        {
            BaseUrl = config.BaseUrl.TrimEnd('/'),
            RefreshAfterSeconds = config.RefreshAfterSeconds > 0 ? config.RefreshAfterSeconds : 300
        };
    }

    public string ToEnvelope() => JsonSerializer.Serialize(new Envelope { Code = 200, Message = "ok", Data = this }, JsonOptions);

    private sealed class Envelope
    {
        public int Code { get; set; }
        public string? Message { get; set; }
        public EndpointConfiguration? Data { get; set; }
    }
}
