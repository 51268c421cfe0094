/*
 * Immutable friend-request notice from one user to another, with sender profile fields, free-form
 * JSON extras and a timestamp.
 */
using System.Text.Json.Nodes;

namespace DraviNia.Models;

public sealed class FriendRequestNotification
{
    public long RequestId { get; init; }
    public long FromId { get; init; }
    public long ToId { get; init; }
    public string EventType { get; init; } = "";
    public string DisplayName { get; init; } = "";
    public string Username { get; init; } = "";
    public string Avatar { get; init; } = "";
    public string Content { get; init; } = "";
    public JsonObject Extra { get; init; } = new();
    public long Timestamp { get; init; }

    /// <summary>
    /// Title and Body fall back to fixed default texts when DisplayName or Content is blank or
    /// whitespace.
    /// </summary>
    public string Title =>
        string.IsNullOrWhiteSpace(DisplayName) ? "新的朋友" : DisplayName;

    public string Body =>
        string.IsNullOrWhiteSpace(Content) ? "请求添加你为好友" : Content;
}
