namespace ChatServer;

/// <summary>
/// Chat server stand-in: user search and profile cards, friend requests (each one pushed to its
/// receiver as FRIEND_REQUEST, and the answer back to the sender), the friend list with remarks,
/// and the blacklist.
/// </summary>
public static class ContactEndpoints
{
    public sealed record FriendRequestBody(long ToId, string? Content);
    public sealed record RemarkBody(string? Remark);
    public sealed record BlockBody(long UserId);

    public static void MapContactEndpoints(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        state.RefusePrivateMessage = state.PrivateMessageRefusal;

        // A phone number finds a user who allows phone search; the id or username one who allows id search.
        app.MapGet("/api/users/search", (string? keyword, HttpContext c) => state.Authorized(c, me =>
        {
            var key = (keyword ?? "").Trim();
            if (key.Length == 0) return Api.Ok(Array.Empty<object>());
            return Api.Ok(state.Users.Values
                .Where(u => (u.AllowPhoneSearch && u.Phone == key)
                    || (u.AllowIdSearch && (u.UserId.ToString() == key || string.Equals(u.Username, key, StringComparison.OrdinalIgnoreCase))))
                .Select(u => u.ToInfo()).ToList());
        }));

        app.MapGet("/api/users/{userId:long}", (long userId, HttpContext c) => state.Authorized(c, me =>
        {
            if (!state.Users.TryGetValue(userId, out var user)) return Api.Fail(404, "用户不存在");
            var isFriend = state.FriendsOf(me.UserId).TryGetValue(userId, out var remark);
            return Api.Ok(new
            {
                userId, username = user.Username, nickname = user.Nickname, avatar = user.Avatar,
                isFriend, isBlocked = state.IsBlocked(me.UserId, userId), remark = remark ?? ""
            });
        }));

        // A second request to the same user while the first is pending replaces its message.
        app.MapPost("/api/friend-requests", (FriendRequestBody r, HttpContext c) => state.Authorized(c, me =>
        {
            if (!state.Users.ContainsKey(r.ToId)) return Api.Fail(404, "用户不存在");
            if (r.ToId == me.UserId) return Api.Fail(400, "不能添加自己为好友");
            if (state.AreFriends(me.UserId, r.ToId)) return Api.Fail(409, "对方已经是你的好友");
            var request = state.FriendRequests.FirstOrDefault(f => f.FromId == me.UserId && f.ToId == r.ToId && f.Status == 0);
            if (request is null)
            {
                request = new FriendRequest { Id = state.NextFriendRequestId(), FromId = me.UserId, ToId = r.ToId };
                state.FriendRequests.Add(request);
            }
            request.Content = (r.Content ?? "").Trim();
            request.CreatedAt = DateTimeOffset.UtcNow;
            state.Push(r.ToId, "FRIEND_REQUEST", Notice(request, me, "request"));
            return Api.Ok(RequestJson(state, request));
        }));

        app.MapGet("/api/friend-requests", (HttpContext c) => state.Authorized(c, me =>
            Api.Ok(state.FriendRequests.Where(f => f.ToId == me.UserId && state.Users.ContainsKey(f.FromId))
                .OrderByDescending(f => f.CreatedAt).Select(f => RequestJson(state, f)).ToList())));

        // Accepting makes both sides friends and opens their private chat with a system message.
        app.MapPost("/api/friend-requests/{id:long}/accept", (long id, HttpContext c) => state.Authorized(c, me =>
            Answer(state, me, id, 1, request =>
            {
                state.FriendsOf(me.UserId).TryAdd(request.FromId, "");
                state.FriendsOf(request.FromId).TryAdd(me.UserId, "");
                state.PostSystemMessage(me.UserId, request.FromId, false, "你们已经是好友了，现在可以开始聊天了", [me.UserId, request.FromId]);
            })));

        app.MapPost("/api/friend-requests/{id:long}/reject", (long id, HttpContext c) => state.Authorized(c, me =>
            Answer(state, me, id, 2, _ => { })));

        app.MapGet("/api/friends", (HttpContext c) => state.Authorized(c, me =>
            Api.Ok(state.FriendsOf(me.UserId).Where(f => state.Users.ContainsKey(f.Key)).Select(f =>
            {
                var user = state.Users[f.Key];
                return new { friendId = f.Key, username = user.Username, nickname = user.Nickname, remark = f.Value, avatar = user.Avatar };
            }).ToList())));

        app.MapPut("/api/friends/{friendId:long}/remark", (long friendId, RemarkBody r, HttpContext c) => state.Authorized(c, me =>
        {
            var friends = state.FriendsOf(me.UserId);
            if (!friends.ContainsKey(friendId)) return Api.Fail(404, "对方不是你的好友");
            friends[friendId] = (r.Remark ?? "").Trim();
            return Api.Ok();
        }));

        // Only the deleter's side goes; the other learns of it when a message to the deleter is refused.
        app.MapDelete("/api/friends/{friendId:long}", (long friendId, HttpContext c) => state.Authorized(c, me =>
            state.FriendsOf(me.UserId).Remove(friendId) ? Api.Ok() : Api.Fail(404, "对方不是你的好友")));

        app.MapGet("/api/blacklist", (HttpContext c) => state.Authorized(c, me =>
            Api.Ok(state.BlockedBy(me.UserId).Where(state.Users.ContainsKey).Select(id => state.Users[id].ToInfo()).ToList())));

        app.MapPost("/api/blacklist", (BlockBody r, HttpContext c) => state.Authorized(c, me =>
        {
            if (!state.Users.ContainsKey(r.UserId)) return Api.Fail(404, "用户不存在");
            if (r.UserId == me.UserId) return Api.Fail(400, "不能将自己加入黑名单");
            state.BlockedBy(me.UserId).Add(r.UserId);
            return Api.Ok();
        }));

        app.MapDelete("/api/blacklist/{userId:long}", (long userId, HttpContext c) => state.Authorized(c, me =>
            state.BlockedBy(me.UserId).Remove(userId) ? Api.Ok() : Api.Fail(404, "对方不在黑名单中")));
    }

    /// <summary>Only the receiver answers, and only once; the sender hears the answer as FRIEND_REQUEST.</summary>
    private static IResult Answer(ServerState state, User me, long id, int status, Action<FriendRequest> apply)
    {
        var request = state.FriendRequests.FirstOrDefault(f => f.Id == id && f.ToId == me.UserId);
        if (request is null) return Api.Fail(404, "好友申请不存在");
        if (request.Status != 0) return Api.Fail(409, "该好友申请已处理");
        request.Status = status;
        apply(request);
        state.Push(request.FromId, "FRIEND_REQUEST", Notice(request, me, status == 1 ? "accepted" : "rejected"));
        return Api.Ok();
    }

    /// <summary>A request as the client's FriendRequestItem reads it, with the sender's names.</summary>
    private static object RequestJson(ServerState state, FriendRequest f)
    {
        var from = state.Users[f.FromId];
        return new
        {
            id = f.Id, fromId = f.FromId, toId = f.ToId, content = f.Content, status = f.Status,
            createdAt = f.CreatedAt.ToString("O"), nickname = from.Nickname, username = from.Username, avatar = from.Avatar
        };
    }

    /// <summary>The FRIEND_REQUEST frame; actor is who caused it (the sender of a request, the answerer of an answer).</summary>
    private static object Notice(FriendRequest f, User actor, string eventType) => new
    {
        requestId = f.Id, fromId = f.FromId, toId = f.ToId, eventType, displayName = actor.Nickname, username = actor.Username,
        avatar = actor.Avatar, content = f.Content, extra = new { actorUid = actor.UserId, status = f.Status },
        timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
    };
}
