using DraviNia.Models;

namespace DraviNia.Services;

/// <summary>
/// File uploads of PelnorioApiClient: they go through OssDirectUploader, so this part builds
/// together with it.
/// </summary>
public sealed partial class PelnorioApiClient
{
    /// <summary>Uploads straight to object storage with a grant from the server; returns the file URL.</summary>
    public async Task<string?> UploadDirectAsync(string filePath, string type, CancellationToken token) =>
        await new OssDirectUploader(new OssUploadApi(_http, Token ?? "")).UploadAsync(filePath, type, null, token).ConfigureAwait(false);

    /// <summary>The backup file is uploaded like any other file, then registered as the latest backup.</summary>
    public async Task<BackupResult?> UploadBackupAsync(string filePath, CancellationToken token)
    {
        var url = await UploadDirectAsync(filePath, "backup", token).ConfigureAwait(false);
        return await SendAsync<BackupResult>(HttpMethod.Post, "backups",
            new { url, fileName = Path.GetFileName(filePath), size = new FileInfo(filePath).Length }, token).ConfigureAwait(false);
    }
}
