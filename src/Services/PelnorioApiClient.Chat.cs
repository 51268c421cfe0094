/*
 * Wraps the conversation, message, friend and group endpoints of the chat server, each as one
 * request through SendAsync, which throws when the reply fails. Conversation rows are bound to the
 * private ConversationRow class and copied into ConversationItem with missing strings made empty.
 * Message rows are kept as raw JsonElement and mapped by ReadMessage, whose ReadText and ReadLong
 * helpers accept fields that are missing or arrive as another JSON kind. A list reply without data
 * becomes an empty list rather than null.
 */
using System.Text.Json;
using DraviNia.Models;

namespace DraviNia.Services;

public sealed partial class PelnorioApiClient
{
    // ---------------- 会话 / 消息 ----------------

    public async Task<List<ConversationItem>> GetConversationsAsync(CancellationToken token)
    {
        // Web serializer defaults match the camelCase reply fields such as convId onto the row
        // properties without attributes.
        var rows = await SendAsync<List<ConversationRow>>(HttpMethod.Get, "conversations", null, token).ConfigureAwait(false);
        // Null Data gives an empty list; each nullable string is replaced by "", so
        // ConversationItem never receives null for name, avatar or last-message fields.
        return rows?.Select(row => new ConversationItem
        {
            ConvId = row.ConvId,
            TargetId = row.TargetId,
            IsGroup = row.IsGroup,
            Name = row.Name ?? "",
            AvatarUrl = row.Avatar ?? "",
            LastMessage = row.LastMessage ?? "",
            LastMessageSenderName = row.LastMessageSenderName ?? "",
            LastMessageStatus = row.LastMessageStatus ?? "",
            IsLastMessageMine = row.IsLastMessageMine,
            Unread = row.Unread,
            IsMuted = row.IsMuted,
            IsPinned = row.IsPinned,
            BurnSeconds = row.BurnSeconds,
            UpdatedAt = row.UpdatedAt
        }).ToList() ?? [];
    }

    /// <summary>
    /// The newest limit messages before the cursor (the oldest message shown: its time and id;
    /// 0 = the latest), oldest first.
    /// </summary>
    public async Task<List<ChatMessage>> GetMessagesAsync(long convId, long before, string beforeId, int limit, CancellationToken token)
    {
        // Only beforeId is escaped, since it is free text; before and limit are numbers and go
        // into the query as they are. Rows stay JsonElement because payload and replyTo can be
        // objects or strings.
        var rows = await SendAsync<List<JsonElement>>(HttpMethod.Get,
            $"conversations/{convId}/messages?before={before}&beforeId={Uri.EscapeDataString(beforeId)}&limit={limit}", null, token).ConfigureAwait(false);
        // Each row is mapped by ReadMessage in the server's order.
        return rows?.Select(ReadMessage).ToList() ?? [];
    }

    /// <summary>Messages of this account whose text contains the keyword; convId 0 searches every conversation.</summary>
    public async Task<List<ChatMessage>> SearchMessagesAsync(string keyword, long convId, CancellationToken token)
    {
        // The keyword is escaped, so spaces or an ampersand in it cannot split the query; an empty
        // keyword is sent as "keyword=".
        var rows = await SendAsync<List<JsonElement>>(HttpMethod.Get,
            $"messages/search?keyword={Uri.EscapeDataString(keyword)}&convId={convId}", null, token).ConfigureAwait(false);
        return rows?.Select(ReadMessage).ToList() ?? [];
    }

    /// <summary>Only the settings given (not null) change.</summary>
    public Task UpdateConversationSettingsAsync(long convId, bool? isPinned, bool? isMuted, int? burnSeconds, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Put, $"conversations/{convId}/settings", new { isPinned, isMuted, burnSeconds }, token);

    /// <summary>
    /// The reply data is read as JsonElement and dropped; only success or the thrown error matters.
    /// </summary>
    public Task DeleteConversationAsync(long convId, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Delete, $"conversations/{convId}", null, token);

    public Task EndGuestChatAsync(long convId, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"guest-chats/{convId}/end", null, token);

    // ---------------- 好友 / 群 ----------------

    public async Task<List<FriendItem>> GetFriendsAsync(CancellationToken token) =>
        await SendAsync<List<FriendItem>>(HttpMethod.Get, "friends", null, token).ConfigureAwait(false) ?? [];

    /// <summary>
    /// Returns null when the reply succeeds but carries no data; failures throw instead.
    /// </summary>
    public Task<GroupDetailItem?> GetGroupDetailAsync(long groupId, CancellationToken token) =>
        SendAsync<GroupDetailItem>(HttpMethod.Get, $"groups/{groupId}", null, token);

    /// <summary>
    /// The ids go out as a JSON array in a body field named userIds.
    /// </summary>
    public Task InviteGroupMembersAsync(long groupId, IReadOnlyList<long> userIds, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"groups/{groupId}/members", new { userIds }, token);

    /// <summary>
    /// One message in the wire form: payload and replyTo may come as JSON text or as
    /// objects; both are kept as JSON text, which ChatMessage reads.
    /// </summary>
    private static ChatMessage ReadMessage(JsonElement row) => new()
    {
        ConvId = ReadLong(row, "convId"),
        MessageId = ReadText(row, "msgId"),
        FromUid = ReadLong(row, "fromUid"),
        ToUid = ReadLong(row, "toUid"),
        MessageType = ReadText(row, "msgType") is { Length: > 0 } type ? type : "text",
        Content = ReadText(row, "content"),
        PayloadJson = ReadText(row, "payload"),
        ReplyToJson = ReadText(row, "replyTo"),
        SenderName = ReadText(row, "fromName") is { Length: > 0 } name ? name : ReadText(row, "senderName"),
        Timestamp = ReadLong(row, "timestamp"),
        Status = ReadText(row, "status") is { Length: > 0 } status ? status : "received"
    };

    /// <summary>
    /// A missing property gives ""; a string comes back unquoted; objects, arrays and numbers keep
    /// their raw JSON, so msgId 123 becomes "123" and a payload object keeps its braces; true,
    /// false and null all give "".
    /// </summary>
    private static string ReadText(JsonElement row, string name) =>
        !row.TryGetProperty(name, out var value) ? ""
        : value.ValueKind switch
        {
            JsonValueKind.String => value.GetString() ?? "",
            JsonValueKind.Object or JsonValueKind.Array => value.GetRawText(),
            JsonValueKind.Number => value.GetRawText(),
            _ => ""
        };

    /// <summary>
    /// Numbers are read with GetInt64 and numeric strings are parsed, so 42 and "42" both give 42;
    /// a missing field, an unparsable string or any other kind gives 0.
    /// </summary>
    private static long ReadLong(JsonElement row, string name) =>
        !row.TryGetProperty(name, out var value) ? 0
        : value.ValueKind == JsonValueKind.Number ? value.GetInt64()
        : value.ValueKind == JsonValueKind.String && long.TryParse(value.GetString(), out var parsed) ? parsed : 0;

    /// <summary>
    /// Mirrors the server's conversation JSON so the list can be bound in one typed pass before
    /// copying into ConversationItem.
    /// </summary>
    private sealed class ConversationRow
    {
        public long ConvId { get; set; }
        public long TargetId { get; set; }
        public bool IsGroup { get; set; }
        public string? Name { get; set; }
        /// <summary>
        /// The server's avatar field; it is copied into AvatarUrl.
        /// </summary>
        public string? Avatar { get; set; }
        public string? LastMessage { get; set; }
        public string? LastMessageSenderName { get; set; }
        public string? LastMessageStatus { get; set; }
        public bool IsLastMessageMine { get; set; }
        public int Unread { get; set; }
        public bool IsMuted { get; set; }
        public bool IsPinned { get; set; }
        /// <summary>
        /// Copied unchanged; UpdateConversationSettingsAsync is what changes it on the server.
        /// </summary>
        public int BurnSeconds { get; set; }
        public long UpdatedAt { get; set; }
    }
}
