/*
 * Covers the friend workflow end to end against the shared server fixture. Each test connects two
 * peers, calls the HTTP API through per-token clients from server.NewApi, and reads events pushed
 * to a peer with NextAsync. Assertions check both the API's answers and what the other side is
 * pushed, such as request notices, opened chats and send failures. MakeFriendsAsync is the setup
 * helper other test classes reuse to turn two connected peers into friends before their own steps.
 * The "server" collection means these tests share one fixture and xUnit runs them one after
 * another.
 */
using DraviNia.Models;
using DraviNia.Utilities;
using Xunit;
using Peer = DraviNia.Tests.RealtimeTests.Peer;

namespace DraviNia.Tests;

/// <summary>Friends between two connected clients: search, requests, remark, delete, blacklist.</summary>
[Collection("server")]
public sealed class ContactTests(ChatServerFixture server)
{
    /// <summary>
    /// Passed as the cancellation argument of every API call here; no test cancels a call.
    /// </summary>
    private static readonly CancellationToken None = CancellationToken.None;

    /// <summary>
    /// Sends the request as one peer and accepts it as the other, using the Id returned by the
    /// send. The null-forgiving operator assumes the send returned a request record.
    /// </summary>
    internal static async Task MakeFriendsAsync(ChatServerFixture server, Peer from, Peer to)
    {
        var sent = await server.NewApi(from.Session.Token).SendFriendRequestAsync(to.Uid, "你好", None);
        await server.NewApi(to.Session.Token).AcceptFriendRequestAsync(sent!.Id, None);
    }

    [Fact]
    public async Task SearchRequestAndAcceptMakesBothFriendsAndOpensTheirChat()
    {
        await using var ann = await Peer.ConnectAsync(server);
        await using var ben = await Peer.ConnectAsync(server);
        var (annApi, benApi) = (server.NewApi(ann.Session.Token), server.NewApi(ben.Session.Token));
        string benPhone;
        // The phone is read straight from the server's shared state, under the same Gate lock the
        // server state exposes, so the read does not race the running server.
        lock (server.State.Gate) benPhone = server.State.Users[ben.Uid].Phone;

        // With default privacy settings an exact phone search returns exactly the one user.
        Assert.Equal(ben.Uid, Assert.Single(await annApi.SearchUsersAsync(benPhone, None)).UserId);
        // With phone search off, the phone finds nobody but the account name still does.
        await benApi.UpdatePrivacySettingsAsync(false, true, None);
        Assert.Empty(await annApi.SearchUsersAsync(benPhone, None));
        Assert.Single(await annApi.SearchUsersAsync(ben.Session.User.Username!, None));

        await annApi.SendFriendRequestAsync(ben.Uid, "我是安", None);
        // The recipient is pushed a notice whose event type is "request" and whose Body is the
        // greeting text.
        var notice = await ben.NextAsync<FriendRequestNotification>();
        Assert.Equal((ann.Uid, "request", "我是安"), (notice.FromId, notice.EventType, notice.Body));
        var request = Assert.Single(await benApi.GetFriendRequestsAsync(None));
        // The stored request is still pending and shows the sender's nickname as its DisplayName.
        Assert.Equal((ann.Uid, "我是安", true, ann.Nickname), (request.FromId, request.Content, request.IsPending, request.DisplayName));

        await benApi.AcceptFriendRequestAsync(request.Id, None);
        // Accepting also pushes a "system" message to the requester in the private conversation
        // whose id BuildPrivate derives from the two uids.
        var opened = await ann.NextAsync<ChatMessage>();
        Assert.Equal((ConvIdUtil.BuildPrivate(ann.Uid, ben.Uid), "system"), (opened.ConvId, opened.MessageType));
        Assert.Equal("accepted", (await ann.NextAsync<FriendRequestNotification>()).EventType);
        // Friendship is mutual: each side's friend list holds exactly the other.
        Assert.Equal(ben.Uid, Assert.Single(await annApi.GetFriendsAsync(None)).FriendId);
        Assert.Equal(ann.Uid, Assert.Single(await benApi.GetFriendsAsync(None)).FriendId);
        // A request can be handled only once; accepting it again throws with the server's
        // already-handled message.
        var again = await Assert.ThrowsAsync<InvalidOperationException>(() => benApi.AcceptFriendRequestAsync(request.Id, None));
        Assert.Equal("该好友申请已处理", again.Message);
    }

    [Fact]
    public async Task RejectedRequestLeavesBothStrangers()
    {
        await using var ann = await Peer.ConnectAsync(server);
        await using var ben = await Peer.ConnectAsync(server);
        var (annApi, benApi) = (server.NewApi(ann.Session.Token), server.NewApi(ben.Session.Token));

        // An empty greeting is accepted.
        var sent = await annApi.SendFriendRequestAsync(ben.Uid, "", None);
        await benApi.RejectFriendRequestAsync(sent!.Id, None);

        Assert.Equal("rejected", (await ann.NextAsync<FriendRequestNotification>()).EventType);
        // A rejected request stays in the recipient's list, with Status 2.
        Assert.Equal(2, Assert.Single(await benApi.GetFriendRequestsAsync(None)).Status);
        Assert.Empty(await annApi.GetFriendsAsync(None));
        Assert.False((await annApi.GetUserDetailAsync(ben.Uid, None))!.IsFriend);
    }

    [Fact]
    public async Task BlockStopsMessagesAndUnblockRestoresThem()
    {
        await using var ann = await Peer.ConnectAsync(server);
        await using var ben = await Peer.ConnectAsync(server);
        await MakeFriendsAsync(server, ann, ben);
        var annApi = server.NewApi(ann.Session.Token);

        await annApi.BlockUserAsync(ben.Uid, None);
        Assert.True((await annApi.GetUserDetailAsync(ben.Uid, None))!.IsBlocked);
        Assert.Equal(ben.Uid, Assert.Single(await annApi.GetBlacklistAsync(None)).UserId);
        // The message is built before sending so its MessageId can be matched against the failure
        // event.
        var refused = ben.Text(ann.Uid, "在吗");
        await ben.Client.SendMessageAsync(refused);
        // Blocking does not raise an error at send time; the sender is pushed a failure event for
        // that message id, saying it was sent but refused.
        var failure = await ben.NextAsync<RealtimeSendFailureEvent>();
        Assert.Equal((refused.MessageId, "消息已发出，但被对方拒收了"), (failure.MessageId, failure.SystemText));

        await annApi.UnblockUserAsync(ben.Uid, None);
        Assert.Empty(await annApi.GetBlacklistAsync(None));
        await ben.Client.SendMessageAsync(ben.Text(ann.Uid, "在吗"));
        // The filter skips the "system" message that the friendship's acceptance pushed to ann.
        Assert.Equal("在吗", (await ann.NextAsync<ChatMessage>(m => m.MessageType == "text")).TextContent);
    }

    [Fact]
    public async Task FriendCardShowsTheRemarkAndDeletingEndsTheChat()
    {
        await using var ann = await Peer.ConnectAsync(server);
        await using var ben = await Peer.ConnectAsync(server);
        await MakeFriendsAsync(server, ann, ben);
        var annApi = server.NewApi(ann.Session.Token);

        // The surrounding spaces are trimmed, so the card and the list both show the bare remark.
        await annApi.UpdateFriendRemarkAsync(ben.Uid, " 老本 ", None);
        var card = await annApi.GetUserDetailAsync(ben.Uid, None);
        Assert.Equal((ben.Session.User.Username, true, "老本"), (card!.Username, card.IsFriend, card.Remark));
        Assert.Equal("老本", Assert.Single(await annApi.GetFriendsAsync(None)).DisplayName);

        // Deleting removes only the deleter's side; the other then learns it from a refused message.
        await annApi.DeleteFriendAsync(ben.Uid, None);
        Assert.Empty(await annApi.GetFriendsAsync(None));
        await ben.Client.SendMessageAsync(ben.Text(ann.Uid, "还在吗"));
        var failure = await ben.NextAsync<RealtimeSendFailureEvent>();
        // ShouldSyncContacts is set so the sender's client knows its contact list is out of date.
        Assert.Equal(("你们还不是好友，请先发送好友申请", true), (failure.SystemText, failure.ShouldSyncContacts));
    }
}
