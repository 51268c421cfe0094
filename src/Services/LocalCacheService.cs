namespace DraviNia.Services;

/// <summary>
/// Owns the local media cache (%LocalAppData%\DraviNia\cache: images, videos, stickers, avatars, pasted images) and the
/// edited-image temp folder. Cached files are named by a hash of their URL; downloaded attachments the user saved are
/// not part of it.
/// </summary>
public sealed class LocalCacheService
{
    private static readonly AttachmentDownloadService Downloader = new();

    private static string AppDataRoot => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DraviNia");

    internal static string Folder(string name) => Path.Combine(AppDataRoot, "cache", name);

    /// <summary>Deletes every cached file it can and returns the bytes freed; files in use stay.</summary>
    public Task<long> ClearAsync(CancellationToken cancellationToken) => Task.Run(() =>
    {
        long released = 0;
        foreach (var root in new[] { Path.Combine(AppDataRoot, "cache"), Path.Combine(AppDataRoot, "edited-images") })
        {
            if (!Directory.Exists(root)) continue;
            foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    var length = new FileInfo(file).Length;
                    File.Delete(file);
                    released += length;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                }
            }
        }
        return released;
    }, cancellationToken);

    /// <summary>
    /// The cached copy of url in the named folder; a local file is its own copy. False when it is not there (yet) or
    /// empty.
    /// </summary>
    internal static bool TryGetCachedPath(string folder, string url, out string path)
    {
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile)
        {
            path = uri.LocalPath;
            return File.Exists(path);
        }

        var hash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(url)))[..32];
        var extension = uri is null ? "" : Path.GetExtension(uri.AbsolutePath);
        path = Path.Combine(Folder(folder), hash.ToLowerInvariant() + (extension.Length is > 1 and <= 6 ? extension : ""));
        return File.Exists(path) && new FileInfo(path).Length > 0;
    }

    /// <summary>Returns the cached copy of url, downloading it first when missing.</summary>
    internal static async Task<string> GetOrDownloadAsync(string folder, string url, IProgress<double>? progress, CancellationToken cancellationToken)
    {
        if (TryGetCachedPath(folder, url.Trim(), out var path))
        {
            progress?.Report(1);
            return path;
        }

        await Downloader.SaveAsync(url.Trim(), path, progress, cancellationToken).ConfigureAwait(false);
        return path;
    }
}
