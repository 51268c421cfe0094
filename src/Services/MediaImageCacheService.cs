namespace DraviNia.Services;

/// <summary>Chat images cached as local files for preview, editing and copying.</summary>
public static class MediaImageCacheService
{
    /// <summary>A file URI of the cached image, downloading it first; null when it cannot be had.</summary>
    public static async Task<Uri?> GetCachedImageUriAsync(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;
        try
        {
            return new Uri(await LocalCacheService.GetOrDownloadAsync("images", url, null, CancellationToken.None).ConfigureAwait(false));
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or InvalidOperationException or UnauthorizedAccessException or UriFormatException)
        {
            return null;
        }
    }
}
