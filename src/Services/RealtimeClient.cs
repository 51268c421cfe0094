/*
 * ConnectAsync opens the first socket on the caller's path, so a failure there throws. It then
 * hands the socket to RunAsync, a background loop that owns the socket for the rest of the
 * session. For each open socket, RunAsync publishes it in _socket, starts a heartbeat, and reads
 * frames until the socket closes or fails. It then disposes the socket and opens a new one after a
 * delay. Outgoing frames, from callers and from the heartbeat, go through SendFrameAsync and take
 * turns on one lock. Each complete incoming frame goes to Dispatch, which parses it by type and
 * raises the matching typed event, filling missing fields with defaults.
 */
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using DraviNia.Models;
using DraviNia.Utilities;

namespace DraviNia.Services;

/// <summary>
/// The realtime socket to the chat server: {BaseUrl}/ws (http becomes ws) with the session token,
/// text frames {"type","data"}. After ConnectAsync it keeps the line by itself: a PING every 25
/// seconds, and after a drop a reconnect with back-off (1, 2, 4 ... 30 s) until DisconnectAsync.
/// Events are raised on the receive thread.
/// </summary>
public sealed class RealtimeClient
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(25);
    /// <summary>
    /// Stands in when a frame has no "data" object, so every field reader returns its fallback
    /// instead of failing.
    /// </summary>
    private static readonly JsonElement NoData = JsonDocument.Parse("{}").RootElement;
    private readonly ClientEndpointService _endpoints;
    /// <summary>
    /// A ClientWebSocket allows one send at a time; callers and the heartbeat share this lock.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    /// <summary>
    /// The running session's cancellation source. DisconnectAsync swaps it to null, so a second
    /// disconnect finds nothing and returns.
    /// </summary>
    private CancellationTokenSource? _session;
    /// <summary>
    /// Set by RunAsync only while a socket is in use and cleared after it drops; SendAsync and
    /// DisconnectAsync read it from other threads.
    /// </summary>
    private ClientWebSocket? _socket;
    private string _token = "";
    /// <summary>
    /// Written on each socket open and each complete frame; read by the heartbeat to spot a silent
    /// line.
    /// </summary>
    private DateTime _lastReceived;

    public RealtimeClient(ClientEndpointService endpoints)
    {
        _endpoints = endpoints;
    }

    public bool IsConnected => _socket?.State == WebSocketState.Open;

    /// <summary>True once a socket is open; false when it drops and a reconnect is scheduled.</summary>
    public event Action<bool>? ConnectionChanged;
    public event Action<ChatMessage>? MessageReceived;
    public event Action<MessageReadEvent>? MessageRead;
    public event Action<MessageRecallEvent>? MessageRecalled;
    public event Action<ConversationUnreadSyncEvent>? UnreadSynced;
    public event Action<ConversationSystemEvent>? ConversationEventReceived;
    public event Action<GroupSystemEvent>? GroupEventReceived;
    public event Action<FriendRequestNotification>? FriendRequestReceived;
    public event Action<RealtimeSendFailureEvent>? SendFailed;
    public event Action<CallSignalEvent>? CallSignalReceived;
    public event Action<ClearLocalChatCommand>? ClearLocalChatRequested;
    public event Action<SystemNotificationItem>? SystemNoticeReceived;

    /// <summary>
    /// A failure of the first connection reaches the caller and nothing is retried; once it is
    /// open, later drops are retried in the background.
    /// </summary>
    public async Task ConnectAsync(string token, CancellationToken cancellationToken)
    {
        // Ends any earlier session first, so two receive loops never share _socket and
        // _lastReceived.
        await DisconnectAsync().ConfigureAwait(false);
        _token = token;
        // The session is stored before the open. A DisconnectAsync during the open cancels this
        // token, and RunAsync then ends at once and disposes the socket it was given.
        var session = new CancellationTokenSource();
        _session = session;
        // Uses the caller's token, not the session's, and lets any exception out to the caller.
        var socket = await OpenAsync(cancellationToken).ConfigureAwait(false);
        // Not awaited. RunAsync gets an open socket, so its first pass skips opening.
        _ = Task.Run(() => RunAsync(socket, session.Token));
    }

    public async Task DisconnectAsync()
    {
        // The exchange lets only one concurrent caller get the source and cancel it.
        var session = Interlocked.Exchange(ref _session, null);
        if (session is null) return;
        session.Cancel();
        // Null between reconnects; the cancelled token alone then stops RunAsync during its delay.
        var socket = _socket;
        if (socket is null) return;
        // The server answers the close, which ends the receive loop; a silent server is cut off
        // after 2 seconds.
        try
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "logout", timeout.Token).ConfigureAwait(false);
        }
        catch (Exception) { /* already gone */ }
    }

    /// <summary>
    /// Throws InvalidOperationException from SendAsync when no socket is open; nothing is queued
    /// for later.
    /// </summary>
    public Task SendMessageAsync(ChatMessage message) => SendAsync("MESSAGE", new
    {
        convId = message.ConvId,
        msgId = message.MessageId,
        fromUid = message.FromUid,
        toUid = message.ToUid,
        msgType = message.MessageType,
        content = message.Content,
        payload = message.PayloadJson,
        replyTo = message.ReplyToJson,
        senderName = message.SenderName,
        timestamp = message.Timestamp,
        // A conversation that is not the private pair of both uids is a group, with ToUid as its id.
        isGroup = message.ConvId != ConvIdUtil.BuildPrivate(message.FromUid, message.ToUid)
    });

    /// <summary>
    /// A READ frame for the listed message ids of one conversation.
    /// </summary>
    public Task SendReadAsync(long convId, IReadOnlyList<string> messageIds) => SendAsync("READ", new { convId, messageIds });

    public Task SendRecallAsync(long convId, string messageId) => SendAsync("RECALL", new { convId, messageId });

    /// <summary>
    /// The caller's type string becomes the frame type unchanged, and the payload is sent as the
    /// data.
    /// </summary>
    public Task SendCallSignalAsync(string type, object payload) => SendAsync(type, payload);

    /// <summary>
    /// Opens one socket to the current endpoint. On failure it disposes the socket and rethrows.
    /// </summary>
    private async Task<ClientWebSocket> OpenAsync(CancellationToken token)
    {
        // The endpoint service must be initialized before Current is read.
        await _endpoints.EnsureInitializedAsync(token).ConfigureAwait(false);
        var baseUrl = _endpoints.Current.BaseUrl;
        var socket = new ClientWebSocket();
        try
        {
            await socket.ConnectAsync(new Uri("ws" + baseUrl["http".Length..] + "/ws?token=" + Uri.EscapeDataString(_token)
                + "&platform=windows&deviceId=" + Uri.EscapeDataString(DeviceIdentity.GetDeviceId())), token).ConfigureAwait(false);
            return socket;
        }
        catch (Exception)
        {
            socket.Dispose();
            // A line that refuses the socket may be gone; let the endpoint service look again.
            _ = _endpoints.ConnectionFailedAsync(baseUrl);
            throw;
        }
    }

    /// <summary>
    /// A null socket means the first step is to open one; otherwise the given socket is used first.
    /// </summary>
    private async Task RunAsync(ClientWebSocket? socket, CancellationToken token)
    {
        var delay = TimeSpan.FromSeconds(1);
        try
        {
            while (!token.IsCancellationRequested)
            {
                if (socket is null)
                {
                    try
                    {
                        socket = await OpenAsync(token).ConfigureAwait(false);
                        delay = TimeSpan.FromSeconds(1);
                    }
                    catch (Exception) when (!token.IsCancellationRequested)
                    {
                        // Each failed open doubles the wait up to a 30-second cap: 1 s becomes 2,
                        // 4, 8, 16, then 30 (not 32), and 30 after that. A successful open resets
                        // it to 1 s.
                        delay = TimeSpan.FromTicks(Math.Min(delay.Ticks * 2, TimeSpan.FromSeconds(30).Ticks));
                        // A disconnect during this wait throws OperationCanceledException, which
                        // the outer catch treats as intended.
                        await Task.Delay(delay, token).ConfigureAwait(false);
                        continue;
                    }
                }

                // Publishes the socket for SendAsync and DisconnectAsync.
                Interlocked.Exchange(ref _socket, socket);
                // DisconnectAsync ran while this socket opened and could not see it: close it here.
                if (token.IsCancellationRequested) break;
                // Starts the silence clock fresh. Otherwise a time left over from the previous
                // socket could make the heartbeat abort the new one at its first check.
                _lastReceived = DateTime.UtcNow;
                ConnectionChanged?.Invoke(true);
                // Linked to the session token, so the heartbeat stops on disconnect or when this
                // socket's receive loop ends.
                using (var heartbeat = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    _ = HeartbeatAsync(socket, heartbeat.Token);
                    try { await ReceiveAsync(socket).ConfigureAwait(false); }
                    catch (Exception) { /* a dropped line is handled below */ }
                    // Stops the heartbeat before the socket is disposed, so it does not ping a
                    // dead socket.
                    heartbeat.Cancel();
                }

                // Clears _socket only if it still points at this socket.
                Interlocked.CompareExchange(ref _socket, null, socket);
                socket.Dispose();
                socket = null;
                // On a deliberate disconnect no ConnectionChanged(false) is raised and no
                // reconnect follows.
                if (token.IsCancellationRequested) break;
                ConnectionChanged?.Invoke(false);
                // After a drop, this waits the current delay before reopening: 1 s after a socket
                // that had opened.
                await Task.Delay(delay, token).ConfigureAwait(false);
            }
        }
        catch (Exception) when (token.IsCancellationRequested) { /* disconnected on purpose */ }
        finally
        {
            // Covers the cancellation exits, which leave the loop with a socket still held.
            if (socket is not null) Interlocked.CompareExchange(ref _socket, null, socket);
            socket?.Dispose();
        }
    }

    /// <summary>
    /// Checks every 25 seconds. If the last frame is older than 50 seconds, it aborts; otherwise it
    /// pings. With no frames after an open at t=0, the checks at 25 s and 50 s send pings and the
    /// check at 75 s aborts.
    /// </summary>
    private async Task HeartbeatAsync(ClientWebSocket socket, CancellationToken token)
    {
        try
        {
            while (true)
            {
                await Task.Delay(HeartbeatInterval, token).ConfigureAwait(false);
                // Two intervals without any frame, not even a PONG, mean a dead line: aborting makes
                // the receive loop reconnect.
                if (DateTime.UtcNow - _lastReceived > HeartbeatInterval * 2)
                {
                    socket.Abort();
                    return;
                }

                // Sent with null data, so the frame is {"type":"PING","data":null}; it goes
                // through the shared send lock.
                await SendFrameAsync(socket, "PING", null).ConfigureAwait(false);
            }
        }
        catch (Exception) { /* the receive loop notices a dead socket */ }
    }

    /// <summary>
    /// Gathers 16 KiB chunks into one message until EndOfMessage. It returns on a Close frame and
    /// throws when the socket is aborted or fails. It takes no token, because it ends through the
    /// socket's own closing or abort.
    /// </summary>
    private async Task ReceiveAsync(ClientWebSocket socket)
    {
        var buffer = new byte[16 * 1024];
        using var frame = new MemoryStream();
        while (true)
        {
            var result = await socket.ReceiveAsync(buffer, CancellationToken.None).ConfigureAwait(false);
            // A server close, including the answer to DisconnectAsync's close, ends the loop
            // normally. RunAsync then reconnects unless the session was cancelled.
            if (result.MessageType == WebSocketMessageType.Close) return;
            frame.Write(buffer, 0, result.Count);
            if (!result.EndOfMessage) continue;
            // Only complete messages count as proof the line is alive.
            _lastReceived = DateTime.UtcNow;
            // A malformed frame or a failing handler costs that frame only, never the connection.
            try { Dispatch(frame.ToArray()); }
            catch (Exception) { }
            // Cleared after every message, whether or not the dispatch succeeded.
            frame.SetLength(0);
        }
    }

    /// <summary>
    /// Reads the current socket once. It throws InvalidOperationException when there is none or it
    /// is not open, for example during a reconnect delay.
    /// </summary>
    private async Task SendAsync(string type, object? data)
    {
        var socket = _socket;
        if (socket is null || socket.State != WebSocketState.Open)
            throw new InvalidOperationException("实时连接已断开，正在重新连接");
        await SendFrameAsync(socket, type, data).ConfigureAwait(false);
    }

    private async Task SendFrameAsync(ClientWebSocket socket, string type, object? data)
    {
        // Serializes before taking the lock, so the lock covers only the send. A null data value
        // is written as "data":null.
        var bytes = JsonSerializer.SerializeToUtf8Bytes(new { type, data }, JsonOptions);
        // Takes no cancellation token, so a send waits for any earlier send to finish.
        await _sendLock.WaitAsync().ConfigureAwait(false);
        try { await socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false); }
        finally { _sendLock.Release(); }
    }

    /// <summary>
    /// The type is upper-cased, so "message" and "MESSAGE" match alike. A missing type gives "",
    /// and that and any unknown type match no case and are ignored.
    /// </summary>
    private void Dispatch(byte[] json)
    {
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;
        var type = Text(root, "type").ToUpperInvariant();
        var d = root.TryGetProperty("data", out var data) && data.ValueKind == JsonValueKind.Object ? data : NoData;
        switch (type)
        {
            case "MESSAGE":
                MessageReceived?.Invoke(ToMessage(d));
                break;
            case "MESSAGE_READ":
                MessageRead?.Invoke(new MessageReadEvent
                {
                    ConvId = Number(d, "convId"),
                    ReaderId = Number(d, "readerId"),
                    MessageIds = d.TryGetProperty("messageIds", out var ids) && ids.ValueKind == JsonValueKind.Array
                        ? ids.EnumerateArray().Select(id => id.ToString()).ToArray()
                        : Array.Empty<string>()
                });
                break;
            case "MESSAGE_RECALL":
                MessageRecalled?.Invoke(new MessageRecallEvent
                {
                    ConvId = Number(d, "convId"), MessageId = Text(d, "messageId"), ActorUid = Number(d, "actorUid"),
                    ActorName = Text(d, "actorName"), IsGroup = Flag(d, "isGroup", false), Timestamp = Number(d, "timestamp")
                });
                break;
            case "UNREAD_SYNC":
                var unread = new Dictionary<long, int>();
                if (d.TryGetProperty("unreadByConversation", out var map) && map.ValueKind == JsonValueKind.Object)
                {
                    foreach (var item in map.EnumerateObject())
                    {
                        // Keys that are not whole numbers are skipped. The count is read through
                        // Number, so a numeric string such as "3" gives 3, and any other value
                        // gives 0.
                        if (long.TryParse(item.Name, out var convId)) unread[convId] = (int)Number(map, item.Name);
                    }
                }

                UnreadSynced?.Invoke(new ConversationUnreadSyncEvent { UnreadByConversation = unread });
                break;
            case "CONVERSATION_EVENT":
                ConversationEventReceived?.Invoke(new ConversationSystemEvent
                {
                    ConvId = Number(d, "convId"), TargetUid = Number(d, "targetUid"), ActorUid = Number(d, "actorUid"),
                    GuestUid = Number(d, "guestUid"), OwnerUid = Number(d, "ownerUid"), IsGroup = Flag(d, "isGroup", false),
                    Timestamp = Number(d, "timestamp"), EventName = Text(d, "eventName"), Content = Text(d, "content"),
                    MessageId = Text(d, "messageId")
                });
                break;
            case "GROUP_EVENT":
                GroupEventReceived?.Invoke(new GroupSystemEvent
                {
                    GroupId = Number(d, "groupId"), EventName = Text(d, "eventName"), Extra = Extra(d),
                    MessageId = Text(d, "messageId"), Timestamp = Number(d, "timestamp")
                });
                break;
            case "FRIEND_REQUEST":
                FriendRequestReceived?.Invoke(new FriendRequestNotification
                {
                    RequestId = Number(d, "requestId"), FromId = Number(d, "fromId"), ToId = Number(d, "toId"),
                    EventType = Text(d, "eventType"), DisplayName = Text(d, "displayName"), Username = Text(d, "username"),
                    Avatar = Text(d, "avatar"), Content = Text(d, "content"), Extra = Extra(d), Timestamp = Number(d, "timestamp")
                });
                break;
            case "SEND_FAILED":
                SendFailed?.Invoke(new RealtimeSendFailureEvent
                {
                    MessageId = Text(d, "messageId"), ActorUid = Number(d, "actorUid"), Reason = Text(d, "reason"),
                    SystemText = Text(d, "systemText"), ShouldSyncContacts = Flag(d, "shouldSyncContacts", false)
                });
                break;
            case "CLEAR_LOCAL_CHAT":
                // A flag the server leaves out keeps the command's default, which clears.
                ClearLocalChatRequested?.Invoke(new ClearLocalChatCommand
                {
                    CommandId = Text(d, "commandId"), Scope = Text(d, "scope", "all"), Target = Text(d, "target", "local"),
                    ClearConversations = Flag(d, "clearConversations", true), ClearMessages = Flag(d, "clearMessages", true),
                    ClearMediaCache = Flag(d, "clearMediaCache", true), Reason = Text(d, "reason"), Timestamp = Number(d, "timestamp")
                });
                break;
            case "SYSTEM_NOTICE":
                SystemNoticeReceived?.Invoke(new SystemNotificationItem(ToMessage(d)));
                break;
            // Checked after every named type. Any type starting with "CALL_" is passed on under
            // its full name.
            case var call when call.StartsWith("CALL_", StringComparison.Ordinal):
                CallSignalReceived?.Invoke(new CallSignalEvent(call, new CallSignalData
                {
                    CallId = Text(d, "callId"), FromUid = Number(d, "fromUid"), ToUid = Number(d, "toUid"),
                    CallerUid = Number(d, "callerUid"), CalleeUid = Number(d, "calleeUid"), PeerUid = Number(d, "peerUid"),
                    ByUid = Number(d, "byUid"), AppId = Text(d, "appId"), ChannelId = Text(d, "channelId"), Token = Text(d, "token"),
                    TokenSelf = Text(d, "tokenSelf"), TokenPeer = Text(d, "tokenPeer"), CallerToken = Text(d, "callerToken"),
                    CalleeToken = Text(d, "calleeToken"), GslbServer = Text(d, "gslbServer"), FromNick = Text(d, "fromNick"),
                    ToNick = Text(d, "toNick"), PeerNick = Text(d, "peerNick"), Reason = Text(d, "reason"),
                    MediaType = Text(d, "mediaType"), DeviceId = Text(d, "deviceId"), FromDeviceId = Text(d, "fromDeviceId"),
                    AnsweredDeviceId = Text(d, "answeredDeviceId"), AnsweredPlatform = Text(d, "answeredPlatform"),
                    Timestamp = Number(d, "timestamp"), Raw = d.Clone()
                }));
                break;
        }
    }

    /// <summary>
    /// Message wire: convId, msgId, fromUid, toUid, msgType, content, payload and replyTo (JSON
    /// text or object), senderName/fromName, timestamp, status. The server sends status "sent" only
    /// to the sender's own devices, so that status marks the message as mine.
    /// </summary>
    internal static ChatMessage ToMessage(JsonElement d)
    {
        // A missing or empty status counts as "received", so IsMine is true only for an explicit
        // "sent".
        var status = Text(d, "status", "received");
        return new ChatMessage
        {
            ConvId = Number(d, "convId"),
            MessageId = Text(d, "msgId"),
            FromUid = Number(d, "fromUid"),
            ToUid = Number(d, "toUid"),
            MessageType = Text(d, "msgType", "text"),
            Content = Text(d, "content"),
            PayloadJson = Text(d, "payload"),
            ReplyToJson = Text(d, "replyTo"),
            SenderName = Text(d, "senderName", Text(d, "fromName")),
            Timestamp = Number(d, "timestamp"),
            Status = status,
            IsMine = status == "sent"
        };
    }

    /// <summary>A string as it is, an object or array as its JSON text, a number as its digits.</summary>
    private static string Text(JsonElement element, string name, string fallback = "")
    {
        // Both a missing property and, below, a true, false or null value give the fallback.
        if (!element.TryGetProperty(name, out var value)) return fallback;
        var text = value.ValueKind switch
        {
            JsonValueKind.String => value.GetString(),
            JsonValueKind.Number or JsonValueKind.Object or JsonValueKind.Array => value.GetRawText(),
            _ => null
        };
        // An empty string also gives the fallback: {"msgType":""} in ToMessage yields "text".
        return string.IsNullOrEmpty(text) ? fallback : text;
    }

    /// <summary>Ids and counts may come as numbers or numeric strings; anything else gives 0.</summary>
    private static long Number(JsonElement element, string name) =>
        element.TryGetProperty(name, out var value) && (value.ValueKind == JsonValueKind.Number
            ? value.TryGetInt64(out var number)
            : long.TryParse(value.ValueKind == JsonValueKind.String ? value.GetString() : null, out number))
            ? number
            : 0;

    /// <summary>
    /// Accepts JSON booleans, the strings "true" and "false" in any letter case, and numbers
    /// (non-zero is true). Anything else, such as "yes", gives the fallback.
    /// </summary>
    private static bool Flag(JsonElement element, string name, bool fallback) =>
        element.TryGetProperty(name, out var value)
            ? value.ValueKind switch
            {
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.String => bool.TryParse(value.GetString(), out var flag) ? flag : fallback,
                JsonValueKind.Number => value.TryGetInt64(out var number) ? number != 0 : fallback,
                _ => fallback
            }
            : fallback;

    /// <summary>
    /// Copies the "extra" object into a standalone JsonObject that outlives the parsed document; a
    /// missing or non-object value gives an empty one.
    /// </summary>
    private static JsonObject Extra(JsonElement element) =>
        element.TryGetProperty("extra", out var value) && value.ValueKind == JsonValueKind.Object
            ? JsonNode.Parse(value.GetRawText()) as JsonObject ?? new JsonObject()
            : new JsonObject();
}
