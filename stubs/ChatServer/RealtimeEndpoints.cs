using System.Net.WebSockets;
using System.Text.Json.Nodes;

namespace ChatServer;

/// <summary>
/// Chat server stand-in: the realtime socket /ws?token=&amp;platform=&amp;deviceId=. Frames are
/// {"type","data"}; the client sends MESSAGE, READ, RECALL, CALL_* and PING, and gets UNREAD_SYNC
/// on connect, the frames routed to it, and whatever other endpoints Push.
/// </summary>
public static class RealtimeEndpoints
{
    public static void MapRealtimeEndpoints(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();
        app.UseWebSockets();
        app.Map("/ws", async (HttpContext c) =>
        {
            long userId;
            lock (state.Gate)
            {
                if (!state.Tokens.TryGetValue(c.Request.Query["token"].ToString(), out userId)) userId = 0;
            }
            if (!c.WebSockets.IsWebSocketRequest || userId == 0)
            {
                c.Response.StatusCode = userId == 0 ? 401 : 400;
                return;
            }

            using var socket = await c.WebSockets.AcceptWebSocketAsync();
            var device = new DeviceSocket(socket, userId, c.Request.Query["deviceId"].ToString(), c.Request.Query["platform"].ToString());
            lock (state.Gate)
            {
                if (!state.Sockets.TryGetValue(userId, out var devices)) state.Sockets[userId] = devices = new();
                devices.Add(device);
                state.Push(userId, "UNREAD_SYNC", new { unreadByConversation = state.UnreadOf(userId) });
            }

            var pump = device.PumpAsync();
            try
            {
                var buffer = new byte[64 * 1024];
                using var frame = new MemoryStream();
                while (true)
                {
                    var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    frame.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    var json = JsonNode.Parse(frame.ToArray()) as JsonObject;
                    frame.SetLength(0);
                    lock (state.Gate) Handle(state, device, json?["type"]?.GetValue<string>() ?? "", json?["data"] as JsonObject ?? new JsonObject());
                }
            }
            catch (Exception) { /* dropped connection or bad frame: the device goes offline */ }
            finally
            {
                lock (state.Gate) state.Sockets[userId].Remove(device);
                device.Complete();
                try { await pump; } catch (Exception) { }
                if (socket.State is WebSocketState.Open or WebSocketState.CloseReceived)
                {
                    try { await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None); } catch (Exception) { }
                }
            }
        });
    }

    private static void Handle(ServerState state, DeviceSocket device, string type, JsonObject data)
    {
        var me = state.Users[device.UserId];
        switch (type.ToUpperInvariant())
        {
            case "PING":
                device.Send("{\"type\":\"PONG\"}"u8.ToArray());
                break;
            case "MESSAGE":
                Deliver(state, me, data);
                break;
            case "READ":
                var ids = (data["messageIds"] as JsonArray ?? new()).Select(id => id?.ToString()).ToHashSet();
                var convId = Long(data, "convId");
                if (!state.Messages.TryGetValue(convId, out var read)) break;
                // The newest message named means "read up to here": every earlier one is read as well.
                var newlyRead = read.Take(read.FindLastIndex(m => ids.Contains(m.MsgId)) + 1).Where(m => m.FromUid != me.UserId && state.IsMember(m, me.UserId) && m.ReadBy.Add(me.UserId));
                foreach (var bySender in newlyRead.GroupBy(m => m.FromUid).ToList())
                    state.Push(bySender.Key, "MESSAGE_READ", new { convId, readerId = me.UserId, messageIds = bySender.Select(m => m.MsgId).ToArray() });
                break;
            case "RECALL":
                Recall(state, me, Long(data, "convId"), data["messageId"]?.ToString() ?? "");
                break;
            case var call when call.StartsWith("CALL_", StringComparison.Ordinal):
                RelayCall(state, device, call, data);
                break;
        }
    }

    /// <summary>
    /// Stores the message and sends it to the receivers (status "received") and back to all the
    /// sender's devices (status "sent", the ack). The server sets sender, time and conversation.
    /// </summary>
    private static void Deliver(ServerState state, User me, JsonObject data)
    {
        var msgId = data["msgId"]?.ToString() ?? "";
        var toUid = Long(data, "toUid");
        var isGroup = data["isGroup"]?.GetValueKind() == System.Text.Json.JsonValueKind.True;
        string? refusal;
        if (isGroup)
            refusal = state.GroupMembers.TryGetValue(toUid, out var members) && members.Contains(me.UserId) ? state.GroupMuteRefusal(toUid, me.UserId) : "你已不在该群聊中";
        else if (!state.Users.ContainsKey(toUid))
            refusal = "对方账号不存在";
        else
            refusal = state.RefusePrivateMessage?.Invoke(me.UserId, toUid);
        if (refusal is not null)
        {
            state.Push(me.UserId, "SEND_FAILED", new { messageId = msgId, actorUid = toUid, reason = "refused", systemText = refusal, shouldSyncContacts = !isGroup });
            return;
        }

        var message = new StoredMessage
        {
            ConvId = isGroup ? toUid : ServerState.PrivateConvId(me.UserId, toUid), MsgId = msgId, FromUid = me.UserId, ToUid = toUid,
            IsGroup = isGroup, Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Wire = (JsonObject)data.DeepClone()
        };
        message.Wire.Remove("status");
        message.Wire["convId"] = message.ConvId;
        message.Wire["fromUid"] = me.UserId;
        message.Wire["senderName"] = me.Nickname;
        message.Wire["timestamp"] = message.Timestamp;
        message.Wire["isGroup"] = isGroup;
        if (!state.Messages.TryGetValue(message.ConvId, out var list)) state.Messages[message.ConvId] = list = new();
        list.Add(message);

        var receivers = isGroup ? state.GroupMembers[toUid].Where(uid => uid != me.UserId).ToList() : [toUid];
        foreach (var uid in receivers) state.Push(uid, "MESSAGE", WithStatus(message.Wire, "received"));
        state.Push(me.UserId, "MESSAGE", WithStatus(message.Wire, "sent"));
    }

    /// <summary>Only the sender may recall, and only within 5 minutes; everyone in the conversation hears of it.</summary>
    private static void Recall(ServerState state, User me, long convId, string messageId)
    {
        var message = state.Messages.GetValueOrDefault(convId)?.FirstOrDefault(m => m.MsgId == messageId);
        var refusal = message is null || message.FromUid != me.UserId ? "只能撤回自己发送的消息"
            : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - message.Timestamp > ServerState.RecallWindowMs ? "超过5分钟的消息不能撤回"
            : null;
        if (refusal is not null)
        {
            state.Push(me.UserId, "SEND_FAILED", new { messageId, actorUid = me.UserId, reason = "recall_refused", systemText = refusal });
            return;
        }

        message!.Recalled = true;
        var notice = new
        {
            convId, messageId, actorUid = me.UserId, actorName = me.Nickname, isGroup = message.IsGroup,
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };
        var members = message.IsGroup ? state.GroupMembers.GetValueOrDefault(convId) ?? [] : [message.FromUid, message.ToUid];
        foreach (var uid in members) state.Push(uid, "MESSAGE_RECALL", notice);
    }

    /// <summary>
    /// Call signalling: an invite goes to every device of the callee and is answered with
    /// CALL_INVITE_ACK, or with CALL_REJECT reason "offline" when the callee has none; an accept
    /// is passed on and starts the call on both sides with each side's token (CALL_START); the
    /// rest go to the other party and end the call.
    /// </summary>
    private static void RelayCall(ServerState state, DeviceSocket device, string type, JsonObject data)
    {
        var me = state.Users[device.UserId];
        var callId = data["callId"]?.ToString() ?? "";
        data["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        if (type == "CALL_INVITE")
        {
            var calleeUid = Long(data, "toUid");
            data["fromUid"] = me.UserId;
            data["fromDeviceId"] = device.DeviceId;
            if (state.Push(calleeUid, type, data))
            {
                state.Calls[callId] = new CallSession(callId, me.UserId, calleeUid, data);
                state.Push(me.UserId, "CALL_INVITE_ACK", new { callId, toUid = calleeUid, calleeUid });
            }
            else
            {
                state.Push(me.UserId, "CALL_REJECT", new { callId, reason = "offline", byUid = calleeUid });
            }
            return;
        }

        if (!state.Calls.TryGetValue(callId, out var call))
        {
            // A cancel names its callee, so it still reaches a call the server no longer tracks.
            if (type == "CALL_CANCEL") state.Push(Long(data, "toUid"), type, data);
            return;
        }

        var peerUid = call.CallerUid == me.UserId ? call.CalleeUid : call.CallerUid;
        data["byUid"] = me.UserId;
        if (type != "CALL_ACCEPT")
        {
            state.Calls.Remove(callId);
            state.Push(peerUid, type, data);
            return;
        }

        state.Push(call.CallerUid, type, data);
        string Token(string key) => call.Invite[key]?.ToString() ?? "";
        object Start(long peer, string token, string peerToken, string peerNick) => new
        {
            callId, appId = Token("appId"), channelId = Token("channelId"), mediaType = Token("mediaType"),
            token, tokenSelf = token, tokenPeer = peerToken, callerToken = Token("callerToken"), calleeToken = Token("calleeToken"),
            callerUid = call.CallerUid, calleeUid = call.CalleeUid, peerUid = peer, peerNick,
            answeredDeviceId = device.DeviceId, answeredPlatform = device.Platform, timestamp = data["timestamp"]!.GetValue<long>()
        };
        var calleeToken = Token("calleeToken") is { Length: > 0 } t ? t : Token("token");
        state.Push(call.CallerUid, "CALL_START", Start(call.CalleeUid, Token("callerToken"), calleeToken, me.Nickname));
        state.Push(call.CalleeUid, "CALL_START", Start(call.CallerUid, calleeToken, Token("callerToken"), state.Users[call.CallerUid].Nickname));
    }

    private static JsonObject WithStatus(JsonObject wire, string status)
    {
        var copy = (JsonObject)wire.DeepClone();
        copy["status"] = status;
        return copy;
    }

    private static long Long(JsonObject data, string key) => long.TryParse(data[key]?.ToString(), out var value) ? value : 0;
}
