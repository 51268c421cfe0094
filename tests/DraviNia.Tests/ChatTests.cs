/*
 * Exercises chat features end to end. Each test registers fresh users, starts one shell per user
 * against the shared server, drives the view models' commands and polls with Until for what the
 * other client receives. Several tests dispose a shell and start another for the same user,
 * showing what survives on the server or in local storage. One test restarts against an
 * unreachable endpoint to show offline reads. Some tests write server state directly under its
 * Gate lock, to set up a group or to age a message.
 */
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.ViewModels;
using Xunit;
using static DraviNia.Tests.ChatServerFixture;

namespace DraviNia.Tests;

/// <summary>
/// The chat jobs through ShellViewModel, built as MainWindow builds it, with two or three
/// signed-in clients on the stand-in.
/// </summary>
[Collection("server")]
public sealed class ChatTests(ChatServerFixture server)
{
    private static async Task SendTextAsync(ShellViewModel shell, string text)
    {
        shell.ComposerText = text;
        await shell.SendCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Single throws when the conversation is missing or duplicated, so a test fails at once
    /// instead of reading the wrong item.
    /// </summary>
    private static ConversationItem With(ShellViewModel shell, long convId) => shell.Conversations.Single(item => item.ConvId == convId);

    [Fact]
    public async Task TextEmojiStickerAndReplyArriveAndReadReceiptsClearUnread()
    {
        var (a, b) = (await server.NewUserAsync(), await server.NewUserAsync());
        using var alice = await server.StartShellAsync(a);
        using var bob = await server.StartShellAsync(b);

        await alice.OpenFriendChatAsync(b.User.UserId);
        alice.ComposerText = "你好";
        // The emoji is appended to the composer text, so a single message carries both and Bob
        // reads 你好😀.
        await alice.InsertEmojiCommand.ExecuteAsync("😀");
        await alice.SendCommand.ExecuteAsync(null);
        // After the sticker send, the composer is empty, the same as after the text send.
        await alice.SendStickerCommand.ExecuteAsync(new StickerItem { PackId = "p1", StickerId = "s1", Url = "https://stickers.example/p1/s1.webp" });
        Assert.Equal("", alice.ComposerText);

        var convId = alice.SelectedConversation!.ConvId;
        // The two sends make Bob's unread count 2 before he opens the chat.
        await Until(() => bob.Conversations.Any(item => item.ConvId == convId && item.Unread == 2));
        Assert.Equal(2, bob.TotalUnread);
        // Alice's messages first settle to sent. Bob opening the chat later turns them to read.
        await Until(() => alice.Messages.All(message => message.Status == "sent"));

        // Selecting the conversation marks it read. Bob's total drops to 0, and Alice receives
        // read receipts for both messages and for her conversation's last status.
        await bob.SelectConversationAsync(With(bob, convId));
        Assert.Equal(0, bob.TotalUnread);
        Assert.Equal(["你好😀", "[贴纸]"], bob.FilteredMessages.Select(message => message.DisplayContent));
        // The sticker shows as placeholder text, so IsSticker is what identifies the second item.
        Assert.True(bob.FilteredMessages[1].IsSticker);
        await Until(() => alice.Messages.All(message => message.Status == "read") && With(alice, convId).LastMessageStatus == "read");

        // Choosing a reply target sets HasReplyTarget, and sending the reply clears it.
        await bob.ReplyMessageCommand.ExecuteAsync(bob.FilteredMessages[0]);
        Assert.True(bob.HasReplyTarget);
        await SendTextAsync(bob, "收到");
        Assert.False(bob.HasReplyTarget);
        await Until(() => alice.FilteredMessages.Count == 3);
        // The reply is Alice's third message. It carries the first message's id and a preview that
        // contains that message's text.
        Assert.Equal(alice.Messages[0].MessageId, alice.FilteredMessages[2].ReplyMessageId);
        Assert.Contains("你好😀", alice.FilteredMessages[2].ReplyPreview);
    }

    [Fact]
    public async Task OpeningOrMarkingAChatReadReadsAllOfItOnTheServer()
    {
        var (a, b) = (await server.NewUserAsync(), await server.NewUserAsync());
        using var bob = await server.StartShellAsync(b);
        await bob.OpenFriendChatAsync(a.User.UserId);
        // Bob sends 25 messages before Alice's shell starts, so all of them load as unread.
        for (var i = 1; i <= 25; i++)
            await SendTextAsync(bob, $"第{i}条");
        var convId = bob.SelectedConversation!.ConvId;
        using (var alice = await server.StartShellAsync(a))
        {
            await Until(() => alice.Conversations.Any(item => item.ConvId == convId && item.Unread == 25));
            await alice.SelectConversationAsync(With(alice, convId));
            // 20 are on screen, yet all 25 are read, the sender sees it on each.
            await Until(() => bob.Messages.All(message => message.Status == "read"));
            // With the chat closed, the next message counts as unread, giving 1.
            // MarkConversationReadAsync clears that count without opening the chat.
            alice.CloseSelectedConversation();
            await SendTextAsync(bob, "还在吗");
            await Until(() => With(alice, convId).Unread == 1);
            await alice.MarkConversationReadAsync(With(alice, convId));
            await Until(() => bob.Messages.All(message => message.Status == "read"));
        }
        // A new shell for Alice reads the unread count from the server, and it must be 0.
        using var restarted = await server.StartShellAsync(a);
        Assert.Equal(0, With(restarted, convId).Unread);
    }

    [Fact]
    public async Task MentionAllInAGroupReachesTheMembers()
    {
        var (a, b) = (await server.NewUserAsync(), await server.NewUserAsync());
        // The group exists only as a member list written into server state under its lock.
        const long groupId = 7001;
        lock (server.State.Gate) server.State.GroupMembers[groupId] = [a.User.UserId, b.User.UserId];
        using var alice = await server.StartShellAsync(a);
        using var bob = await server.StartShellAsync(b);

        // Alice selects a conversation item built by hand with IsGroup set, and that enables
        // mention triggering.
        await alice.SelectConversationAsync(new ConversationItem { ConvId = groupId, TargetId = groupId, IsGroup = true, Name = "项目组" });
        Assert.True(alice.CanTriggerMention);
        await alice.TriggerMentionCommand.ExecuteAsync(null);
        // The first suggestion is the all-members entry. Inserting it writes it into the composer
        // with a trailing space and closes the suggestion list.
        Assert.Equal("全体成员", alice.SelectedMentionSuggestion!.DisplayName);
        await alice.InsertMentionCommand.ExecuteAsync(alice.SelectedMentionSuggestion);
        Assert.Equal("@全体成员 ", alice.ComposerText);
        Assert.False(alice.HasMentionSuggestions);
        alice.ComposerText += "开会";
        await alice.SendCommand.ExecuteAsync(null);

        await Until(() => bob.Conversations.Any(item => item.ConvId == groupId));
        var conversation = With(bob, groupId);
        Assert.True(conversation.IsGroup);
        await bob.SelectConversationAsync(conversation);
        // Bob's only message carries exactly one mention, and its IsAll flag is set.
        Assert.True(Assert.Single(bob.FilteredMessages).Mentions.Single().IsAll);
    }

    [Fact]
    public async Task RecallReplacesTheMessageEverywhereButOnlyWithinFiveMinutes()
    {
        var (a, b) = (await server.NewUserAsync(), await server.NewUserAsync());
        using var alice = await server.StartShellAsync(a);
        using var bob = await server.StartShellAsync(b);
        await alice.OpenFriendChatAsync(b.User.UserId);
        var convId = alice.SelectedConversation!.ConvId;
        await SendTextAsync(alice, "说错了");
        await SendTextAsync(alice, "旧消息");
        await Until(() => alice.Messages.All(message => message.Status == "sent"));

        // Recalling the first message turns it into a system notice on both sides: a first-person
        // notice for the sender, and for the receiver a notice containing the shared suffix.
        await alice.RecallMessageCommand.ExecuteAsync(alice.FilteredMessages[0]);
        await Until(() => alice.FilteredMessages[0].IsSystemNotice);
        Assert.Equal("你撤回了一条消息", alice.FilteredMessages[0].DisplayContent);
        await Until(() => bob.Conversations.Any(item => item.ConvId == convId));
        await bob.SelectConversationAsync(With(bob, convId));
        Assert.Contains("撤回了一条消息", bob.FilteredMessages[0].DisplayContent);

        // Six minutes later (the server's clock moved back for the test) the menu refuses.
        lock (server.State.Gate) server.State.Messages[convId][1].Timestamp -= 6 * 60 * 1000;
        // Reselecting the chat picks up the timestamp moved back 6 minutes, past the 5 minute
        // limit. CanRecall is then false, the command only sets InfoMessage, and the server's
        // message stays unrecalled.
        await alice.SelectConversationAsync(With(alice, convId));
        var old = alice.FilteredMessages.Single(message => message.DisplayContent == "旧消息");
        Assert.False(old.CanRecall);
        await alice.RecallMessageCommand.ExecuteAsync(old);
        Assert.Equal("只能撤回 5 分钟内发送成功的消息", alice.InfoMessage);
        Assert.False(server.State.Messages[convId][1].Recalled);
    }

    [Fact]
    public async Task ForwardSendsCopiesAndSelectedMessagesAreDeletedLocally()
    {
        var (a, b, c) = (await server.NewUserAsync(), await server.NewUserAsync(), await server.NewUserAsync());
        using var alice = await server.StartShellAsync(a);
        using var carol = await server.StartShellAsync(c);
        await alice.OpenFriendChatAsync(c.User.UserId);
        var carolConv = alice.SelectedConversation!;
        await alice.OpenFriendChatAsync(b.User.UserId);
        await SendTextAsync(alice, "一");
        await SendTextAsync(alice, "二");
        await SendTextAsync(alice, "三");

        // Forwards the first two of the three messages. No target is chosen yet, so CanForward is
        // false.
        using var forward = new ForwardMessageViewModel(alice, alice.FilteredMessages.Take(2).ToArray());
        Assert.False(forward.CanForward);
        // Toggling Carol's conversation among the recent targets gives one target, which is enough
        // to forward.
        forward.ToggleTarget(forward.FilteredRecentTargets.Single(target => target.Conversation == carolConv));
        Assert.True(forward.CanForward);
        Assert.True(await forward.ForwardAsync());
        await Until(() => carol.Conversations.Any(item => item.ConvId == carolConv.ConvId));
        await carol.SelectConversationAsync(With(carol, carolConv.ConvId));
        // Carol receives copies of the first two messages in her chat with Alice, in their
        // original order.
        Assert.Equal(["一", "二"], carol.FilteredMessages.Select(message => message.TextContent));

        // Entering selection mode selects the first message and toggling the third adds it, for a
        // count of 2. Deleting them leaves only the middle message and ends selection mode.
        await alice.EnterMessageSelectionCommand.ExecuteAsync(alice.FilteredMessages[0]);
        await alice.ToggleMessageSelectionCommand.ExecuteAsync(alice.FilteredMessages[2]);
        Assert.True(alice.IsMessageSelectionMode);
        Assert.Equal(2, alice.SelectedMessageCount);
        await alice.DeleteSelectedMessagesAsync();
        Assert.False(alice.IsMessageSelectionMode);
        Assert.Equal(["二"], alice.FilteredMessages.Select(message => message.TextContent));
    }

    [Fact]
    public async Task DeletedAndClearedMessagesStayGoneAfterARestart()
    {
        var (a, b) = (await server.NewUserAsync(), await server.NewUserAsync());
        using var bob = await server.StartShellAsync(b);
        await bob.OpenFriendChatAsync(a.User.UserId);
        foreach (var text in new[] { "一", "二", "三", "四" })
            await SendTextAsync(bob, text);
        var convId = bob.SelectedConversation!.ConvId;
        using (var alice = await server.StartShellAsync(a))
        {
            await Until(() => alice.Conversations.Any(item => item.ConvId == convId && item.Unread == 4));
            await alice.SelectConversationAsync(With(alice, convId));
            // Alice deletes the fourth message on its own and the first through selection mode.
            // After a restart only the middle two remain, so her deletions persist.
            await alice.DeleteMessageCommand.ExecuteAsync(alice.FilteredMessages[3]);
            await alice.EnterMessageSelectionCommand.ExecuteAsync(alice.FilteredMessages[0]);
            await alice.DeleteSelectedMessagesAsync();
        }
        using (var restarted = await server.StartShellAsync(a))
        {
            await restarted.SelectConversationAsync(With(restarted, convId));
            Assert.Equal(["二", "三"], restarted.FilteredMessages.Select(message => message.TextContent));
            // Clearing the whole chat persists as well: the third shell shows no messages.
            await restarted.ClearSelectedConversationMessagesAsync();
        }
        using var again = await server.StartShellAsync(a);
        await again.SelectConversationAsync(With(again, convId));
        Assert.Empty(again.FilteredMessages);
    }

    [Fact]
    public async Task OlderMessagesComeTwentyAtATimeAndBothSearchesFindThem()
    {
        var (a, b) = (await server.NewUserAsync(), await server.NewUserAsync());
        using var alice = await server.StartShellAsync(a);
        using var bob = await server.StartShellAsync(b);
        await bob.OpenFriendChatAsync(a.User.UserId);
        for (var i = 1; i <= 25; i++)
            await SendTextAsync(bob, i == 3 ? "第3条 暗号 https://example.org/doc" : $"第{i}条");
        var convId = bob.SelectedConversation!.ConvId;

        // The last one is counted before it is stored here; its preview shows once it is.
        await Until(() => alice.Conversations.Any(item => item.ConvId == convId && item.Unread == 25 && item.LastMessage == "第25条"));
        // Opening shows the newest 20, messages 6 to 25. The first older load returns the
        // remaining 5, and the next returns 0.
        await alice.SelectConversationAsync(With(alice, convId));
        Assert.Equal(20, alice.FilteredMessages.Count);
        Assert.Equal("第6条", alice.FilteredMessages[0].TextContent);
        Assert.Equal(5, await alice.LoadOlderMessagesAsync());
        Assert.Equal("第1条", alice.FilteredMessages[0].TextContent);
        Assert.Equal(0, await alice.LoadOlderMessagesAsync());

        // The detail search finds the single message with the word. With the text empty and the
        // Link filter set, it finds the same message by its link.
        using var search = new DetailMessageSearchViewModel(alice);
        search.SearchText = "暗号";
        await search.RefreshAsync(false);
        Assert.Equal("第3条 暗号 https://example.org/doc", Assert.Single(search.Results).Message.TextContent);
        search.SearchText = "";
        search.TypeFilter = "Link";
        await search.RefreshAsync(false);
        Assert.Equal("https://example.org/doc", Assert.Single(search.Results).PrimaryLink);

        // Global search lists the message as a chat-record hit. Selecting it opens the chat and
        // highlights the message, which the test waits on until IsOpening ends.
        var global = new GlobalSearchViewModel(alice);
        global.SearchText = "暗号";
        await global.SearchAsync(false);
        var hit = Assert.Single(global.FilteredResults);
        Assert.Equal("聊天记录", hit.KindLabel);
        global.SelectedResult = hit;
        await Until(() => !global.IsOpening && alice.FilteredMessages.Any(message => message.IsHighlighted));
    }

    [Fact]
    public async Task HistoryAndDraftsShowFromThisMachineWhenTheServerIsGone()
    {
        var (a, b, c) = (await server.NewUserAsync(), await server.NewUserAsync(), await server.NewUserAsync());
        // Declared outside the using block, so the id is still readable after Alice's first shell
        // is disposed.
        long convId;
        using (var alice = await server.StartShellAsync(a))
        {
            await alice.OpenFriendChatAsync(b.User.UserId);
            convId = alice.SelectedConversation!.ConvId;
            await SendTextAsync(alice, "留在本机");
            await Until(() => alice.Messages.Single().Status == "sent");
            // Switching chats saves the unfinished text as a draft for this conversation and
            // leaves the composer empty.
            alice.ComposerText = "还没写完";
            await alice.OpenFriendChatAsync(c.User.UserId);
            Assert.Equal("", alice.ComposerText);
        }

        // Restart with no reachable server: the list, the history and the draft come from this machine.
        var offline = Path.Combine(server.AppData, "offline-endpoint.json");
        // The endpoint file names an address the shell cannot reach, so after StartAsync
        // IsConnected stays false and the data must come from local storage.
        File.WriteAllText(offline, """{"code":200,"message":"ok","data":{"baseUrl":"http://127.0.0.1:1"}}""");
        // Uses NewShell rather than StartShellAsync, because that helper waits for a connection
        // that never comes.
        using var restarted = server.NewShell(a, offline);
        await restarted.StartAsync();
        Assert.False(restarted.IsConnected);
        var conversation = With(restarted, convId);
        // The draft shows in the conversation preview with a prefix, and opening the chat puts it
        // back into the composer.
        Assert.Equal("[草稿] 还没写完", conversation.PreviewText);
        await restarted.SelectConversationAsync(conversation);
        Assert.Equal("留在本机", Assert.Single(restarted.FilteredMessages).TextContent);
        Assert.Equal("还没写完", restarted.ComposerText);
    }

    [Fact]
    public async Task PinMuteBurnAndDeleteAreKeptPerUserOnTheServer()
    {
        var (a, b) = (await server.NewUserAsync(), await server.NewUserAsync());
        using var alice = await server.StartShellAsync(a);
        using var bob = await server.StartShellAsync(b);
        await alice.OpenFriendChatAsync(b.User.UserId);
        var conversation = alice.SelectedConversation!;
        await alice.SetConversationPinAsync(conversation, true);
        await alice.SetConversationMuteAsync(conversation, true);
        // Sets pin, mute and a 1 second burn timer on Alice's side only.
        await alice.SetBurnSecondsCommand.ExecuteAsync("1");
        Assert.True(conversation.IsPinned && conversation.IsMuted && alice.HasBurnSeconds);
        // Bob has the chat open when it arrives, so he reads it there.
        await bob.OpenFriendChatAsync(a.User.UserId);
        await SendTextAsync(alice, "看完即焚");

        await Until(() => bob.FilteredMessages.Count == 1);
        Assert.Equal(1, bob.FilteredMessages.Single().BurnSeconds);
        var bobs = With(bob, conversation.ConvId);
        // Pin and mute belong to Alice alone, so Bob's copy of the conversation shows neither.
        Assert.False(bobs.IsPinned || bobs.IsMuted);
        // Read on both sides, the message counts down and is gone.
        await Until(() => bob.FilteredMessages.Count == 0 && alice.FilteredMessages.Count == 0);

        // A new shell for Alice gets pin, mute and burn seconds back from the server, and the
        // pinned chat sorts first.
        using (var again = await server.StartShellAsync(a))
        {
            var kept = With(again, conversation.ConvId);
            Assert.True(kept.IsPinned && kept.IsMuted);
            Assert.Equal(1, kept.BurnSeconds);
            Assert.Same(kept, again.FilteredConversations[0]);
            await again.SelectConversationAsync(kept);
            // The burned message is gone from the server too, not just from the earlier screens.
            Assert.Empty(again.FilteredMessages);
            // Deleting the conversation removes it from the list, and the restart below shows it
            // stays gone.
            await again.DeleteConversationAsync(kept);
            Assert.DoesNotContain(again.Conversations, item => item.ConvId == conversation.ConvId);
        }
        using var third = await server.StartShellAsync(a);
        Assert.DoesNotContain(third.Conversations, item => item.ConvId == conversation.ConvId);
    }
}
