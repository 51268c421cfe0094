using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace ChatServer;

/// <summary>
/// Chat server stand-in: realtime state. Open sockets per user (one per device), the message
/// store, group membership and calls in progress, and Push, which other endpoints use to send a
/// frame to every device of a user. Like the rest of ServerState, callers hold Gate.
/// </summary>
public sealed partial class ServerState
{
    public const long RecallWindowMs = 5 * 60 * 1000;
    private static readonly JsonSerializerOptions FrameJson = new(JsonSerializerDefaults.Web);

    public Dictionary<long, List<DeviceSocket>> Sockets { get; } = new();
    /// <summary>Messages by conversation: a private one by PrivateConvId, a group one by its group id.</summary>
    public Dictionary<long, List<StoredMessage>> Messages { get; } = new();
    /// <summary>Group id to member uids; the group endpoints keep it.</summary>
    public Dictionary<long, HashSet<long>> GroupMembers { get; } = new();
    public Dictionary<string, CallSession> Calls { get; } = new();
    /// <summary>
    /// Asked before a private message is stored, with (sender, receiver): a text (not friends,
    /// blocked ...) refuses it with SEND_FAILED carrying that text. The contacts endpoints set it.
    /// </summary>
    public Func<long, long, string?>? RefusePrivateMessage { get; set; }

    /// <summary>Same rule as the client's ConvIdUtil.BuildPrivate: smaller uid * 100000000 + larger.</summary>
    public static long PrivateConvId(long uidA, long uidB) => Math.Min(uidA, uidB) * 100_000_000L + Math.Max(uidA, uidB);

    /// <summary>Sends {type, data} to every open device of the user; false when none is online.</summary>
    public bool Push(long userId, string type, object? data)
    {
        if (!Sockets.TryGetValue(userId, out var devices) || devices.Count == 0) return false;
        var frame = JsonSerializer.SerializeToUtf8Bytes(new { type, data }, FrameJson);
        foreach (var device in devices) device.Send(frame);
        return true;
    }

    public bool IsMember(StoredMessage message, long userId) =>
        message.IsGroup
            ? GroupMembers.TryGetValue(message.ConvId, out var members) && members.Contains(userId)
            : message.FromUid == userId || message.ToUid == userId;

    /// <summary>Messages from others that the user has not read, per conversation.</summary>
    public Dictionary<string, int> UnreadOf(long userId) => Messages
        .Select(c => (c.Key, Count: c.Value.Count(m => !m.Recalled && m.FromUid != userId && !m.ReadBy.Contains(userId) && IsMember(m, userId))))
        .Where(c => c.Count > 0)
        .ToDictionary(c => c.Key.ToString(), c => c.Count);
}

public sealed class StoredMessage
{
    public long ConvId { get; init; }
    public string MsgId { get; init; } = "";
    public long FromUid { get; init; }
    public long ToUid { get; init; }
    public bool IsGroup { get; init; }
    public long Timestamp { get; set; }
    public bool Recalled { get; set; }
    public HashSet<long> ReadBy { get; } = new();
    /// <summary>The message as delivered (the client's wire keys), without status.</summary>
    public JsonObject Wire { get; init; } = new();
}

public sealed record CallSession(string CallId, long CallerUid, long CalleeUid, JsonObject Invite);

/// <summary>One device's socket; frames queue here and a single pump writes them in order.</summary>
public sealed class DeviceSocket(WebSocket socket, long userId, string deviceId, string platform)
{
    private readonly Channel<byte[]> _outbox = Channel.CreateUnbounded<byte[]>();

    public WebSocket Socket => socket;
    public long UserId => userId;
    public string DeviceId => deviceId;
    public string Platform => platform;

    public void Send(byte[] frame) => _outbox.Writer.TryWrite(frame);

    public void Complete() => _outbox.Writer.TryComplete();

    public async Task PumpAsync()
    {
        await foreach (var frame in _outbox.Reader.ReadAllAsync())
        {
            await socket.SendAsync(frame, WebSocketMessageType.Text, true, CancellationToken.None);
        }
    }
}
