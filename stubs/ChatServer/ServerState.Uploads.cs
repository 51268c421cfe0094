using System.Security.Cryptography;

namespace ChatServer;

/// <summary>
/// Chat server stand-in: upload tasks and the object store they write to. Object bytes live in files under
/// ObjectRoot, a temp folder removed when the server stops; everything else in memory under Gate.
/// </summary>
public sealed partial class ServerState : IDisposable
{
    public Dictionary<string, UploadTask> UploadTasks { get; } = new();
    public Dictionary<string, MultipartUpload> MultipartUploads { get; } = new();
    /// <summary>Kinds of file the client may upload (the type field of upload/oss/init).</summary>
    public HashSet<string> UploadTypes { get; } = new(StringComparer.OrdinalIgnoreCase) { "image", "video", "file", "voice", "avatar", "backup" };
    public long MaxUploadBytes { get; set; } = 4L << 30;
    public TimeSpan UploadTokenLifetime { get; set; } = TimeSpan.FromMinutes(15);
    public string Bucket => "dravinia";
    public string ObjectRoot { get; } = Directory.CreateTempSubdirectory("dravinia-oss").FullName;

    public string ObjectPath(string key) => Path.Combine(ObjectRoot, Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(key))));

    public void Dispose()
    {
        try { Directory.Delete(ObjectRoot, true); }
        catch (IOException) { }
    }

    /// <summary>New temporary credentials for the task; earlier ones stay valid until they expire, as STS tokens do.</summary>
    public UploadCredential IssueUploadCredential(UploadTask task)
    {
        var credential = new UploadCredential(
            "STS." + Convert.ToHexString(RandomNumberGenerator.GetBytes(8)),
            Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)),
            Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
            DateTimeOffset.UtcNow + UploadTokenLifetime);
        task.Credentials.Add(credential);
        return credential;
    }
}

public sealed class UploadTask
{
    public string TaskId { get; init; } = "";
    public string RequestId { get; init; } = "";
    public long UserId { get; init; }
    public string ObjectKey { get; init; } = "";
    public long Size { get; init; }
    public string Status { get; set; } = "uploading";
    public List<UploadCredential> Credentials { get; } = new();
}

public sealed record UploadCredential(string AccessKeyId, string AccessKeySecret, string SecurityToken, DateTimeOffset Expiration);

public sealed class MultipartUpload
{
    public string UploadId { get; init; } = "";
    public string TaskId { get; init; } = "";
    public Dictionary<int, string> PartETags { get; } = new();
}
