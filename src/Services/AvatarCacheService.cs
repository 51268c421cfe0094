using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace DraviNia.Services;

/// <summary>
/// Avatar images from the shared local cache. Each control holds its own instance; Dispose cancels that instance's
/// pending loads, and the instance can still load afterwards.
/// </summary>
public sealed class AvatarCacheService : IDisposable
{
    private CancellationTokenSource _pending = new();

    /// <summary>Null for a blank URL. Call it on the UI thread: the image is created there.</summary>
    public async Task<ImageSource?> GetAvatarAsync(string? url, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _pending.Token);
        var path = await LocalCacheService.GetOrDownloadAsync("avatars", url, null, linked.Token);
        return new BitmapImage(new Uri(path));
    }

    public void Dispose() => Interlocked.Exchange(ref _pending, new CancellationTokenSource()).Cancel();
}
