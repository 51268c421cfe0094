using System.Text.Json.Nodes;

namespace ChatServer;

/// <summary>
/// Chat server stand-in: friends, friend requests, blacklists and groups. A friendship is kept on
/// each side (friend id to remark), so deleting a friend removes only the deleter's side; two
/// users may chat while each still lists the other. Like the rest of ServerState, callers hold Gate.
/// </summary>
public sealed partial class ServerState
{
    /// <summary>Each user's friends: friend id to the remark the user gave ("" for none).</summary>
    public Dictionary<long, Dictionary<long, string>> Friends { get; } = new();
    public List<FriendRequest> FriendRequests { get; } = new();
    /// <summary>Each user's blacklist.</summary>
    public Dictionary<long, HashSet<long>> Blocked { get; } = new();
    public Dictionary<long, ChatGroup> Groups { get; } = new();
    private long _lastFriendRequestId;
    private long _lastGroupId = 500000;
    private long _lastSystemMessage;

    public Dictionary<long, string> FriendsOf(long userId) =>
        Friends.TryGetValue(userId, out var friends) ? friends : Friends[userId] = new();

    public HashSet<long> BlockedBy(long userId) =>
        Blocked.TryGetValue(userId, out var blocked) ? blocked : Blocked[userId] = new();

    public bool IsFriend(long userId, long friendId) => FriendsOf(userId).ContainsKey(friendId);

    public bool AreFriends(long uidA, long uidB) => IsFriend(uidA, uidB) && IsFriend(uidB, uidA);

    /// <summary>True when blocker has put userId on its blacklist.</summary>
    public bool IsBlocked(long blocker, long userId) => BlockedBy(blocker).Contains(userId);

    /// <summary>
    /// Why a private message from sender to receiver is refused, or null when it may be delivered
    /// (the realtime relay asks it through RefusePrivateMessage and answers with SEND_FAILED): a
    /// blacklist on either side, or a friendship one side has deleted. Users with no friendship at
    /// all, such as a guest and the owner, may chat.
    /// </summary>
    public string? PrivateMessageRefusal(long sender, long receiver) =>
        IsBlocked(receiver, sender) ? "消息已发出，但被对方拒收了"
        : IsBlocked(sender, receiver) ? "你已将对方加入黑名单，请先移出黑名单"
        : IsFriend(sender, receiver) != IsFriend(receiver, sender) ? "你们还不是好友，请先发送好友申请"
        : null;

    public long NextFriendRequestId() => ++_lastFriendRequestId;

    public long NextGroupId() => ++_lastGroupId;

    /// <summary>Hands the group's members to the realtime relay, which delivers group messages to them.</summary>
    public void GroupMembersChanged(ChatGroup group)
    {
        if (group.Members.Count == 0) GroupMembers.Remove(group.GroupId);
        else GroupMembers[group.GroupId] = group.Members.Keys.ToHashSet();
    }

    /// <summary>
    /// Stores a system message (msgType "system") about something actor did, so it is in the
    /// history and unread counts, and delivers it to the given users like any message: in a group
    /// (toUid is its id) or in the private chat of actor and toUid. Returns the message id.
    /// </summary>
    public string PostSystemMessage(long actor, long toUid, bool isGroup, string text, IEnumerable<long> receivers)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var convId = isGroup ? toUid : PrivateConvId(actor, toUid);
        var msgId = $"{actor}{now}{++_lastSystemMessage % 1_000_000:D6}";
        var message = new StoredMessage
        {
            ConvId = convId, MsgId = msgId, FromUid = actor, ToUid = toUid, IsGroup = isGroup, Timestamp = now,
            Wire = new JsonObject
            {
                ["convId"] = convId, ["msgId"] = msgId, ["fromUid"] = actor, ["toUid"] = toUid, ["msgType"] = "system",
                ["content"] = text, ["timestamp"] = now, ["isGroup"] = isGroup
            }
        };
        if (!Messages.TryGetValue(convId, out var list)) Messages[convId] = list = new();
        list.Add(message);
        var frame = (JsonObject)message.Wire.DeepClone();
        frame["status"] = "received";
        foreach (var uid in receivers) Push(uid, "MESSAGE", frame);
        return msgId;
    }

    /// <summary>Refuses a group message from a member muted in the group; the relay asks it after membership.</summary>
    public string? GroupMuteRefusal(long groupId, long sender) =>
        Groups.GetValueOrDefault(groupId)?.Members.GetValueOrDefault(sender) is { } member
        && member.MuteUntil > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() ? "你已被禁言" : null;

    /// <summary>The name a user shows as: the nickname, else the username.</summary>
    public string NameOf(long userId) =>
        Users.TryGetValue(userId, out var user) ? (string.IsNullOrWhiteSpace(user.Nickname) ? user.Username : user.Nickname) : $"用户 {userId}";
}

public sealed class FriendRequest
{
    public long Id { get; init; }
    public long FromId { get; init; }
    public long ToId { get; init; }
    public string Content { get; set; } = "";
    /// <summary>0 pending, 1 accepted, 2 rejected.</summary>
    public int Status { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}

public sealed class ChatGroup
{
    public long GroupId { get; init; }
    public string Name { get; set; } = "";
    public string Avatar { get; set; } = "";
    public string Notice { get; set; } = "";
    public bool AllowQrJoin { get; set; } = true;
    public long OwnerId { get; set; }
    public long CreatedAt { get; init; }
    public long UpdatedAt { get; set; }
    /// <summary>Members by user id, in joining order.</summary>
    public Dictionary<long, GroupMember> Members { get; } = new();
}

public sealed class GroupMember
{
    /// <summary>0 member, 1 admin, 2 owner.</summary>
    public int Role { get; set; }
    /// <summary>Unix milliseconds; 0 or past means not muted.</summary>
    public long MuteUntil { get; set; }
    public long JoinedAt { get; init; }
}
