/*
 * The conversation list, history and search read state.Messages filtered per reader: a message
 * counts only if IsMember holds for the user and it is newer than the DeletedAt in the user's
 * SettingsOf for that conversation, so deleting a conversation only moves that mark. ToWire
 * deep-clones each stored wire object before writing in the reader's status, and it rewrites a
 * recalled message as a recall notice whose text comes from Preview, the same summary the list
 * uses. A history page is the last limit messages (1 to 100, default 20) before the cursor id, or
 * before the time when the id is not found. Search skips recalled messages and returns at most 200
 * hits, newest first, with the keyword matched case-insensitively in content or payload.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ChatServer;

/// <summary>
/// Chat server stand-in: a user's conversations over the message store of the realtime socket:
/// the list with last message and unread count, history pages before a time, search, and the
/// per-user settings (pin, mute, burn-after-reading) and delete; ending a guest chat.
/// </summary>
public static class ChatEndpoints
{
    public sealed record SettingsRequest(bool? IsPinned, bool? IsMuted, int? BurnSeconds);

    public static void MapChatEndpoints(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();

        app.MapGet("/api/conversations", (HttpContext c) => state.Authorized(c, user =>
        {
            var rows = new List<object>();
            foreach (var (convId, messages) in state.Messages)
            {
                var settings = state.SettingsOf(user.UserId, convId);
                var visible = messages.Where(m => state.IsMember(m, user.UserId) && m.Timestamp > settings.DeletedAt).ToList();
                if (visible.Count == 0) continue;
                var last = visible[^1];
                var peer = last.IsGroup ? 0 : last.FromUid == user.UserId ? last.ToUid : last.FromUid;
                var peerUser = state.Users.GetValueOrDefault(peer);
                rows.Add(new
                {
                    convId,
                    targetId = last.IsGroup ? convId : peer,
                    isGroup = last.IsGroup,
                    name = last.IsGroup ? state.Groups.GetValueOrDefault(convId)?.Name ?? $"群聊 {convId}" : peerUser?.Nickname ?? $"用户 {peer}",
                    avatar = last.IsGroup ? state.Groups.GetValueOrDefault(convId)?.Avatar ?? "" : peerUser?.Avatar ?? "",
                    lastMessage = Preview(state, last),
                    lastMessageSenderName = last.FromUid == user.UserId ? "" : state.Users.GetValueOrDefault(last.FromUid)?.Nickname ?? "",
                    lastMessageStatus = last.FromUid == user.UserId ? StatusFor(last, user.UserId) : "",
                    isLastMessageMine = last.FromUid == user.UserId,
                    unread = visible.Count(m => !m.Recalled && m.FromUid != user.UserId && !m.ReadBy.Contains(user.UserId)),
                    isMuted = settings.IsMuted,
                    isPinned = settings.IsPinned,
                    burnSeconds = settings.BurnSeconds,
                    updatedAt = last.Timestamp
                });
            }
            return Api.Ok(rows);
        }));

        // The cursor is the oldest message the client shows (beforeId); an unknown id falls back
        // to the time alone.
        app.MapGet("/api/conversations/{convId:long}/messages", (long convId, long? before, string? beforeId, int? limit, HttpContext c) => state.Authorized(c, user =>
        {
            var settings = state.SettingsOf(user.UserId, convId);
            var messages = state.Messages.GetValueOrDefault(convId, []);
            var cursor = messages.FindIndex(m => m.MsgId == beforeId);
            var page = messages
                .Where((m, index) => state.IsMember(m, user.UserId) && m.Timestamp > settings.DeletedAt
                    && (cursor >= 0 ? index < cursor : before is null or <= 0 || m.Timestamp < before))
                .TakeLast(Math.Clamp(limit ?? 20, 1, 100))
                .Select(m => ToWire(state, m, user.UserId))
                .ToList();
            return Api.Ok(page);
        }));

        app.MapGet("/api/messages/search", (string? keyword, long? convId, HttpContext c) => state.Authorized(c, user =>
        {
            var word = keyword?.Trim() ?? "";
            var hits = state.Messages
                .Where(pair => convId is null or 0 || pair.Key == convId)
                .SelectMany(pair => pair.Value.Where(m => m.Timestamp > state.SettingsOf(user.UserId, pair.Key).DeletedAt))
                .Where(m => !m.Recalled && state.IsMember(m, user.UserId) && (word.Length == 0
                    || (m.Wire["content"]?.ToString() ?? "").Contains(word, StringComparison.OrdinalIgnoreCase)
                    || (m.Wire["payload"]?.ToString() ?? "").Contains(word, StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(m => m.Timestamp)
                .Take(200)
                .Select(m => ToWire(state, m, user.UserId))
                .ToList();
            return Api.Ok(hits);
        }));

        app.MapPut("/api/conversations/{convId:long}/settings", (long convId, SettingsRequest r, HttpContext c) => state.Authorized(c, user =>
        {
            if (!state.CanUseConversation(user.UserId, convId)) return Api.Fail(403, "你不在这个会话中");
            if (r.BurnSeconds is < 0) return Api.Fail(400, "阅后即焚时间无效");
            var settings = state.SettingsOf(user.UserId, convId);
            settings.IsPinned = r.IsPinned ?? settings.IsPinned;
            settings.IsMuted = r.IsMuted ?? settings.IsMuted;
            settings.BurnSeconds = r.BurnSeconds ?? settings.BurnSeconds;
            return Api.Ok();
        }));

        app.MapDelete("/api/conversations/{convId:long}", (long convId, HttpContext c) => state.Authorized(c, user =>
        {
            if (!state.CanUseConversation(user.UserId, convId)) return Api.Fail(403, "你不在这个会话中");
            // The history so far disappears for this user; a new message brings the conversation back.
            state.SettingsOf(user.UserId, convId).DeletedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return Api.Ok();
        }));

        app.MapPost("/api/guest-chats/{convId:long}/end", (long convId, HttpContext c) => state.Authorized(c, user =>
        {
            var guest = convId / 100_000_000L == user.UserId ? convId % 100_000_000L : convId / 100_000_000L;
            if (ServerState.PrivateConvId(user.UserId, guest) != convId) return Api.Fail(403, "你不在这个会话中");
            var notice = new
            {
                convId, targetUid = guest, actorUid = user.UserId, guestUid = guest, ownerUid = user.UserId, isGroup = false,
                timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), eventName = "guest_chat_ended", content = "访客会话已结束"
            };
            state.Push(user.UserId, "CONVERSATION_EVENT", notice);
            state.Push(guest, "CONVERSATION_EVENT", notice);
            return Api.Ok();
        }));
    }

    /// <summary>The stored wire with this reader's status; a recalled message comes back as its notice.</summary>
    private static JsonObject ToWire(ServerState state, StoredMessage message, long readerId)
    {
        var wire = (JsonObject)message.Wire.DeepClone();
        wire["status"] = StatusFor(message, readerId);
        if (message.Recalled)
        {
            wire["msgType"] = "recall";
            wire["content"] = Preview(state, message);
            wire["payload"] = "";
            wire["replyTo"] = "";
        }
        return wire;
    }

    /// <summary>My message is "read" once anyone else read it, else "sent"; another's is "read" once I read it.</summary>
    private static string StatusFor(StoredMessage message, long readerId) => message.FromUid == readerId
        ? message.ReadBy.Any(uid => uid != readerId) ? "read" : "sent"
        : message.ReadBy.Contains(readerId) ? "read" : "received";

    /// <summary>The list's one-line summary, in the client's wording.</summary>
    private static string Preview(ServerState state, StoredMessage message)
    {
        if (message.Recalled)
            return $"{state.Users.GetValueOrDefault(message.FromUid)?.Nickname} 撤回了一条消息".Trim();
        var content = message.Wire["content"]?.ToString() ?? "";
        return (message.Wire["msgType"]?.ToString() ?? "text").ToLowerInvariant() switch
        {
            "image" => "[图片]",
            "video" => "[视频]",
            "voice" => "[语音]",
            "sticker" => "[贴纸]",
            "file" => content.StartsWith("[文件]", StringComparison.Ordinal) ? content : "[文件] " + PayloadName(message),
            _ => content
        };
    }

    private static string PayloadName(StoredMessage message)
    {
        try
        {
            var payload = message.Wire["payload"];
            var node = payload is JsonValue ? JsonNode.Parse(payload.ToString()) : payload;
            return node?["name"]?.ToString() ?? "";
        }
        catch (JsonException)
        {
            return "";
        }
    }
}
