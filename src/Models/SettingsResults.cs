namespace DraviNia.Models;

// Payloads of the settings and notice calls of PelnorioApiClient (PelnorioApiClient.Settings.cs);
// JSON keys are the camelCase property names.

/// <summary>The newest build the server offers; the client compares VersionCode with its own.</summary>
public sealed class AppVersionResult
{
    public string? VersionName { get; set; }
    public int VersionCode { get; set; }
    public string? Summary { get; set; }
    public string? DownloadUrl { get; set; }
    public bool Force { get; set; }
}

/// <summary>The latest chat-history backup in the cloud; CreatedAt is ms since the epoch.</summary>
public sealed class LatestBackupResult
{
    public string? BackupUrl { get; set; }
    public long CreatedAt { get; set; }
    public long Size { get; set; }
}
