using Microsoft.AspNetCore.Mvc;

namespace ChatServer;

/// <summary>
/// Chat server stand-in: groups. Create (with friends), details and settings, members (invite,
/// remove, admin role, mute, ownership transfer), leave and dissolve. Every change is told to the
/// members as a GROUP_EVENT {groupId, eventName, extra, messageId, timestamp} and, where a chat app
/// shows one, a system message in the group. Roles: 0 member, 1 admin, 2 owner; the owner may
/// moderate anyone else, an admin only plain members.
/// </summary>
public static class GroupEndpoints
{
    public sealed record CreateBody(string? Name, List<long>? MemberIds);
    public sealed record UpdateBody(string? Name, string? Notice, string? Avatar, bool? AllowQrJoin);
    public sealed record MembersBody(List<long>? UserIds);
    public sealed record RoleBody(int Role);
    public sealed record MuteBody(long MuteUntil);
    public sealed record TransferBody(long UserId);

    public static void MapGroupEndpoints(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();

        app.MapGet("/api/groups", (HttpContext c) => state.Authorized(c, me =>
            Api.Ok(state.Groups.Values.Where(g => g.Members.ContainsKey(me.UserId)).Select(g => new
            {
                id = g.GroupId, groupId = g.GroupId, name = g.Name, avatar = g.Avatar, ownerId = g.OwnerId,
                notice = g.Notice, memberCount = g.Members.Count
            }).ToList())));

        // Without a name the group is named after its first members.
        app.MapPost("/api/groups", (CreateBody r, HttpContext c) => state.Authorized(c, me =>
        {
            var ids = (r.MemberIds ?? []).Where(id => id != me.UserId).Distinct().ToList();
            if (ids.Count == 0) return Api.Fail(400, "请至少选择一位好友");
            if (ids.Any(id => !state.Users.ContainsKey(id) || !state.IsFriend(me.UserId, id))) return Api.Fail(400, "只能邀请好友加入群聊");
            var now = Now();
            var group = new ChatGroup
            {
                GroupId = state.NextGroupId(), OwnerId = me.UserId, CreatedAt = now, UpdatedAt = now,
                Name = string.IsNullOrWhiteSpace(r.Name)
                    ? string.Join("、", new[] { me.UserId }.Concat(ids).Take(3).Select(state.NameOf))
                    : r.Name.Trim()
            };
            group.Members[me.UserId] = new GroupMember { Role = 2, JoinedAt = now };
            foreach (var id in ids) group.Members[id] = new GroupMember { JoinedAt = now };
            state.Groups[group.GroupId] = group;
            state.GroupMembersChanged(group);
            Tell(state, me, group, "created", $"{me.Nickname}创建了群聊", new { actorUid = me.UserId, memberIds = ids });
            return Api.Ok(Detail(group));
        }));

        app.MapGet("/api/groups/{groupId:long}", (long groupId, HttpContext c) => state.Authorized(c, me =>
            Member(state, groupId, me, out var group) ?? Api.Ok(Detail(group))));

        app.MapPut("/api/groups/{groupId:long}", (long groupId, UpdateBody r, HttpContext c) => state.Authorized(c, me =>
        {
            if (Member(state, groupId, me, out var group) is { } refusal) return refusal;
            if (group.Members[me.UserId].Role == 0) return Api.Fail(403, "只有群主或管理员可以修改群资料");
            var texts = new List<string>();
            if (!string.IsNullOrWhiteSpace(r.Name) && r.Name.Trim() != group.Name)
            {
                group.Name = r.Name.Trim();
                texts.Add($"{me.Nickname}修改群名为“{group.Name}”");
            }
            if (r.Notice is not null && r.Notice.Trim() != group.Notice)
            {
                group.Notice = r.Notice.Trim();
                texts.Add(group.Notice.Length == 0 ? $"{me.Nickname}清空了群公告" : $"{me.Nickname}更新了群公告：{group.Notice}");
            }
            if (r.Avatar is not null && r.Avatar != group.Avatar)
            {
                group.Avatar = r.Avatar;
                texts.Add($"{me.Nickname}更换了群头像");
            }
            if (r.AllowQrJoin is { } allowQrJoin) group.AllowQrJoin = allowQrJoin;
            group.UpdatedAt = Now();
            Tell(state, me, group, "updated", string.Join("；", texts), new
            {
                actorUid = me.UserId, name = group.Name, notice = group.Notice, avatar = group.Avatar, allowQrJoin = group.AllowQrJoin
            });
            return Api.Ok(Detail(group));
        }));

        app.MapGet("/api/groups/{groupId:long}/members", (long groupId, HttpContext c) => state.Authorized(c, me =>
            Member(state, groupId, me, out var group) ?? Api.Ok(group.Members.Select(m =>
            {
                var user = state.Users.GetValueOrDefault(m.Key);
                return new
                {
                    groupId, userId = m.Key, nickname = user?.Nickname, username = user?.Username, avatar = user?.Avatar,
                    remark = state.FriendsOf(me.UserId).GetValueOrDefault(m.Key), role = m.Value.Role,
                    muteUntil = m.Value.MuteUntil, joinedAt = m.Value.JoinedAt
                };
            }).ToList())));

        // Any member may bring in friends who are not yet in the group.
        app.MapPost("/api/groups/{groupId:long}/members", (long groupId, MembersBody r, HttpContext c) => state.Authorized(c, me =>
        {
            if (Member(state, groupId, me, out var group) is { } refusal) return refusal;
            var ids = (r.UserIds ?? []).Distinct().Where(id => !group.Members.ContainsKey(id)).ToList();
            if (ids.Count == 0) return Api.Fail(400, "请选择要邀请的好友");
            if (ids.Any(id => !state.Users.ContainsKey(id) || !state.IsFriend(me.UserId, id))) return Api.Fail(400, "只能邀请好友加入群聊");
            foreach (var id in ids) group.Members[id] = new GroupMember { JoinedAt = Now() };
            state.GroupMembersChanged(group);
            Tell(state, me, group, "member_joined", $"{me.Nickname}邀请{Names(state, ids)}加入了群聊", new { actorUid = me.UserId, userIds = ids });
            return Api.Ok();
        }));

        // The removed members hear of it too, then get nothing more from the group.
        app.MapDelete("/api/groups/{groupId:long}/members", (long groupId, [FromBody] MembersBody r, HttpContext c) => state.Authorized(c, me =>
        {
            if (Member(state, groupId, me, out var group) is { } refusal) return refusal;
            var role = group.Members[me.UserId].Role;
            if (role == 0) return Api.Fail(403, "只有群主或管理员可以移除成员");
            var ids = (r.UserIds ?? []).Distinct().Where(group.Members.ContainsKey).ToList();
            if (ids.Count == 0) return Api.Fail(400, "请选择要移除的成员");
            if (ids.Any(id => id == me.UserId || !CanModerate(role, group.Members[id].Role))) return Api.Fail(403, "你没有权限移除该成员");
            var text = $"{me.Nickname}将{Names(state, ids)}移出了群聊";
            foreach (var id in ids) group.Members.Remove(id);
            state.GroupMembersChanged(group);
            Tell(state, me, group, "member_removed", text, new { actorUid = me.UserId, userIds = ids }, ids);
            return Api.Ok();
        }));

        app.MapPut("/api/groups/{groupId:long}/members/{userId:long}/role", (long groupId, long userId, RoleBody r, HttpContext c) => state.Authorized(c, me =>
        {
            if (Target(state, groupId, me, userId, out var group) is { } refusal) return refusal;
            if (group.Members[me.UserId].Role != 2) return Api.Fail(403, "只有群主可以设置管理员");
            if (r.Role is not (0 or 1) || userId == me.UserId) return Api.Fail(400, "无法设置该成员的身份");
            group.Members[userId].Role = r.Role;
            Tell(state, me, group, "role_changed", r.Role == 1 ? $"{me.Nickname}将{state.NameOf(userId)}设为管理员" : $"{me.Nickname}取消了{state.NameOf(userId)}的管理员身份",
                new { actorUid = me.UserId, userId, role = r.Role });
            return Api.Ok();
        }));

        // muteUntil is Unix milliseconds; 0 lifts the mute.
        app.MapPut("/api/groups/{groupId:long}/members/{userId:long}/mute", (long groupId, long userId, MuteBody r, HttpContext c) => state.Authorized(c, me =>
        {
            if (Target(state, groupId, me, userId, out var group) is { } refusal) return refusal;
            if (userId == me.UserId || !CanModerate(group.Members[me.UserId].Role, group.Members[userId].Role)) return Api.Fail(403, "你没有权限禁言该成员");
            var muted = r.MuteUntil > Now();
            group.Members[userId].MuteUntil = muted ? r.MuteUntil : 0;
            Tell(state, me, group, muted ? "member_muted" : "member_unmuted",
                muted ? $"{me.Nickname}将{state.NameOf(userId)}禁言" : $"{me.Nickname}解除了{state.NameOf(userId)}的禁言",
                new { actorUid = me.UserId, userId, muteUntil = group.Members[userId].MuteUntil });
            return Api.Ok();
        }));

        app.MapPost("/api/groups/{groupId:long}/transfer", (long groupId, TransferBody r, HttpContext c) => state.Authorized(c, me =>
        {
            if (Target(state, groupId, me, r.UserId, out var group) is { } refusal) return refusal;
            if (group.Members[me.UserId].Role != 2 || r.UserId == me.UserId) return Api.Fail(403, "只有群主可以转让群");
            group.Members[me.UserId].Role = 0;
            group.Members[r.UserId].Role = 2;
            group.Members[r.UserId].MuteUntil = 0;
            group.OwnerId = r.UserId;
            Tell(state, me, group, "owner_transferred", $"{me.Nickname}将群主转让给了{state.NameOf(r.UserId)}", new { actorUid = me.UserId, userId = r.UserId });
            return Api.Ok();
        }));

        app.MapPost("/api/groups/{groupId:long}/leave", (long groupId, HttpContext c) => state.Authorized(c, me =>
        {
            if (Member(state, groupId, me, out var group) is { } refusal) return refusal;
            if (group.Members[me.UserId].Role == 2) return Api.Fail(400, "群主请先转让群主或解散群聊");
            group.Members.Remove(me.UserId);
            state.GroupMembersChanged(group);
            Tell(state, me, group, "member_left", $"{me.Nickname}退出了群聊", new { actorUid = me.UserId, userId = me.UserId }, [me.UserId]);
            return Api.Ok();
        }));

        app.MapDelete("/api/groups/{groupId:long}", (long groupId, HttpContext c) => state.Authorized(c, me =>
        {
            if (Member(state, groupId, me, out var group) is { } refusal) return refusal;
            if (group.Members[me.UserId].Role != 2) return Api.Fail(403, "只有群主可以解散群聊");
            Tell(state, me, group, "dissolved", $"{me.Nickname}解散了群聊", new { actorUid = me.UserId });
            state.Groups.Remove(groupId);
            group.Members.Clear();
            state.GroupMembersChanged(group);
            return Api.Ok();
        }));
    }

    private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    private static bool CanModerate(int actorRole, int targetRole) => actorRole == 2 ? targetRole != 2 : actorRole == 1 && targetRole == 0;

    private static string Names(ServerState state, IEnumerable<long> ids) => string.Join("、", ids.Select(state.NameOf));

    /// <summary>A refusal unless the group exists and the user is in it.</summary>
    private static IResult? Member(ServerState state, long groupId, User me, out ChatGroup group)
    {
        if (!state.Groups.TryGetValue(groupId, out group!)) return Api.Fail(404, "群聊不存在或已解散");
        return group.Members.ContainsKey(me.UserId) ? null : Api.Fail(403, "你不在该群聊中");
    }

    private static IResult? Target(ServerState state, long groupId, User me, long userId, out ChatGroup group) =>
        Member(state, groupId, me, out group) ?? (group.Members.ContainsKey(userId) ? null : Api.Fail(404, "该用户不是群成员"));

    /// <summary>
    /// Posts the system message (when there is text) and sends GROUP_EVENT to the members, plus
    /// those who just left the group.
    /// </summary>
    private static void Tell(ServerState state, User me, ChatGroup group, string eventName, string text, object extra, IEnumerable<long>? leavers = null)
    {
        var receivers = group.Members.Keys.Concat(leavers ?? []).ToList();
        var messageId = text.Length == 0 ? "" : state.PostSystemMessage(me.UserId, group.GroupId, true, text, receivers);
        foreach (var uid in receivers)
            state.Push(uid, "GROUP_EVENT", new { groupId = group.GroupId, eventName, extra, messageId, timestamp = Now() });
    }

    /// <summary>The group as the client's GroupDetailItem reads it.</summary>
    private static object Detail(ChatGroup g) => new
    {
        id = g.GroupId, groupId = g.GroupId, name = g.Name, avatar = g.Avatar, ownerId = g.OwnerId, memberCount = g.Members.Count,
        notice = g.Notice, allowQrJoin = g.AllowQrJoin, createdAt = g.CreatedAt, updatedAt = g.UpdatedAt
    };
}
