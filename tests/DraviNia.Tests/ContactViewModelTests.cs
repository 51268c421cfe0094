/*
 * Drives the desktop view models for adding friends, handling requests, the friend card, the
 * blacklist, and group creation and management, each over a ShellViewModel from server.NewShell.
 * The other users are connected Peer clients, so a test can check a view model's own state and
 * also the events the server pushes to the other side. Some steps reach into the shell's private
 * notification service by reflection to read the taskbar badge. The tests run in the shared
 * "server" collection, one after another, against one fixture.
 */
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.ViewModels;
using Xunit;
using Peer = DraviNia.Tests.RealtimeTests.Peer;

namespace DraviNia.Tests;

/// <summary>
/// The contact and group dialogs' view models over a ShellViewModel built as MainWindow builds it,
/// with the other users as connected clients.
/// </summary>
[Collection("server")]
public sealed class ContactViewModelTests(ChatServerFixture server)
{
    /// <summary>
    /// Builds a shell for the peer's session. Tests dispose each shell with using, and only the
    /// shells that must receive pushes are started.
    /// </summary>
    private ShellViewModel Shell(Peer peer) => server.NewShell(peer.Session);

    [Fact]
    public async Task AddFriendThenAcceptOrRejectInTheRequestList()
    {
        await using var ann = await Peer.ConnectAsync(server);
        await using var ben = await Peer.ConnectAsync(server);
        await using var cid = await Peer.ConnectAsync(server);
        using var annShell = Shell(ann);
        using var benShell = Shell(ben);
        // Only ben's shell is started and waited on until it is connected, because it is the only
        // shell that has to receive the pushed requests. The senders' shells only call the API.
        await benShell.StartAsync();
        await ChatServerFixture.Until(() => benShell.IsConnected);

        // Two senders give the list one request to accept and one to reject.
        foreach (var from in new[] { ann, cid })
        {
            using var sender = Shell(from);
            // A search by exact username selects the match by itself, so the request can be sent
            // without picking a row.
            var add = new AddFriendViewModel(sender) { Keyword = ben.Session.User.Username! };
            await add.SearchAsync();
            Assert.Equal(ben.Uid, add.SelectedUser?.UserId);
            Assert.True(await add.SendSelectedAsync());
        }

        // A friend request turns the taskbar badge red until the 新的朋友 list is opened.
        var notifications = (DesktopNotificationService)typeof(ShellViewModel).GetField("_notifications", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(benShell)!;
        // Until polls, because the badge changes only after the pushed request reaches ben's
        // started shell.
        await ChatServerFixture.Until(() => notifications.BadgeMode == TaskbarBadgeMode.Red);
        using var requests = new FriendRequestsViewModel(benShell);
        await requests.LoadAsync();
        // Loading the request list clears the badge.
        Assert.Equal(TaskbarBadgeMode.None, notifications.BadgeMode);
        Assert.Equal("共 2 条申请，待处理 2 条", requests.CountLabel);
        var fromAnn = requests.FilteredRequests.Single(item => item.FromId == ann.Uid);
        await requests.AcceptCommand.ExecuteAsync(fromAnn);
        await requests.RejectCommand.ExecuteAsync(requests.FilteredRequests.Single(item => item.FromId == cid.Uid));

        // After acceptance the row's Status becomes 1 and AcceptCommand is disabled for it.
        Assert.Equal((1, false), (fromAnn.Status, requests.AcceptCommand.CanExecute(fromAnn)));
        // Ben's shell Contacts already holds ann with no reload, while ann's list is read through
        // LoadFriendsAsync.
        Assert.Equal(ann.Uid, Assert.Single(benShell.Contacts).FriendId);
        Assert.Equal(ben.Uid, Assert.Single(await annShell.LoadFriendsAsync()).FriendId);
        // Both handled requests stay listed, so the total is unchanged and only the pending count
        // falls to 0.
        Assert.Equal("共 2 条申请，待处理 0 条", requests.CountLabel);
    }

    [Fact]
    public async Task FriendCardEditsTheRemarkBlocksUnblocksAndDeletes()
    {
        await using var ann = await Peer.ConnectAsync(server);
        await using var ben = await Peer.ConnectAsync(server);
        await ContactTests.MakeFriendsAsync(server, ann, ben);
        using var annShell = Shell(ann);

        var card = new FriendDetailViewModel(annShell, ben.Uid);
        await card.LoadAsync();
        // Before a remark is set, the card shows the friend's nickname, allows messaging and hides
        // the add-friend button.
        Assert.Equal((ben.Nickname, true, false), (card.DisplayName, card.CanSendMessage, card.CanShowAddFriendButton));
        card.Remark = "老本";
        await card.SaveRemarkCommand.ExecuteAsync(null);
        // Saving the remark changes both the card's DisplayName and the matching entry in the
        // shell's Contacts.
        Assert.Equal(("老本", "老本"), (card.DisplayName, Assert.Single(annShell.Contacts).DisplayName));

        await card.BlockFriendCommand.ExecuteAsync(null);
        Assert.True(card.CanUnblockFriend);
        await ben.Client.SendMessageAsync(ben.Text(ann.Uid, "在吗"));
        // The block set from the card is enforced by the server, so ben's send fails with the
        // refused text.
        Assert.Equal("消息已发出，但被对方拒收了", (await ben.NextAsync<RealtimeSendFailureEvent>()).SystemText);

        using var blacklist = new BlackListViewModel(annShell);
        await blacklist.LoadAsync();
        // Unblocking here goes through the blacklist view model, not the card.
        await blacklist.UnblockCommand.ExecuteAsync(Assert.Single(blacklist.FilteredFriends));
        Assert.True(blacklist.IsEmpty);
        await ben.Client.SendMessageAsync(ben.Text(ann.Uid, "在吗"));
        Assert.Equal("在吗", (await ann.NextAsync<ChatMessage>(m => m.MessageType == "text")).TextContent);

        // The card is reloaded after the unblock made elsewhere, before it deletes the friend.
        await card.LoadAsync();
        await card.DeleteFriendCommand.ExecuteAsync(null);
        // Deleting clears the card's Detail and removes the friend from the shell's Contacts.
        Assert.Null(card.Detail);
        Assert.Empty(annShell.Contacts);
    }

    [Fact]
    public async Task StrangerCardSendsAFriendRequest()
    {
        await using var ann = await Peer.ConnectAsync(server);
        await using var ben = await Peer.ConnectAsync(server);
        using var annShell = Shell(ann);

        var card = new FriendDetailViewModel(annShell, ben.Uid);
        await card.LoadAsync();
        // For a stranger the card offers the add-friend button instead of messaging.
        Assert.Equal((false, true), (card.CanSendMessage, card.CanShowAddFriendButton));
        await card.ShowFriendRequestEditorCommand.ExecuteAsync(null);
        // Opening the request editor hides the add-friend button.
        Assert.Equal((true, false), (card.CanShowFriendRequestEditor, card.CanShowAddFriendButton));
        await card.SendFriendRequestCommand.ExecuteAsync(null);

        Assert.Equal("好友申请已发送", card.Status);
        // No greeting was typed, so the text sent is the default built from the sender's nickname.
        Assert.Equal($"我是{ann.Nickname}", (await ben.NextAsync<FriendRequestNotification>()).Body);
    }

    [Fact]
    public async Task ShellListsFriendsAndGroupsBySearch()
    {
        await using var owner = await Peer.ConnectAsync(server);
        await using var amy = await Peer.ConnectAsync(server);
        await ContactTests.MakeFriendsAsync(server, owner, amy);
        using var ownerShell = Shell(owner);
        using var amyShell = Shell(amy);
        await ownerShell.LoadFriendsAsync();
        // The filter matches on the first two characters of the nickname. The slice throws if a
        // nickname is shorter than two characters.
        ownerShell.ContactSearchText = amy.Nickname[..2];
        Assert.Equal(amy.Uid, Assert.Single(ownerShell.FilteredContacts).FriendId);
        ownerShell.ContactSearchText = "没有这个人";
        Assert.Empty(ownerShell.FilteredContacts);

        var create = new CreateGroupViewModel(ownerShell) { GroupName = "读书会" };
        await create.LoadFriendsAsync();
        // FriendEntries can hold entries that are not friends, so the one friend is picked by
        // IsFriend.
        create.ToggleFriend(create.FriendEntries.Single(entry => entry.IsFriend).Friend);
        Assert.True(await create.CreateAsync());
        await ownerShell.LoadGroupsAsync();
        await amyShell.LoadGroupsAsync();
        Assert.Equal("读书会", Assert.Single(ownerShell.GroupSections[0].Items).DisplayName);
        // The same group appears in section 0 for its owner but in section 1 for the invited
        // member.
        Assert.Equal("读书会", Assert.Single(amyShell.GroupSections[1].Items).DisplayName);
        amyShell.GroupSearchText = "篮球";
        // A search text that matches no group leaves every section empty.
        Assert.All(amyShell.GroupSections, section => Assert.False(section.HasItems));
    }

    [Fact]
    public async Task GroupIsCreatedManagedAndLeft()
    {
        await using var owner = await Peer.ConnectAsync(server);
        await using var amy = await Peer.ConnectAsync(server);
        await using var bob = await Peer.ConnectAsync(server);
        foreach (var friend in new[] { amy, bob }) await ContactTests.MakeFriendsAsync(server, owner, friend);
        using var ownerShell = Shell(owner);
        using var amyShell = Shell(amy);

        var create = new CreateGroupViewModel(ownerShell) { GroupName = "周末" };
        await create.LoadFriendsAsync();
        Assert.Equal(2, create.FriendEntries.Count(entry => entry.IsFriend));
        // Creating a group with no friend selected fails and returns false.
        Assert.False(await create.CreateAsync());
        foreach (var entry in create.FriendEntries.Where(entry => entry.IsFriend)) create.ToggleFriend(entry.Friend);
        Assert.True(await create.CreateAsync());
        // The group id is taken from the "created" event pushed to amy.
        var groupId = (await amy.NextAsync<GroupSystemEvent>(e => e.EventName == "created")).GroupId;

        var amyGroup = new GroupDetailViewModel(amyShell, groupId);
        await amyGroup.LoadAsync();
        Assert.Equal(("周末", 0, false), (amyGroup.DisplayName, amyGroup.MyRole, amyGroup.CanEdit));
        // A plain member (role 0) is offered no members to remove.
        Assert.Empty(new RemoveGroupMembersViewModel(amyGroup).FilteredMembers);

        var ownerGroup = new GroupDetailViewModel(ownerShell, groupId);
        await ownerGroup.LoadAsync();
        var completed = 0;
        ownerGroup.RoleManagementCompleted += (_, _) => completed++;
        // Making amy an admin raises RoleManagementCompleted exactly once.
        await ownerGroup.SetAdminCommand.ExecuteAsync(ownerGroup.Members.Single(member => member.UserId == amy.Uid));
        Assert.Equal(1, completed);

        // Amy's view is reloaded so her new admin role takes effect. After that the removal dialog
        // lists only bob, not the owner and not herself.
        await amyGroup.LoadAsync();
        var remove = new RemoveGroupMembersViewModel(amyGroup);
        var bobRow = Assert.Single(remove.FilteredMembers);
        bobRow.IsSelected = true;
        Assert.True(await remove.SubmitAsync());
        // Removing bob leaves two members, the owner and amy.
        Assert.Equal(2, amyGroup.Members.Count);
        Assert.Equal("member_removed", (await bob.NextAsync<GroupSystemEvent>(e => e.EventName == "member_removed")).EventName);

        amyGroup.Notice = "周五聚餐";
        await amyGroup.SaveNoticeCommand.ExecuteAsync(null);
        Assert.Equal("群公告已更新", amyGroup.Status);
        // The owner is pushed an "updated" event carrying the new notice in Extra["notice"].
        Assert.Equal("周五聚餐", (string?)(await owner.NextAsync<GroupSystemEvent>(e => e.EventName == "updated")).Extra["notice"]);

        await amyGroup.LeaveCommand.ExecuteAsync(null);
        Assert.Null(amyGroup.Detail);
        await ownerGroup.DissolveCommand.ExecuteAsync(null);
        // Leaving and dissolving each clear the view model's Detail.
        Assert.Null(ownerGroup.Detail);
    }
}
