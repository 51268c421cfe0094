/*
 * Walks one group through creation, invitation, removal, role changes, notice edits and muting.
 * The owner and three friends are each connected as Peer clients, and the HTTP API is called per
 * token. Each permission rule is checked from both sides: the refused call with the server's
 * message, and the allowed call with the event pushed to the member it affects. The invite step
 * goes through InviteGroupMembersViewModel over the owner's shell, so the view model's friend
 * filtering is tested against real members.
 */
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.ViewModels;
using Xunit;
using Peer = DraviNia.Tests.RealtimeTests.Peer;

namespace DraviNia.Tests;

/// <summary>A group of an owner and three friends, each connected: create, invite, remove, roles, notice.</summary>
[Collection("server")]
public sealed class GroupTests(ChatServerFixture server)
{
    private static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public async Task OwnerCreatesInvitesAndManagesTheGroup()
    {
        await using var owner = await Peer.ConnectAsync(server);
        await using var amy = await Peer.ConnectAsync(server);
        await using var bob = await Peer.ConnectAsync(server);
        await using var cat = await Peer.ConnectAsync(server);
        foreach (var friend in new[] { amy, bob, cat }) await ContactTests.MakeFriendsAsync(server, owner, friend);
        var (ownerApi, amyApi, bobApi, catApi) = (server.NewApi(owner.Session.Token), server.NewApi(amy.Session.Token),
            server.NewApi(bob.Session.Token), server.NewApi(cat.Session.Token));

        // The group is created with an empty name and two invitees, so the count of 3 includes the
        // owner.
        var group = await ownerApi.CreateGroupAsync("", [amy.Uid, bob.Uid], None);
        var groupId = group!.EffectiveGroupId;
        Assert.Equal((owner.Uid, 3), (group.OwnerId, group.MemberCount));
        Assert.Equal("created", (await amy.NextAsync<GroupSystemEvent>()).EventName);
        Assert.Equal(groupId, Assert.Single(await amyApi.GetGroupsAsync(None)).EffectiveGroupId);
        // Unnamed, the group is named after its first members; its chat opens with the creation notice.
        Assert.Equal($"{owner.Nickname}、{amy.Nickname}、{bob.Nickname}", group.Name);
        Assert.Equal(group.Name, Assert.Single(await amyApi.GetConversationsAsync(None), item => item.IsGroup).Name);

        // The invite dialog offers only friends not yet in the group.
        using var ownerShell = server.NewShell(owner.Session);
        // The dialog is given the group's current members, so of the owner's three friends only
        // cat remains to be offered.
        var invite = new InviteGroupMembersViewModel(ownerShell, groupId, await ownerApi.GetGroupMembersAsync(groupId, None));
        await invite.LoadFriendsAsync();
        invite.ToggleFriend(Assert.Single(invite.Friends));
        Assert.Equal(cat.Uid, invite.Friends[0].FriendId);
        Assert.True(await invite.SubmitAsync());
        Assert.Equal("member_joined", (await cat.NextAsync<GroupSystemEvent>()).EventName);
        Assert.Equal(4, (await catApi.GetGroupMembersAsync(groupId, None)).Count);

        // A plain member may not remove anyone; an admin removes plain members but not the owner.
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => amyApi.RemoveGroupMembersAsync(groupId, [bob.Uid], None));
        Assert.Equal("只有群主或管理员可以移除成员", refused.Message);
        // Role 1 makes amy an admin, which the next removals need.
        await ownerApi.SetGroupMemberRoleAsync(groupId, amy.Uid, 1, None);
        refused = await Assert.ThrowsAsync<InvalidOperationException>(() => amyApi.RemoveGroupMembersAsync(groupId, [owner.Uid], None));
        Assert.Equal("你没有权限移除该成员", refused.Message);
        await amyApi.RemoveGroupMembersAsync(groupId, [bob.Uid], None);
        // The removal event names the admin who acted in Extra["actorUid"].
        Assert.Equal(amy.Uid, (long)(await bob.NextAsync<GroupSystemEvent>(e => e.EventName == "member_removed")).Extra["actorUid"]!);
        // The third argument marks the message as a group message for that group.
        var denied = bob.Text(groupId, "我还在吗", groupId);
        await bob.Client.SendMessageAsync(denied);
        // A removed member's send is refused by the server with a failure event, not an exception.
        Assert.Equal("你已不在该群聊中", (await bob.NextAsync<RealtimeSendFailureEvent>()).SystemText);

        await amyApi.UpdateGroupAsync(groupId, null, "周五聚餐", null, null, None);
        var updated = await cat.NextAsync<GroupSystemEvent>(e => e.EventName == "updated");
        Assert.Equal("周五聚餐", (string?)updated.Extra["notice"]);
        Assert.Equal("周五聚餐", (await catApi.GetGroupDetailAsync(groupId, None))!.Notice);
        // A plain member may not rename the group, even though an admin could update the notice.
        refused = await Assert.ThrowsAsync<InvalidOperationException>(() => catApi.UpdateGroupAsync(groupId, "改名", null, null, null, None));
        Assert.Equal("只有群主或管理员可以修改群资料", refused.Message);

        // A muted member's messages are refused until the mute is lifted.
        await amyApi.MuteGroupMemberAsync(groupId, cat.Uid, DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeMilliseconds(), None);
        await cat.Client.SendMessageAsync(cat.Text(groupId, "说话", groupId));
        Assert.Equal("你已被禁言", (await cat.NextAsync<RealtimeSendFailureEvent>()).SystemText);
        // Passing 0 lifts the mute.
        await amyApi.MuteGroupMemberAsync(groupId, cat.Uid, 0, None);
        await cat.Client.SendMessageAsync(cat.Text(groupId, "说话", groupId));
        Assert.Equal("说话", (await owner.NextAsync<ChatMessage>(m => m.MessageType == "text")).TextContent);
    }
}
