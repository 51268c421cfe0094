using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Streams;

namespace DraviNia.Services;

/// <summary>Puts a chat image on the clipboard as a bitmap.</summary>
public sealed class ClipboardAttachmentService
{
    /// <summary>Takes the image from the media cache (downloading it first), then sets it as the clipboard bitmap.</summary>
    public async Task CopyImageAsync(string url, CancellationToken cancellationToken)
    {
        var path = await LocalCacheService.GetOrDownloadAsync("images", url, null, cancellationToken);
        var file = await StorageFile.GetFileFromPathAsync(path);
        cancellationToken.ThrowIfCancellationRequested();
        var package = new DataPackage();
        package.SetBitmap(RandomAccessStreamReference.CreateFromFile(file));
        Clipboard.SetContent(package);
    }
}
