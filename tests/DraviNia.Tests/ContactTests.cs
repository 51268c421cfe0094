using DraviNia.Models;
using DraviNia.Services;
using Xunit;

namespace DraviNia.Tests;

/// <summary>Friends between two clients: search, requests, remark, delete, blacklist.</summary>
[Collection("server")]
public sealed class ContactTests(ChatServerFixture server)
{
    private static readonly CancellationToken None = CancellationToken.None;

    /// <summary>A newly registered user and an API client signed in as them.</summary>
    internal static async Task<(UserInfo User, PelnorioApiClient Api, string Phone)> SignUpAsync(ChatServerFixture server, string name)
    {
        var phone = ChatServerFixture.NewPhone();
        var session = await server.RegisterAsync(name + phone[^6..], phone);
        return (session.User, server.NewApi(session.Token), phone);
    }

    internal static async Task MakeFriendsAsync(PelnorioApiClient from, PelnorioApiClient to, long toId)
    {
        var sent = await from.SendFriendRequestAsync(toId, "你好", None);
        await to.AcceptFriendRequestAsync(sent!.Id, None);
    }

    [Fact]
    public async Task SearchRequestAndAcceptMakesBothFriends()
    {
        var (ann, annApi, _) = await SignUpAsync(server, "ann");
        var (ben, benApi, benPhone) = await SignUpAsync(server, "ben");

        var found = Assert.Single(await annApi.SearchUsersAsync(benPhone, None));
        Assert.Equal(ben.UserId, found.UserId);
        // With phone search off, the phone finds nobody but the account name still does.
        await benApi.UpdatePrivacySettingsAsync(false, true, None);
        Assert.Empty(await annApi.SearchUsersAsync(benPhone, None));
        Assert.Single(await annApi.SearchUsersAsync(ben.Username!, None));

        await annApi.SendFriendRequestAsync(ben.UserId, "我是安", None);
        var request = Assert.Single(await benApi.GetFriendRequestsAsync(None));
        Assert.Equal((ann.UserId, "我是安", true), (request.FromId, request.Content, request.IsPending));
        Assert.Equal(ann.Nickname, request.DisplayName);

        await benApi.AcceptFriendRequestAsync(request.Id, None);
        Assert.Equal(ben.UserId, Assert.Single(await annApi.GetFriendsAsync(None)).FriendId);
        Assert.Equal(ann.UserId, Assert.Single(await benApi.GetFriendsAsync(None)).FriendId);
        Assert.Equal(1, Assert.Single(await benApi.GetFriendRequestsAsync(None)).Status);
        var again = await Assert.ThrowsAsync<InvalidOperationException>(() => benApi.AcceptFriendRequestAsync(request.Id, None));
        Assert.Equal("该好友申请已处理", again.Message);
        var twice = await Assert.ThrowsAsync<InvalidOperationException>(() => annApi.SendFriendRequestAsync(ben.UserId, "", None));
        Assert.Equal("对方已经是你的好友", twice.Message);
    }

    [Fact]
    public async Task RejectedRequestLeavesBothStrangers()
    {
        var (_, annApi, _) = await SignUpAsync(server, "ann");
        var (ben, benApi, _) = await SignUpAsync(server, "ben");

        await annApi.SendFriendRequestAsync(ben.UserId, "", None);
        var request = Assert.Single(await benApi.GetFriendRequestsAsync(None));
        await benApi.RejectFriendRequestAsync(request.Id, None);

        Assert.Equal(2, Assert.Single(await benApi.GetFriendRequestsAsync(None)).Status);
        Assert.Empty(await annApi.GetFriendsAsync(None));
        Assert.False((await annApi.GetUserDetailAsync(ben.UserId, None))!.IsFriend);
    }

    [Fact]
    public async Task FriendCardShowsRemarkBlacklistAndDeletion()
    {
        var (ann, annApi, _) = await SignUpAsync(server, "ann");
        var (ben, benApi, _) = await SignUpAsync(server, "ben");
        await MakeFriendsAsync(annApi, benApi, ben.UserId);

        await annApi.UpdateFriendRemarkAsync(ben.UserId, " 老本 ", None);
        var card = await annApi.GetUserDetailAsync(ben.UserId, None);
        Assert.Equal((ben.Username, true, "老本"), (card!.Username, card.IsFriend, card.Remark));
        Assert.Equal("老本", Assert.Single(await annApi.GetFriendsAsync(None)).DisplayName);

        await annApi.BlockUserAsync(ben.UserId, None);
        Assert.True((await annApi.GetUserDetailAsync(ben.UserId, None))!.IsBlocked);
        Assert.Equal(ben.UserId, Assert.Single(await annApi.GetBlacklistAsync(None)).UserId);
        await annApi.UnblockUserAsync(ben.UserId, None);
        Assert.Empty(await annApi.GetBlacklistAsync(None));

        // Deleting removes only the deleter's side.
        await annApi.DeleteFriendAsync(ben.UserId, None);
        Assert.Empty(await annApi.GetFriendsAsync(None));
        Assert.Equal(ann.UserId, Assert.Single(await benApi.GetFriendsAsync(None)).FriendId);
    }
}
