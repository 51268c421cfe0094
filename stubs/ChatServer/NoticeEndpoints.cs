using System.Text.Json;
using System.Text.Json.Nodes;

namespace ChatServer;

/// <summary>
/// Chat server stand-in: system notices. Each user has an inbox of notices (messages of the
/// system-notification conversation 999999 with payload {title, content, images}); the client lists
/// and clears it. POST /api/admin/system-notices plays the operator's console: it publishes a
/// notice to one user (userId) or to everyone, and pushes SYSTEM_NOTICE to their open devices.
/// </summary>
public static class NoticeEndpoints
{
    public const long SystemNotificationConvId = 999999;

    public sealed record NoticeRequest(long? UserId, string? Title, string? Content, string[]? Images);

    public static void MapNoticeEndpoints(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();

        app.MapPost("/api/admin/system-notices", (NoticeRequest r) =>
        {
            if (string.IsNullOrWhiteSpace(r.Content)) return Api.Fail(400, "通知内容不能为空");
            lock (state.Gate)
            {
                var receivers = r.UserId is > 0 ? [r.UserId.Value] : state.Users.Keys.ToList();
                var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var payload = JsonSerializer.Serialize(new { title = r.Title ?? "系统通知", content = r.Content, images = r.Images ?? [] });
                foreach (var userId in receivers)
                {
                    var notice = new JsonObject
                    {
                        ["convId"] = SystemNotificationConvId, ["msgId"] = $"sys{timestamp}{Random.Shared.Next(100000, 999999)}",
                        ["fromUid"] = 0, ["toUid"] = userId, ["msgType"] = "system_global", ["content"] = r.Content,
                        ["payload"] = payload, ["senderName"] = "系统通知", ["timestamp"] = timestamp, ["isGroup"] = false
                    };
                    if (!state.SystemNotices.TryGetValue(userId, out var inbox)) state.SystemNotices[userId] = inbox = new();
                    inbox.Add(notice);
                    state.PushSystemNotice(userId, notice);
                }
                return Api.Ok(new { receivers = receivers.Count });
            }
        });

        app.MapGet("/api/system-notifications", (HttpContext c) => state.Authorized(c, user =>
            Api.Ok(state.SystemNotices.TryGetValue(user.UserId, out var inbox) ? inbox : [])));

        app.MapDelete("/api/system-notifications", (HttpContext c) => state.Authorized(c, user =>
        {
            state.SystemNotices.Remove(user.UserId);
            return Api.Ok();
        }));

        app.MapDelete("/api/system-notifications/{msgId}", (string msgId, HttpContext c) => state.Authorized(c, user =>
        {
            if (state.SystemNotices.TryGetValue(user.UserId, out var inbox)) inbox.RemoveAll(n => n["msgId"]?.ToString() == msgId);
            return Api.Ok();
        }));
    }
}

public sealed partial class ServerState
{
    /// <summary>Each user's system notices, oldest first.</summary>
    public Dictionary<long, List<JsonObject>> SystemNotices { get; } = new();

    /// <summary>The one way a notice reaches the user's open devices (caller holds Gate).</summary>
    public void PushSystemNotice(long userId, JsonObject notice) => Push(userId, "SYSTEM_NOTICE", notice);
}
