using Xunit;
using static DraviNia.Tests.ContactTests;

namespace DraviNia.Tests;

/// <summary>A group of an owner and three friends: create, invite, remove, roles, notice.</summary>
[Collection("server")]
public sealed class GroupTests(ChatServerFixture server)
{
    private static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public async Task OwnerCreatesInvitesAndManagesTheGroup()
    {
        var (owner, ownerApi, _) = await SignUpAsync(server, "own");
        var (amy, amyApi, _) = await SignUpAsync(server, "amy");
        var (bob, bobApi, _) = await SignUpAsync(server, "bob");
        var (cat, catApi, _) = await SignUpAsync(server, "cat");
        foreach (var (api, id) in new[] { (amyApi, amy.UserId), (bobApi, bob.UserId), (catApi, cat.UserId) })
            await MakeFriendsAsync(ownerApi, api, id);

        var group = await ownerApi.CreateGroupAsync("", [amy.UserId, bob.UserId], None);
        var groupId = group!.EffectiveGroupId;
        Assert.Equal((owner.UserId, 3), (group.OwnerId, group.MemberCount));
        Assert.Equal(groupId, Assert.Single(await amyApi.GetGroupsAsync(None)).EffectiveGroupId);

        await ownerApi.InviteGroupMembersAsync(groupId, [cat.UserId], None);
        Assert.Equal(4, (await catApi.GetGroupMembersAsync(groupId, None)).Count);

        // A plain member may not remove anyone; an admin removes plain members but not the owner.
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => amyApi.RemoveGroupMembersAsync(groupId, [bob.UserId], None));
        Assert.Equal("只有群主或管理员可以移除成员", refused.Message);
        await ownerApi.SetGroupMemberRoleAsync(groupId, amy.UserId, 1, None);
        refused = await Assert.ThrowsAsync<InvalidOperationException>(() => amyApi.RemoveGroupMembersAsync(groupId, [owner.UserId], None));
        Assert.Equal("你没有权限移除该成员", refused.Message);
        await amyApi.RemoveGroupMembersAsync(groupId, [bob.UserId], None);
        refused = await Assert.ThrowsAsync<InvalidOperationException>(() => bobApi.GetGroupDetailAsync(groupId, None));
        Assert.Equal("你不在该群聊中", refused.Message);

        await amyApi.UpdateGroupAsync(groupId, null, "周五聚餐", null, null, None);
        Assert.Equal("周五聚餐", (await catApi.GetGroupDetailAsync(groupId, None))!.Notice);
        refused = await Assert.ThrowsAsync<InvalidOperationException>(() => catApi.UpdateGroupAsync(groupId, "改名", null, null, null, None));
        Assert.Equal("只有群主或管理员可以修改群资料", refused.Message);
    }
}
