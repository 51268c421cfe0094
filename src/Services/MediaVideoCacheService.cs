using System.Diagnostics.CodeAnalysis;

namespace DraviNia.Services;

/// <summary>Chat videos cached as local files, so playback can seek freely.</summary>
public static class MediaVideoCacheService
{
    public static bool TryGetCachedVideoUri(string url, [NotNullWhen(true)] out Uri? uri)
    {
        uri = !string.IsNullOrWhiteSpace(url) && LocalCacheService.TryGetCachedPath("videos", url.Trim(), out var path) ? new Uri(path) : null;
        return uri is not null;
    }

    /// <summary>
    /// Downloads the video into the cache with 0..1 progress and returns its file URI. When caching fails an http(s)
    /// video is streamed from its URL instead; anything else gives null.
    /// </summary>
    public static async Task<Uri?> GetCachedVideoUriAsync(string url, IProgress<double>? progress)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;
        try
        {
            return new Uri(await LocalCacheService.GetOrDownloadAsync("videos", url, progress, CancellationToken.None).ConfigureAwait(false));
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or InvalidOperationException or UnauthorizedAccessException or UriFormatException)
        {
            return Uri.TryCreate(url.Trim(), UriKind.Absolute, out var remote) && remote.Scheme is "http" or "https" ? remote : null;
        }
    }
}
