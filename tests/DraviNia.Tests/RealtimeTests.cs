/*
 * Drives RealtimeClient against the fixture's chat server over its socket endpoint, and each test
 * registers fresh users so tests sharing the server do not see each other's traffic. Peer wraps
 * one registered user and one connected client, and funnels every client event into a single
 * queue; tests then pull the next event of the expected type with NextAsync. Server state is read
 * and changed directly under State.Gate to push frames, set group membership, backdate a message
 * or abort sockets. The cases cover messages with ack, read and recall, group delivery,
 * server-pushed notices, call signalling and reconnection.
 */
using System.Text.Json.Nodes;
using System.Threading.Channels;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;
using Xunit;

namespace DraviNia.Tests;

/// <summary>RealtimeClient against the stand-in's /ws: each frame kind, in both directions, and reconnecting.</summary>
[Collection("server")]
public sealed class RealtimeTests(ChatServerFixture server)
{
    /// <summary>A registered user with a connected RealtimeClient; every event it raises lands in one queue.</summary>
    internal sealed class Peer : IAsyncDisposable
    {
        /// <summary>
        /// The channel is unbounded, so writing from event handlers does not wait, and all event
        /// kinds share the one queue in arrival order.
        /// </summary>
        private readonly Channel<object> _events = Channel.CreateUnbounded<object>();
        public required AuthenticatedSession Session { get; init; }
        public required RealtimeClient Client { get; init; }
        public long Uid => Session.User.UserId;
        public string Nickname => Session.User.DisplayName;

        public static async Task<Peer> ConnectAsync(ChatServerFixture server)
        {
            // Each username gets a random ten-hex-digit suffix, so each peer is a new account on
            // the shared server.
            var peer = new Peer
            {
                Session = await server.RegisterAsync("rt" + Guid.NewGuid().ToString("N")[..10], ChatServerFixture.NewPhone()),
                Client = new RealtimeClient(new ClientEndpointService(server.EndpointCachePath))
            };
            var client = peer.Client;
            // All handlers are attached before connecting, so no early event is lost;
            // ConnectionChanged is wrapped because it carries a bool.
            client.ConnectionChanged += up => peer.Add(up);
            client.MessageReceived += peer.Add;
            client.MessageRead += peer.Add;
            client.MessageRecalled += peer.Add;
            client.UnreadSynced += peer.Add;
            client.ConversationEventReceived += peer.Add;
            client.GroupEventReceived += peer.Add;
            client.FriendRequestReceived += peer.Add;
            client.SendFailed += peer.Add;
            client.CallSignalReceived += peer.Add;
            client.ClearLocalChatRequested += peer.Add;
            client.SystemNoticeReceived += peer.Add;
            await client.ConnectAsync(peer.Session.Token, CancellationToken.None);
            // The test expects the server to send an unread sync right after the connection opens;
            // waiting for it here means each test starts after that first frame has been taken off
            // the queue.
            await peer.NextAsync<ConversationUnreadSyncEvent>();
            return peer;
        }

        /// <summary>
        /// On an unbounded channel, TryWrite succeeds as long as the writer is open, and this
        /// channel is never completed.
        /// </summary>
        private void Add(object item) => _events.Writer.TryWrite(item);

        /// <summary>The next event of type T that matches, skipping others; fails after 5 seconds.</summary>
        public async Task<T> NextAsync<T>(Func<T, bool>? match = null)
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            while (true)
            {
                // Events that do not match are read and thrown away, so a later NextAsync cannot
                // see them. On timeout, ReadAsync throws OperationCanceledException and the test
                // fails.
                if (await _events.Reader.ReadAsync(timeout.Token) is T item && (match is null || match(item))) return item;
            }
        }

        /// <summary>
        /// Builds an outgoing text the way the client would. It uses a private ConvId from both
        /// uids unless one is given, a generated message id, the text as both Content and the
        /// payload's content field, and the status sending.
        /// </summary>
        public ChatMessage Text(long toUid, string text, long? convId = null) => new()
        {
            ConvId = convId ?? ConvIdUtil.BuildPrivate(Uid, toUid), MessageId = MessageIdGenerator.Generate(Uid), FromUid = Uid,
            ToUid = toUid, MessageType = "text", Content = text, PayloadJson = new JsonObject { ["content"] = text }.ToJsonString(),
            Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Status = "sending", IsMine = true
        };

        /// <summary>
        /// The ValueTask wraps the Task from DisconnectAsync, so await using disconnects each peer
        /// when a test ends.
        /// </summary>
        public ValueTask DisposeAsync() => new(Client.DisconnectAsync());
    }

    [Fact]
    public async Task Message_is_delivered_acked_read_and_recalled_by_its_sender_within_five_minutes()
    {
        await using var a = await Peer.ConnectAsync(server);
        await using var b = await Peer.ConnectAsync(server);

        // b receives the message as received and not its own, while a gets the same message back
        // as the server's ack, with status sent.
        await a.Client.SendMessageAsync(a.Text(b.Uid, "你好"));
        var got = await b.NextAsync<ChatMessage>();
        var ack = await a.NextAsync<ChatMessage>();
        Assert.Equal(("你好", a.Uid, "received", false, a.Nickname), (got.TextContent, got.FromUid, got.Status, got.IsMine, got.SenderLabel));
        Assert.Equal((got.MessageId, got.ConvId, "sent", true), (ack.MessageId, ack.ConvId, ack.Status, ack.IsMine));

        // The read report reaches the sender with the reader's uid and exactly the message ids
        // that were sent.
        await b.Client.SendReadAsync(got.ConvId, [got.MessageId]);
        var read = await a.NextAsync<MessageReadEvent>();
        Assert.Equal((got.ConvId, b.Uid, got.MessageId), (read.ConvId, read.ReaderId, Assert.Single(read.MessageIds)));

        // Only the sender may recall. b's attempt comes back as a send failure, while a's attempt
        // reaches b with a system text built from a's nickname.
        await b.Client.SendRecallAsync(got.ConvId, got.MessageId);
        Assert.Equal("只能撤回自己发送的消息", (await b.NextAsync<RealtimeSendFailureEvent>()).SystemText);
        await a.Client.SendRecallAsync(got.ConvId, got.MessageId);
        var recall = await b.NextAsync<MessageRecallEvent>();
        Assert.Equal((got.MessageId, a.Uid, $"{a.Nickname} 撤回了一条消息"), (recall.MessageId, recall.ActorUid, recall.Content));

        await a.Client.SendMessageAsync(a.Text(b.Uid, "旧消息"));
        var old = await a.NextAsync<ChatMessage>();
        // Moves the stored message 6 × 60 × 1000 = 360000 ms into the past, one minute past the
        // five-minute limit, so the next recall is refused with that message's id.
        lock (server.State.Gate) server.State.Messages[old.ConvId].Single(m => m.MsgId == old.MessageId).Timestamp -= 6 * 60 * 1000;
        await a.Client.SendRecallAsync(old.ConvId, old.MessageId);
        var refused = await a.NextAsync<RealtimeSendFailureEvent>();
        Assert.Equal((old.MessageId, "超过5分钟的消息不能撤回"), (refused.MessageId, refused.SystemText));
    }

    [Fact]
    public async Task Group_message_reaches_members_and_a_non_member_gets_send_failed()
    {
        await using var a = await Peer.ConnectAsync(server);
        await using var b = await Peer.ConnectAsync(server);
        await using var outsider = await Peer.ConnectAsync(server);
        // The group id is random, and membership is written straight into server state; no group
        // is created through the API.
        var groupId = Random.Shared.NextInt64(1, 1_000_000);
        lock (server.State.Gate) server.State.GroupMembers[groupId] = [a.Uid, b.Uid];

        await a.Client.SendMessageAsync(a.Text(groupId, "大家好", groupId));
        var got = await b.NextAsync<ChatMessage>();
        // For a group message, both ConvId and ToUid are the group id.
        Assert.Equal((groupId, groupId, "大家好"), (got.ConvId, got.ToUid, got.TextContent));

        var denied = outsider.Text(groupId, "我也来", groupId);
        await outsider.Client.SendMessageAsync(denied);
        var failure = await outsider.NextAsync<RealtimeSendFailureEvent>();
        // The outsider is refused with the id of its own message, and the failure does not ask for
        // a contact sync.
        Assert.Equal((denied.MessageId, "你已不在该群聊中", false), (failure.MessageId, failure.SystemText, failure.ShouldSyncContacts));
    }

    [Fact]
    public async Task Frames_pushed_by_server_endpoints_arrive_as_their_models()
    {
        await using var b = await Peer.ConnectAsync(server);
        // All five frames are pushed under one lock, in the same order they are read below.
        // Because NextAsync throws away what does not match, reading them in another order could
        // drop one.
        lock (server.State.Gate)
        {
            var s = server.State;
            s.Push(b.Uid, "FRIEND_REQUEST", new { requestId = 5, fromId = "42", toId = b.Uid, eventType = "request", displayName = "", content = "", extra = new { source = "search" } });
            s.Push(b.Uid, "GROUP_EVENT", new { groupId = 9, eventName = "member_joined", extra = new { userId = 42 }, timestamp = 1 });
            s.Push(b.Uid, "CONVERSATION_EVENT", new { convId = 3, eventName = "guest_chat_ended", guestUid = 900001, isGroup = "false", content = "访客已离开" });
            s.Push(b.Uid, "SYSTEM_NOTICE", new { convId = 999999, msgId = "n1", msgType = "system", payload = new { title = "维护", content = "见 example.com/notice" } });
            s.Push(b.Uid, "CLEAR_LOCAL_CHAT", new { commandId = "c1", clearMediaCache = false, reason = "管理员清理" });
        }

        var friend = await b.NextAsync<FriendRequestNotification>();
        // The string fromId is read as a number, and the title and body come from fixed wording
        // rather than the empty fields sent.
        Assert.Equal((5L, 42L, "新的朋友", "请求添加你为好友", "search"), (friend.RequestId, friend.FromId, friend.Title, friend.Body, (string?)friend.Extra["source"]));
        var group = await b.NextAsync<GroupSystemEvent>();
        Assert.Equal((9L, "member_joined", 42), (group.GroupId, group.EventName, (int)group.Extra["userId"]!));
        var conversation = await b.NextAsync<ConversationSystemEvent>();
        // The string isGroup is read as a boolean.
        Assert.Equal((3L, 900001L, false, "访客已离开"), (conversation.ConvId, conversation.GuestUid, conversation.IsGroup, conversation.Content));
        var notice = await b.NextAsync<SystemNotificationItem>();
        // The link in the notice text, sent without a scheme, comes back with https added.
        Assert.Equal(("维护", "https://example.com/notice"), (notice.Title, notice.FirstLink));
        var clear = await b.NextAsync<ClearLocalChatCommand>();
        // ClearMessages and Scope were not in the frame, and the test expects them to default to
        // true and all.
        Assert.Equal(("c1", true, false, "all"), (clear.CommandId, clear.ClearMessages, clear.ClearMediaCache, clear.Scope));
    }

    [Fact]
    public async Task Call_is_invited_acked_started_on_both_sides_and_hung_up_or_refused_when_callee_is_offline()
    {
        await using var a = await Peer.ConnectAsync(server);
        await using var b = await Peer.ConnectAsync(server);

        // The invite carries both media tokens. b gets it with video media, and a gets an invite
        // ack for the same call id.
        await a.Client.SendCallSignalAsync("CALL_INVITE", new { callId = "k1", fromUid = a.Uid, toUid = b.Uid, appId = "app", channelId = "ch", callerToken = "tA", calleeToken = "tB", mediaType = "video" });
        var invite = await b.NextAsync<CallSignalEvent>();
        Assert.Equal(("CALL_INVITE", a.Uid, CallMediaType.Video), (invite.Type, invite.Data.FromUid, invite.Data.EffectiveMediaType));
        var ack = await a.NextAsync<CallSignalEvent>();
        Assert.Equal(("CALL_INVITE_ACK", "k1"), (ack.Type, ack.Data.CallId));

        await b.Client.SendCallSignalAsync("CALL_ACCEPT", new { callId = "k1", channelId = "ch", deviceId = DeviceIdentity.GetDeviceId() });
        Assert.Equal("CALL_ACCEPT", (await a.NextAsync<CallSignalEvent>()).Type);
        // After the accept, each side gets a CALL_START meant for it: the caller's token and peer
        // for a, and the callee's token and the answering device id for b. The filter skips any
        // other signal that comes first.
        var startA = (await a.NextAsync<CallSignalEvent>(s => s.Type == "CALL_START")).Data;
        var startB = (await b.NextAsync<CallSignalEvent>(s => s.Type == "CALL_START")).Data;
        Assert.Equal(("tA", b.Uid, "ch"), (startA.Token, startA.PeerUid, startA.ChannelId));
        Assert.Equal(("tB", a.Uid, DeviceIdentity.GetDeviceId()), (startB.Token, startB.PeerUid, startB.AnsweredDeviceId));

        await b.Client.SendCallSignalAsync("CALL_HANGUP", new { callId = "k1", channelId = "ch" });
        var hangup = await a.NextAsync<CallSignalEvent>();
        // The hangup reaches a with b recorded as the one who hung up.
        Assert.Equal(("CALL_HANGUP", b.Uid), (hangup.Type, hangup.Data.ByUid));

        // This user is registered but never connects, and inviting them is answered with a reject
        // whose reason is offline.
        var offline = await server.RegisterAsync("rt" + Guid.NewGuid().ToString("N")[..10], ChatServerFixture.NewPhone());
        await a.Client.SendCallSignalAsync("CALL_INVITE", new { callId = "k2", toUid = offline.User.UserId });
        var reject = await a.NextAsync<CallSignalEvent>();
        Assert.Equal(("CALL_REJECT", "offline", "k2"), (reject.Type, reject.Data.Reason, reject.Data.CallId));
    }

    [Fact]
    public async Task Dropped_socket_reconnects_and_syncs_unread_counts()
    {
        await using var a = await Peer.ConnectAsync(server);
        await using var b = await Peer.ConnectAsync(server);
        await a.Client.SendMessageAsync(a.Text(b.Uid, "一"));
        await a.Client.SendMessageAsync(a.Text(b.Uid, "二"));
        var convId = (await b.NextAsync<ChatMessage>()).ConvId;
        // Both messages must be taken off b's queue before the drop, so that the next ChatMessage
        // read is the third one.
        await b.NextAsync<ChatMessage>();

        // Aborting every server-side socket of b's devices drops the connection without the client
        // asking to close.
        lock (server.State.Gate) server.State.Sockets[b.Uid].ForEach(device => device.Socket.Abort());
        // ConnectionChanged is expected to report down and then up, followed by an unread sync
        // that shows both earlier messages as unread in that conversation.
        Assert.False(await b.NextAsync<bool>());
        Assert.True(await b.NextAsync<bool>());
        Assert.Equal(2, (await b.NextAsync<ConversationUnreadSyncEvent>()).UnreadByConversation[convId]);
        // After reconnecting, live delivery works again, and DisconnectAsync leaves the client
        // reporting not connected.
        Assert.True(b.Client.IsConnected);

        await a.Client.SendMessageAsync(a.Text(b.Uid, "三"));
        Assert.Equal("三", (await b.NextAsync<ChatMessage>()).TextContent);
        await b.Client.DisconnectAsync();
        Assert.False(b.Client.IsConnected);
    }
}
