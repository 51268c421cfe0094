using System.Text;

namespace ChatServer;

/// <summary>
/// Chat server stand-in: the version check with a downloadable update package, and the cloud copy
/// of a user's chat-history backup (the file itself sits in the object store; this keeps its URL).
/// The offered version is set with --LatestVersionName, --LatestVersionCode and --UpdateSummary.
/// </summary>
public static class AppEndpoints
{
    public sealed record BackupRequest(string? Url, string? FileName, long Size);

    public static void MapAppEndpoints(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        var config = app.Configuration;
        var versionName = config["LatestVersionName"] ?? "1.1.0";
        var versionCode = config.GetValue("LatestVersionCode", 10100);
        var summary = config["UpdateSummary"] ?? "修复已知问题，提升稳定性";
        var installer = $"DraviNia-setup-{versionName}.exe";

        // The newest build is always answered; the client compares versionCode with its own.
        app.MapGet("/api/app/version", (HttpRequest request) => Api.Ok(new
        {
            versionName,
            versionCode,
            summary,
            downloadUrl = $"{request.Scheme}://{request.Host}/api/app/download/{installer}",
            force = false
        }));

        // Stands in for the installer: a small file named like the real one.
        app.MapGet("/api/app/download/{file}", (string file) => file == installer
            ? Results.File(Encoding.UTF8.GetBytes($"DraviNia {versionName} installer (stand-in)\n" + new string('.', 64 * 1024)),
                "application/octet-stream", file)
            : Results.NotFound());

        app.MapPost("/api/backups", (BackupRequest r, HttpContext c) => state.Authorized(c, user =>
        {
            if (!Uri.TryCreate(r.Url, UriKind.Absolute, out _)) return Api.Fail(400, "备份文件地址无效");
            state.Backups[user.UserId] = new ChatBackup(r.Url!, r.FileName ?? "", r.Size, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            return Api.Ok(new { backupUrl = r.Url });
        }));

        app.MapGet("/api/backups/latest", (HttpContext c) => state.Authorized(c, user =>
            state.Backups.TryGetValue(user.UserId, out var backup)
                ? Api.Ok(new { backupUrl = backup.Url, createdAt = backup.CreatedAt, size = backup.Size })
                : Api.Fail(404, "云端暂无聊天记录备份")));
    }
}

public sealed partial class ServerState
{
    /// <summary>The latest chat-history backup per user.</summary>
    public Dictionary<long, ChatBackup> Backups { get; } = new();
}

public sealed record ChatBackup(string Url, string FileName, long Size, long CreatedAt);
