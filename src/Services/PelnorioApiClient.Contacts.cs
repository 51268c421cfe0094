/*
 * Sends the user search, friend request, friend, blacklist and group management calls of the chat
 * server, each as a single request through SendAsync. List calls turn a reply without data into an
 * empty list; calls that only act read the data as JsonElement and drop it; calls returning one
 * object give null when the reply has no data. A failed reply throws InvalidOperationException
 * carrying the server's message.
 */
using System.Text.Json;
using DraviNia.Models;

namespace DraviNia.Services;

public sealed partial class PelnorioApiClient
{
    // ---------------- 用户 / 好友 / 黑名单 ----------------

    /// <summary>Finds users by phone number, account id or username, as each user's privacy settings allow.</summary>
    public async Task<List<UserInfo>> SearchUsersAsync(string keyword, CancellationToken token) =>
        await SendAsync<List<UserInfo>>(HttpMethod.Get, $"users/search?keyword={Uri.EscapeDataString(keyword)}", null, token).ConfigureAwait(false)
        ?? new List<UserInfo>();

    /// <summary>
    /// Null when the reply has no data; a failed reply throws.
    /// </summary>
    public Task<UserDetailResult?> GetUserDetailAsync(long userId, CancellationToken token) =>
        SendAsync<UserDetailResult>(HttpMethod.Get, $"users/{userId}", null, token);

    /// <summary>
    /// The body is {toId, content}; the created request comes back as the server describes it, or
    /// null without data.
    /// </summary>
    public Task<FriendRequestItem?> SendFriendRequestAsync(long toId, string content, CancellationToken token) =>
        SendAsync<FriendRequestItem>(HttpMethod.Post, "friend-requests", new { toId, content }, token);

    /// <summary>Requests other users sent to the signed-in user, newest first.</summary>
    public async Task<List<FriendRequestItem>> GetFriendRequestsAsync(CancellationToken token) =>
        await SendAsync<List<FriendRequestItem>>(HttpMethod.Get, "friend-requests", null, token).ConfigureAwait(false)
        ?? new List<FriendRequestItem>();

    /// <summary>
    /// The request id goes in the path; the body is empty.
    /// </summary>
    public Task AcceptFriendRequestAsync(long requestId, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"friend-requests/{requestId}/accept", null, token);

    /// <summary>
    /// Same shape as AcceptFriendRequestAsync, with the reject path.
    /// </summary>
    public Task RejectFriendRequestAsync(long requestId, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"friend-requests/{requestId}/reject", null, token);

    /// <summary>
    /// The new remark goes in a body field named remark; the friend id stays in the path.
    /// </summary>
    public Task UpdateFriendRemarkAsync(long friendId, string remark, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Put, $"friends/{friendId}/remark", new { remark }, token);

    /// <summary>
    /// Delete by friend id in the path, without a body.
    /// </summary>
    public Task DeleteFriendAsync(long friendId, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Delete, $"friends/{friendId}", null, token);

    /// <summary>
    /// Blocked users come back as UserInfo; no data gives an empty list.
    /// </summary>
    public async Task<List<UserInfo>> GetBlacklistAsync(CancellationToken token) =>
        await SendAsync<List<UserInfo>>(HttpMethod.Get, "blacklist", null, token).ConfigureAwait(false)
        ?? new List<UserInfo>();

    /// <summary>
    /// Blocking posts the id in the body, while UnblockUserAsync puts it in the path.
    /// </summary>
    public Task BlockUserAsync(long userId, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Post, "blacklist", new { userId }, token);

    /// <summary>
    /// The user id is in the path; DELETE without a body.
    /// </summary>
    public Task UnblockUserAsync(long userId, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Delete, $"blacklist/{userId}", null, token);

    // ---------------- 群聊 ----------------

    public async Task<List<GroupItem>> GetGroupsAsync(CancellationToken token) =>
        await SendAsync<List<GroupItem>>(HttpMethod.Get, "groups", null, token).ConfigureAwait(false)
        ?? new List<GroupItem>();

    /// <summary>
    /// Name and member ids go out together; the new group returns as a GroupDetailItem, or null
    /// without data.
    /// </summary>
    public Task<GroupDetailItem?> CreateGroupAsync(string name, IReadOnlyList<long> memberIds, CancellationToken token) =>
        SendAsync<GroupDetailItem>(HttpMethod.Post, "groups", new { name, memberIds }, token);

    /// <summary>A null value leaves that setting as it is.</summary>
    public Task<GroupDetailItem?> UpdateGroupAsync(long groupId, string? name, string? notice, string? avatar, bool? allowQrJoin, CancellationToken token) =>
        SendAsync<GroupDetailItem>(HttpMethod.Put, $"groups/{groupId}", new { name, notice, avatar, allowQrJoin }, token);

    /// <summary>
    /// A DELETE that still carries a JSON body with the userIds array, since several members are
    /// removed in one call.
    /// </summary>
    public Task RemoveGroupMembersAsync(long groupId, IReadOnlyList<long> userIds, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Delete, $"groups/{groupId}/members", new { userIds }, token);

    /// <summary>Role 1 makes the member an admin, 0 a plain member again.</summary>
    public Task SetGroupMemberRoleAsync(long groupId, long userId, int role, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Put, $"groups/{groupId}/members/{userId}/role", new { role }, token);

    /// <summary>muteUntil is Unix milliseconds; 0 lifts the mute.</summary>
    public Task MuteGroupMemberAsync(long groupId, long userId, long muteUntil, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Put, $"groups/{groupId}/members/{userId}/mute", new { muteUntil }, token);

    /// <summary>
    /// The new owner's id goes in the body; the group id stays in the path.
    /// </summary>
    public Task TransferGroupOwnerAsync(long groupId, long userId, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"groups/{groupId}/transfer", new { userId }, token);

    /// <summary>
    /// Acts for the signed-in user, so only the group id is sent.
    /// </summary>
    public Task LeaveGroupAsync(long groupId, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"groups/{groupId}/leave", null, token);

    /// <summary>
    /// The same path that GetGroupDetailAsync reads, used with DELETE.
    /// </summary>
    public Task DissolveGroupAsync(long groupId, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Delete, $"groups/{groupId}", null, token);
}
