namespace ChatServer;

/// <summary>
/// Chat server stand-in: each user's own settings per conversation (pin, mute,
/// burn-after-reading, and when they deleted it). Callers hold Gate.
/// </summary>
public sealed partial class ServerState
{
    public Dictionary<(long UserId, long ConvId), ConversationSettings> ConversationSettings { get; } = new();

    public ConversationSettings SettingsOf(long userId, long convId)
    {
        if (!ConversationSettings.TryGetValue((userId, convId), out var settings))
            ConversationSettings[(userId, convId)] = settings = new ConversationSettings();
        return settings;
    }

    /// <summary>A private conversation of this user (with an existing peer) or a group they belong to.</summary>
    public bool CanUseConversation(long userId, long convId)
    {
        var peer = convId / 100_000_000L == userId ? convId % 100_000_000L : convId / 100_000_000L;
        return (Users.ContainsKey(peer) && PrivateConvId(userId, peer) == convId)
            || (GroupMembers.TryGetValue(convId, out var members) && members.Contains(userId));
    }
}

public sealed class ConversationSettings
{
    public bool IsPinned { get; set; }
    public bool IsMuted { get; set; }
    public int BurnSeconds { get; set; }
    /// <summary>Messages up to this time (ms) are gone for the user who deleted the conversation.</summary>
    public long DeletedAt { get; set; }
}
