/*
 * Runs view models and the shell against the fixture's chat server to check, end to end, password
 * and profile changes, account deletion, unread totals and notifications, update checks, backups,
 * privacy switches and system notices. Each test registers its own users with random names, so
 * tests sharing the server do not collide. Results are checked through view-model state and by
 * asking the server again with a fresh API client. Asynchronous effects are awaited by polling
 * with Until. Two helpers wait for a privacy save to finish and post notices through the server's
 * admin endpoint.
 */
using System.Net.Http.Json;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.ViewModels;
using Xunit;
using static DraviNia.Tests.ChatServerFixture;

namespace DraviNia.Tests;

/// <summary>Settings and account, the about page, system notices and desktop notifications.</summary>
[Collection("server")]
public sealed class SettingsNoticeTests(ChatServerFixture server)
{
    /// <summary>
    /// Shorthand so API calls can pass None for no cancellation.
    /// </summary>
    private static readonly CancellationToken None = CancellationToken.None;

    /// <summary>
    /// A random eight-hex-digit suffix keeps usernames unique across tests on the shared server.
    /// </summary>
    private static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    [Fact]
    public async Task ChangedPasswordIsTheOneThatLogsIn()
    {
        var name = NewName("pwd");
        using var shell = server.NewShell(await server.RegisterAsync(name, ChatServerFixture.NewPhone()));
        // The new and confirm passwords differ on purpose, so the first run stops at the mismatch
        // check; secret1 is the registration password, as the later logins show.
        var vm = new ChangePasswordViewModel(shell) { OldPassword = "secret1", NewPassword = "secret2", ConfirmPassword = "secret3" };
        await vm.ChangePasswordCommand.ExecuteAsync(null);
        Assert.Equal("两次输入的密码不一致", vm.Status);
        vm.OldPassword = "wrong-password";
        vm.ConfirmPassword = "secret2";
        await vm.ChangePasswordCommand.ExecuteAsync(null);
        // With matching new passwords, a wrong old password is refused by the server, and its
        // reason is shown after the failure prefix.
        Assert.Equal("修改密码失败：原密码错误", vm.Status);

        vm.OldPassword = "secret1";
        await vm.ChangePasswordCommand.ExecuteAsync(null);
        Assert.False(vm.HasError, vm.Status);
        // Afterwards only the new password logs in, and the old one makes LoginAsync throw
        // InvalidOperationException.
        Assert.Equal(name, (await server.NewApi().LoginAsync(name, "secret2", None)).User!.Username);
        await Assert.ThrowsAsync<InvalidOperationException>(() => server.NewApi().LoginAsync(name, "secret1", None));
    }

    [Fact]
    public async Task NicknameAndAvatarChangesReachTheServer()
    {
        var session = await server.RegisterAsync(NewName("nick"), ChatServerFixture.NewPhone());
        using var shell = server.NewShell(session);
        var profile = shell.CreateProfileSettingsViewModel();
        // The surrounding spaces are trimmed before saving, and the shell's user name follows the
        // saved nickname.
        profile.Nickname = "  新昵称 ";
        await profile.SaveNicknameCommand.ExecuteAsync(null);
        Assert.Equal(("新昵称", "新昵称"), (profile.Nickname, shell.CurrentUserName));

        // What PickAndUpdateAvatarAsync does with the file the picker returns.
        var file = Path.Combine(server.AppData, NewName("avatar") + ".png");
        // 2048 zero bytes are enough for the upload; the content is not checked as an image.
        File.WriteAllBytes(file, new byte[2048]);
        var api = server.NewApi(session.Token);
        // The URL returned by the upload is what the profile reports as the avatar afterwards.
        var url = await api.UploadDirectAsync(file, "avatar", None);
        await api.UpdateAvatarAsync(url!, None);
        var me = await api.GetMeAsync(None);
        Assert.Equal(("新昵称", url), (me!.Nickname, me.Avatar));
    }

    [Fact]
    public async Task DeletedAccountIsSignedOutAndCannotLogInAgain()
    {
        var name = NewName("gone");
        var session = await server.RegisterAsync(name, ChatServerFixture.NewPhone());
        // The token is saved first, so the test can show that the deletion removes it.
        var tokens = new TokenStore();
        await tokens.SaveAsync(session.Token, session.User);
        using var shell = server.NewShell(session, tokens: tokens);
        var signedOut = false;
        shell.LogoutRequested += (_, _) => signedOut = true;
        using var vm = new DeleteAccountViewModel(shell);
        // The command stays disabled until Agreed is set.
        Assert.False(vm.DeleteAccountCommand.CanExecute(null));

        vm.Agreed = true;
        await vm.DeleteAccountCommand.ExecuteAsync(null);
        // Deleting must mark the view model deleted, raise LogoutRequested and clear the saved
        // token, and the user can no longer log in.
        Assert.True(vm.IsDeleted && signedOut, vm.Status);
        Assert.Null(await tokens.LoadAsync());
        await Assert.ThrowsAsync<InvalidOperationException>(() => server.NewApi().LoginAsync(name, "secret1", None));
    }

    [Fact]
    public async Task UnreadTotalBadgeAndNotificationsFollowMessagesAndLeaveOutMutedConversations()
    {
        var (a, b) = (await server.RegisterAsync(NewName("ua"), ChatServerFixture.NewPhone()), await server.RegisterAsync(NewName("ub"), ChatServerFixture.NewPhone()));
        using var alice = server.NewShell(a);
        using var bob = server.NewShell(b);
        // Bob also has a conversation open in its own window (DetachedChatWindow.OpenAsync): that shell notifies nothing.
        using var bobWindow = bob.CreateDetachedChatViewModel();
        var (requests, windowRequests) = (new List<TrayNotificationEventArgs>(), new List<TrayNotificationEventArgs>());
        bob.NotificationRequested += (_, request) => requests.Add(request);
        bobWindow.NotificationRequested += (_, request) => windowRequests.Add(request);
        await alice.StartAsync();
        await bob.StartAsync();
        await bobWindow.StartAsync();
        // Polls until all three shells hold a live connection, so the messages below arrive as
        // pushes.
        await Until(() => alice.IsConnected && bob.IsConnected && bobWindow.IsConnected);

        await alice.OpenFriendChatAsync(b.User.UserId);
        alice.ComposerText = "在吗";
        await alice.SendCommand.ExecuteAsync(null);
        // Both of Bob's shells count the unread message, but only the main shell raises a
        // notification.
        await Until(() => bob.TotalUnread == 1 && bobWindow.TotalUnread == 1);
        Assert.Equal("1", bob.TotalUnreadBadgeValue);
        Assert.Empty(windowRequests);
        var convId = alice.SelectedConversation!.ConvId;
        // The request names the conversation and carries the message text as its body, with an
        // unread count of 1.
        Assert.Equal((convId, "在吗", 1), (requests[0].ConversationId, requests[0].Body, requests[0].UnreadCount));
        var conversation = bob.Conversations.Single(item => item.ConvId == convId);
        // Muting takes the conversation out of the total, and the badge then shows 0.
        await bob.SetConversationMuteAsync(conversation, true);
        Assert.Equal((0, "0"), (bob.TotalUnread, bob.TotalUnreadBadgeValue));

        alice.ComposerText = "还在吗";
        await alice.SendCommand.ExecuteAsync(null);
        // The muted conversation still counts its own unread messages, but no second notification
        // is raised.
        await Until(() => conversation.Unread == 2);
        Assert.Single(requests);
    }

    [Fact]
    public async Task AboutPageFindsTheNewerVersion()
    {
        using var shell = server.NewShell(await server.RegisterAsync(NewName("ver"), ChatServerFixture.NewPhone()));
        var about = shell.CreateAboutSettingsViewModel();
        await about.CheckUpdateCommand.ExecuteAsync(null);
        // The test expects the server's version 1.1.0 to count as newer than the client's, so a
        // download is offered.
        Assert.Equal("发现新版本 1.1.0", about.Status);
        Assert.True(about.CanDownloadUpdate);
    }

    [Fact]
    public async Task BackedUpChatsComeBackAfterTheLocalCopyIsCleared()
    {
        var (a, b) = (await server.RegisterAsync(NewName("ba"), ChatServerFixture.NewPhone()), await server.RegisterAsync(NewName("bb"), ChatServerFixture.NewPhone()));
        using var alice = server.NewShell(a);
        await alice.StartAsync();
        await Until(() => alice.IsConnected);
        await alice.OpenFriendChatAsync(b.User.UserId);
        alice.ComposerText = "备份这条";
        await alice.SendCommand.ExecuteAsync(null);
        var convId = alice.SelectedConversation!.ConvId;
        // Waiting until every message is sent keeps the backup from catching a message still in
        // flight.
        await Until(() => alice.Messages.All(message => message.Status == "sent"));

        var url = await alice.BackupChatHistoryAsync();
        // Clearing local data empties the conversation list before the restore.
        await alice.ClearAllLocalChatDataAsync();
        Assert.Empty(alice.Conversations);

        // What RestoreChatsWithProgressAsync does, with the object store's https address reached over the stand-in's http.
        var backup = await server.NewApi(a.Token).GetLatestBackupAsync(None);
        // The latest backup on the server is the one just made.
        Assert.Equal(url, backup!.BackupUrl);
        var file = Path.Combine(server.AppData, NewName("restore") + ".json");
        // Only the path and query of the backup URL are kept and joined to the server's base
        // address, so the download goes to the test server.
        await new AttachmentDownloadService().SaveAsync(server.BaseUrl + new Uri(url!).PathAndQuery, file, null, None);
        // The restore brings back exactly the one conversation.
        await alice.RestoreChatHistoryAsync(file);
        Assert.Equal(convId, Assert.Single(alice.Conversations).ConvId);
        // Reads the conversation's messages straight from the database file under the application
        // data folder, for Alice's uid, to show that the message itself is back.
        var database = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DraviNia", "chat.db");
        var messages = await new LocalChatRepository("Data Source=" + database, a.User.UserId).LoadMessagesAsync(convId, 0, 20);
        Assert.Equal("备份这条", Assert.Single(messages).Content);
    }

    [Fact]
    public async Task PrivacySwitchIsSavedAndAFailedSaveIsRolledBack()
    {
        var session = await server.RegisterAsync("privacy" + Guid.NewGuid().ToString("N")[..8], ChatServerFixture.NewPhone());
        var vm = new PrivacySettingsViewModel(server.NewApi(session.Token), None);
        await vm.InitializeAsync();

        // Turning phone search off saves the change, and a fresh view model loads it back with id
        // search still on.
        await SwitchAsync(vm, () => vm.AllowPhoneSearch = false);
        Assert.Equal("隐私设置已更新", vm.Status);
        var reloaded = new PrivacySettingsViewModel(server.NewApi(session.Token), None);
        await reloaded.InitializeAsync();
        Assert.Equal((false, true), (reloaded.AllowPhoneSearch, reloaded.AllowIdSearch));

        // The session ends (e.g. signed in elsewhere and deleted): the switch goes back.
        var signedOut = new PrivacySettingsViewModel(server.NewApi("expired-token"), None);
        await SwitchAsync(signedOut, () => signedOut.AllowIdSearch = false);
        Assert.True(signedOut.HasError);
        Assert.True(signedOut.AllowIdSearch);
    }

    [Fact]
    public async Task SystemNoticesSentOfflineOrPushedAreListedRemovedAndCleared()
    {
        var session = await server.RegisterAsync(NewName("notice"), ChatServerFixture.NewPhone());
        // This notice is published before the shell starts, so it has to arrive through the
        // initial load.
        await PublishNoticeAsync(session.User.UserId, "离线通知", "登录前发出的通知");
        using var shell = server.NewShell(session);
        await shell.StartAsync();
        await Until(() => shell.IsConnected);
        Assert.Equal("离线通知", Assert.Single(shell.SystemNotifications).Title);

        await PublishNoticeAsync(session.User.UserId, "维护通知", "今晚升级，详见 example.com/notice。");
        await Until(() => shell.SystemNotifications.Count == 2);
        // The newest notice is listed first, and both count as unread until the notifications
        // section is opened.
        var notice = shell.SystemNotifications[0];
        Assert.Equal(("维护通知", "https://example.com/notice", 2), (notice.Title, notice.FirstLink, shell.SystemNotificationUnread));
        shell.ActiveSection = "notifications";
        Assert.Equal(0, shell.SystemNotificationUnread);

        // Deleted here, a notice is gone from the server too, so the next start does not bring it back.
        var api = server.NewApi(session.Token);
        // Index 1 is the older offline notice, and removing it also deletes it on the server.
        await shell.RemoveSystemNotificationAsync(shell.SystemNotifications[1]);
        Assert.Equal((notice, "共 1 条系统通知"), (Assert.Single(shell.SystemNotifications), shell.SystemNotificationSummary));
        Assert.Equal(notice.Message.MessageId, Assert.Single(await api.GetSystemNotificationsAsync(None)).Message.MessageId);
        // Clearing empties the list here and on the server.
        await shell.ClearSystemNotificationsCommand.ExecuteAsync(null);
        Assert.True(shell.IsSystemNotificationEmpty);
        Assert.Empty(await api.GetSystemNotificationsAsync(None));
    }

    [Fact]
    public void NotificationRequestsRespectMuteOwnMessagesAndTheSwitch()
    {
        // Banners are switched off, yet a request event is still raised for the first message.
        var notifications = new DesktopNotificationService { BannersEnabled = false };
        var requests = new List<TrayNotificationEventArgs>();
        notifications.NotificationRequested += (_, request) => requests.Add(request);
        var group = new ConversationItem { ConvId = 42, TargetId = 42, IsGroup = true, Name = "项目群" };
        var message = new ChatMessage { ConvId = 42, MessageType = "text", Content = "开会了", SenderName = "小王" };

        Assert.True(notifications.NotifyMessage(group, message, 3));
        var request = Assert.Single(requests);
        // Group notifications use the group name as the title and put the sender before the text,
        // joined by a full-width colon.
        Assert.Equal((42L, "项目群", "小王：开会了", 3), (request.ConversationId, request.Title, request.Body, request.UnreadCount));

        group.IsMuted = true;
        // A muted conversation, an own message and the global switch each suppress the
        // notification and make NotifyMessage return false.
        Assert.False(notifications.NotifyMessage(group, message, 4));
        group.IsMuted = false;
        Assert.False(notifications.NotifyMessage(group, new ChatMessage { ConvId = 42, Content = "我发的", IsMine = true }, 4));
        notifications.NotificationsEnabled = false;
        Assert.False(notifications.NotifyMessage(group, message, 4));
        Assert.Single(requests);
    }


    /// <summary>Flips a switch and waits for the save it starts to finish.</summary>
    private static async Task SwitchAsync(PrivacySettingsViewModel vm, Action flip)
    {
        // The handler is attached before the flip, so a save that finishes quickly is not missed;
        // TrySetResult tolerates later IsSaving changes.
        var saved = new TaskCompletionSource();
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(vm.IsSaving) && !vm.IsSaving) saved.TrySetResult();
        };
        flip();
        // Throws TimeoutException if no save ends within five seconds.
        await saved.Task.WaitAsync(TimeSpan.FromSeconds(5));
    }

    /// <summary>Plays the operator's console of the stand-in.</summary>
    private async Task PublishNoticeAsync(long userId, string title, string content)
    {
        // EnsureSuccessStatusCode throws on a non-success response, so a rejected publish fails
        // the test.
        using var http = new HttpClient();
        (await http.PostAsJsonAsync($"{server.BaseUrl}/api/admin/system-notices", new { userId, title, content })).EnsureSuccessStatusCode();
    }
}
