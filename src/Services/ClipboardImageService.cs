using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Imaging;

namespace DraviNia.Services;

/// <summary>Saves the bitmap on the clipboard as a PNG in the cache, so a pasted image can be sent like a file.</summary>
public sealed class ClipboardImageService
{
    /// <summary>The saved file's path, or null when the clipboard holds no bitmap.</summary>
    public async Task<string?> SaveImageToFileAsync(CancellationToken cancellationToken)
    {
        var content = Clipboard.GetContent();
        if (!content.Contains(StandardDataFormats.Bitmap)) return null;
        var reference = await content.GetBitmapAsync();
        using var source = await reference.OpenReadAsync();
        var decoder = await BitmapDecoder.CreateAsync(source);
        using var bitmap = await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
        cancellationToken.ThrowIfCancellationRequested();

        var folder = LocalCacheService.Folder("clipboard");
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, $"paste_{DateTime.Now:yyyyMMdd_HHmmss_fff}.png");
        using (var target = File.Create(path).AsRandomAccessStream())
        {
            var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, target);
            encoder.SetSoftwareBitmap(bitmap);
            await encoder.FlushAsync();
        }
        return path;
    }
}
