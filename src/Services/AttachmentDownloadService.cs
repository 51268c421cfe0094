namespace DraviNia.Services;

/// <summary>
/// Downloads an attachment to a local path. The bytes go to a temporary file beside the target and are moved onto it
/// only when complete, so a failed or cancelled download never leaves a partial file at the final path.
/// </summary>
public sealed class AttachmentDownloadService
{
    private static readonly HttpClient Http = new();

    /// <summary>
    /// Progress is a 0..1 fraction (none while the size is unknown, 1 at the end). A local file path is copied.
    /// </summary>
    public async Task SaveAsync(string url, string destinationPath, IProgress<double>? progress, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destinationPath))!);
        var tempPath = $"{destinationPath}.{Guid.NewGuid():N}.download";
        try
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile)
            {
                File.Copy(uri.LocalPath, tempPath);
            }
            else
            {
                using var response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new InvalidOperationException($"服务器返回 {(int)response.StatusCode}");
                var total = response.Content.Headers.ContentLength ?? 0;
                await using var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                await using var target = File.Create(tempPath);
                var buffer = new byte[81920];
                long received = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
                    received += read;
                    if (total > 0) progress?.Report((double)received / total);
                }
            }

            File.Move(tempPath, destinationPath, overwrite: true);
            progress?.Report(1);
        }
        finally
        {
            if (File.Exists(tempPath)) File.Delete(tempPath);
        }
    }
}
