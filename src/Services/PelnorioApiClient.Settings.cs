using System.Text.Json;
using DraviNia.Models;

namespace DraviNia.Services;

/// <summary>
/// About page and system notices of PelnorioApiClient: the version check, the latest cloud backup
/// and the user's system notices (messages of the system-notification conversation).
/// </summary>
public sealed partial class PelnorioApiClient
{
    public Task<AppVersionResult?> CheckVersionAsync(int versionCode, CancellationToken token) =>
        SendAsync<AppVersionResult>(HttpMethod.Get, $"app/version?platform=windows&versionCode={versionCode}", null, token);

    public Task<LatestBackupResult?> GetLatestBackupAsync(CancellationToken token) =>
        SendAsync<LatestBackupResult>(HttpMethod.Get, "backups/latest", null, token);

    /// <summary>Oldest first, in the realtime message wire.</summary>
    public async Task<List<SystemNotificationItem>> GetSystemNotificationsAsync(CancellationToken token)
    {
        var notices = await SendAsync<List<JsonElement>>(HttpMethod.Get, "system-notifications", null, token).ConfigureAwait(false);
        return notices?.Select(notice => new SystemNotificationItem(RealtimeClient.ToMessage(notice))).ToList() ?? new();
    }

    public Task ClearSystemNotificationsAsync(CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Delete, "system-notifications", null, token);

    public Task DeleteSystemNotificationAsync(string messageId, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Delete, $"system-notifications/{Uri.EscapeDataString(messageId)}", null, token);
}
