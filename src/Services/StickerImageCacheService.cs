namespace DraviNia.Services;

/// <summary>Sticker images cached as local files for the sticker panel.</summary>
public static class StickerImageCacheService
{
    /// <summary>A file URI of the cached sticker image, downloading it first; null when it cannot be had.</summary>
    public static async Task<Uri?> GetCachedImageUriAsync(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;
        try
        {
            return new Uri(await LocalCacheService.GetOrDownloadAsync("stickers", url, null, CancellationToken.None).ConfigureAwait(false));
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or InvalidOperationException or UnauthorizedAccessException or UriFormatException)
        {
            return null;
        }
    }
}
