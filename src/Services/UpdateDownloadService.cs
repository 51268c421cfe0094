namespace DraviNia.Services;

/// <summary>Downloads a new version's installer into %LocalAppData%\DraviNia\updates, to be opened from there.</summary>
public sealed class UpdateDownloadService
{
    private readonly AttachmentDownloadService _download = new();

    /// <summary>Returns the installer's local path; progress is a 0..1 fraction.</summary>
    public async Task<string> DownloadAsync(string url, IProgress<double>? progress, CancellationToken cancellationToken)
    {
        var name = Path.GetFileName(new Uri(url).LocalPath);
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DraviNia", "updates",
            string.IsNullOrWhiteSpace(name) ? "DraviNia-setup.exe" : name);
        await _download.SaveAsync(url, path, progress, cancellationToken).ConfigureAwait(false);
        return path;
    }
}
