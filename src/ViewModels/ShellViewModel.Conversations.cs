/*
 * Keeps every conversation of the account and the one that is open. Conversations is filled from
 * the local repository and then merged with the server's list, and FilteredConversations is sorted
 * and searched from it. Opening a conversation saves the draft of the one being left, then shows
 * local history, then merges in the server's history, then marks it read; for a group it also
 * loads the notice and the @ members. A version counter lets a later open or a reset stop an
 * earlier one after each await. Realtime handlers run their work through the dispatcher to update
 * unread counts, the group notice and system notices. Pin, mute and delete go to the server before
 * any local change.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace DraviNia.ViewModels;

public sealed partial class ShellViewModel
{
    private string _conversationSearchText = "";
    /// <summary>
    /// Trimmed notice of the open group; empty when there is none, and cleared on every open.
    /// </summary>
    private string _selectedGroupNotice = "";

    /// <summary>Every conversation of this account, in no particular order.</summary>
    public ObservableCollection<ConversationItem> Conversations { get; } = new();

    /// <summary>
    /// The list the window shows: pinned first, then the most recent, narrowed by
    /// ConversationSearchText (name or pinyin initials) to at most MaxConversationSearchResults.
    /// </summary>
    public ObservableRangeCollection<ConversationItem> FilteredConversations { get; } = new();

    public ConversationScrollStore ScrollPositions { get; }

    public string ConversationSearchText
    {
        get => _conversationSearchText;
        set
        {
            // Null becomes "", so the filter never sees null; SetProperty returns false for an
            // unchanged value, and then no refresh runs.
            if (SetProperty(ref _conversationSearchText, value ?? ""))
                RefreshFilteredConversations();
        }
    }

    public ConversationItem? SelectedConversation
    {
        get => _selectedConversation;
        // Moves the PropertyChanged subscription from the old item to the new one, so only the
        // open conversation drives header updates; without the unsubscribe, a conversation that is
        // no longer open would keep refreshing the header.
        private set
        {
            var previous = _selectedConversation;
            // Returns for the same reference, so the handler is never attached twice to one item.
            if (!SetProperty(ref _selectedConversation, value))
                return;
            if (previous is not null)
                previous.PropertyChanged -= SelectedConversation_PropertyChanged;
            if (value is not null)
                value.PropertyChanged += SelectedConversation_PropertyChanged;
            RaiseSelectedConversationStateChanged();
        }
    }

    public bool IsConversationSelected => SelectedConversation is not null;

    /// <summary>
    /// Muted conversations do not count, and negative counts are clamped to 0: unread 3 (not
    /// muted), 5 (muted) and -1 give 3.
    /// </summary>
    public int TotalUnread => Conversations.Where(item => !item.IsMuted).Sum(item => Math.Max(0, item.Unread));

    /// <summary>
    /// 120 unread shows as "99+"; 99 shows as "99".
    /// </summary>
    public string TotalUnreadBadgeValue => TotalUnread > 99 ? "99+" : TotalUnread.ToString();

    // ---------------- 会话标题栏 ----------------

    public string SelectedConversationName => SelectedConversation?.DisplayName ?? "";
    public string SelectedConversationKind => SelectedConversation?.KindLabel ?? "";
    public string SelectedConversationInitial => SelectedConversation?.Initial ?? "";
    public string SelectedConversationAvatarColorKey => SelectedConversation?.AvatarColorKey ?? "";
    public ImageSource? SelectedConversationAvatarImage => SelectedConversation?.AvatarImage;
    public Visibility SelectedConversationNormalAvatarVisibility => SelectedConversation?.NormalAvatarVisibility ?? Visibility.Visible;
    public Visibility SelectedConversationSpecialAvatarVisibility => SelectedConversation?.SpecialAvatarVisibility ?? Visibility.Collapsed;
    public string SelectedConversationSpecialAvatarText => SelectedConversation?.SpecialAvatarText ?? "";
    public Brush? SelectedConversationSpecialAvatarBackground => SelectedConversation?.SpecialAvatarBackground;
    public Brush? SelectedConversationSpecialAvatarForeground => SelectedConversation?.SpecialAvatarForeground;

    /// <summary>Detail and call buttons belong to friends and groups; notices and guests get none.</summary>
    public Visibility NormalConversationHeaderActionVisibility =>
        SelectedConversation is { IsGuest: false, IsSystemNotification: false } ? Visibility.Visible : Visibility.Collapsed;

    public Visibility GuestConversationActionVisibility =>
        SelectedConversation?.IsGuest == true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// True only for a group with a notice that is not blank.
    /// </summary>
    public bool HasSelectedGroupNotice => SelectedConversation?.IsGroup == true && !string.IsNullOrWhiteSpace(_selectedGroupNotice);

    /// <summary>The notice on one line: line breaks and runs of spaces become single spaces.</summary>
    public string SelectedGroupNoticePreview =>
        string.Join(" ", _selectedGroupNotice.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    private void SelectedConversation_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these three changes on the open item affect the header and composer; its other
        // changes are ignored here.
        if (e.PropertyName is nameof(ConversationItem.Name) or nameof(ConversationItem.AvatarImage) or nameof(ConversationItem.BurnSeconds))
            RaiseSelectedConversationStateChanged();
    }

    /// <summary>
    /// Every property that reads SelectedConversation or the group notice is raised here, together
    /// with the commands that depend on it; a new dependent property has to be added to this list,
    /// or the view keeps its old value.
    /// </summary>
    private void RaiseSelectedConversationStateChanged()
    {
        OnPropertyChanged(nameof(IsConversationSelected));
        OnPropertyChanged(nameof(SelectedConversationName));
        OnPropertyChanged(nameof(SelectedConversationKind));
        OnPropertyChanged(nameof(SelectedConversationInitial));
        OnPropertyChanged(nameof(SelectedConversationAvatarColorKey));
        OnPropertyChanged(nameof(SelectedConversationAvatarImage));
        OnPropertyChanged(nameof(SelectedConversationNormalAvatarVisibility));
        OnPropertyChanged(nameof(SelectedConversationSpecialAvatarVisibility));
        OnPropertyChanged(nameof(SelectedConversationSpecialAvatarText));
        OnPropertyChanged(nameof(SelectedConversationSpecialAvatarBackground));
        OnPropertyChanged(nameof(SelectedConversationSpecialAvatarForeground));
        OnPropertyChanged(nameof(NormalConversationHeaderActionVisibility));
        OnPropertyChanged(nameof(GuestConversationActionVisibility));
        OnPropertyChanged(nameof(HasSelectedGroupNotice));
        OnPropertyChanged(nameof(SelectedGroupNoticePreview));
        OnPropertyChanged(nameof(CanStartCall));
        OnPropertyChanged(nameof(CallActionVisibility));
        OnPropertyChanged(nameof(CanTriggerMention));
        OnPropertyChanged(nameof(CanAttachFile));
        OnPropertyChanged(nameof(HasBurnSeconds));
        OnPropertyChanged(nameof(CurrentBurnLabel));
        OnPropertyChanged(nameof(ShouldShowMessageEmptyState));
        OnPropertyChanged(nameof(MessageEmptyText));
        RaiseCallBannerChanged();
        StartAudioCallCommand.RaiseCanExecuteChanged();
        StartVideoCallCommand.RaiseCanExecuteChanged();
        SendCommand.RaiseCanExecuteChanged();
    }

    // ---------------- 加载会话列表 ----------------

    private async Task LoadLocalConversationsAsync()
    {
        // A local entry is added only when no entry has its ConvId, so an entry already in memory
        // wins over the stored copy.
        var local = await _chatRepository.LoadConversationsAsync();
        foreach (var conversation in local)
        {
            if (Conversations.All(item => item.ConvId != conversation.ConvId))
                Conversations.Add(conversation);
        }
        RefreshFilteredConversations();
        NotifyConversationListStateChanged();
    }

    /// <summary>
    /// Merges the server's list into the local one: server fields win, the draft stays local,
    /// and conversations only this machine knows are kept.
    /// </summary>
    private async Task RefreshConversationsAsync()
    {
        // A refresh that is already running makes this call return at once, without waiting for
        // that refresh; the flag is cleared in finally, even on error.
        if (_isLoadingConversations)
            return;
        _isLoadingConversations = true;
        try
        {
            var remote = await _api.GetConversationsAsync(_sessionCts.Token);
            foreach (var item in remote)
            {
                // Entries are matched by ConvId; a new server item is added as it is, while an
                // existing object keeps its identity, so bindings and the selection stay on it.
                var existing = Conversations.FirstOrDefault(conversation => conversation.ConvId == item.ConvId);
                if (existing is null)
                {
                    Conversations.Add(item);
                    existing = item;
                }
                else
                {
                    existing.Name = item.Name;
                    existing.AvatarUrl = item.AvatarUrl;
                    existing.LastMessage = item.LastMessage;
                    existing.LastMessageSenderName = item.LastMessageSenderName;
                    existing.LastMessageStatus = item.LastMessageStatus;
                    existing.IsLastMessageMine = item.IsLastMessageMine;
                    existing.Unread = item.Unread;
                    existing.IsMuted = item.IsMuted;
                    existing.IsPinned = item.IsPinned;
                    existing.BurnSeconds = item.BurnSeconds;
                    // The later time wins, so a local message newer than the server's time keeps
                    // the entry's place: local 2000 and server 1500 give 2000.
                    existing.UpdatedAt = Math.Max(existing.UpdatedAt, item.UpdatedAt);
                }
                // Each conversation, whether new or merged, is written to the repository; a
                // failure here ends the loop and reaches the catch that shows a notice.
                await _chatRepository.UpsertConversationAsync(existing);
            }
            RefreshFilteredConversations();
            NotifyConversationListStateChanged();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            ShowInfo("会话列表同步失败：" + exception.Message);
        }
        finally
        {
            _isLoadingConversations = false;
        }
    }

    /// <summary>
    /// Descending on a bool puts pinned before unpinned; inside each group, the newest UpdatedAt
    /// comes first.
    /// </summary>
    private static IEnumerable<ConversationItem> SortConversations(IEnumerable<ConversationItem> items) =>
        items.OrderByDescending(item => item.IsPinned).ThenByDescending(item => item.UpdatedAt);

    /// <summary>
    /// A blank search matches every conversation; otherwise the match runs on DisplayName only.
    /// </summary>
    private bool MatchesConversationSearch(ConversationItem conversation) =>
        string.IsNullOrWhiteSpace(ConversationSearchText) || PinyinSearch.Matches(conversation.DisplayName, ConversationSearchText);

    private void RefreshFilteredConversations()
    {
        var items = SortConversations(Conversations.Where(MatchesConversationSearch));
        // The cap on results applies only while a search is active; the full list is shown
        // otherwise.
        if (!string.IsNullOrWhiteSpace(ConversationSearchText))
            items = items.Take(MaxConversationSearchResults);
        // The query is materialized first, so the collection is replaced in one step and the lazy
        // query never reads a list that is changing.
        FilteredConversations.ReplaceAll(items.ToList());
    }

    /// <summary>Moves one conversation to its sorted place in the shown list, or in or out of it.</summary>
    private void UpdateConversationInFilteredList(ConversationItem conversation)
    {
        // With a search active, the conversation may enter or leave the results or the cap, so the
        // whole list is rebuilt.
        if (!string.IsNullOrWhiteSpace(ConversationSearchText))
        {
            RefreshFilteredConversations();
            return;
        }

        var currentIndex = FilteredConversations.IndexOf(conversation);
        // The shown list is sorted again with this conversation in it, to find its target index.
        // With [A pinned, B at 500, C at 300] and C updated to 900, the sort gives [A, C, B], so C
        // moves from 2 to 1. Because the sort is stable and the conversation is appended last, it
        // goes after the items whose keys equal its own.
        var sorted = SortConversations(FilteredConversations.Where(item => !ReferenceEquals(item, conversation)).Append(conversation)).ToList();
        var targetIndex = sorted.IndexOf(conversation);
        // A conversation not yet shown is inserted; one that is already in place is left alone.
        if (currentIndex < 0)
            FilteredConversations.Insert(targetIndex, conversation);
        else if (currentIndex != targetIndex)
            FilteredConversations.Move(currentIndex, targetIndex);
    }

    private void UpdateConversationLastMessageState(ConversationItem conversation, ChatMessage message)
    {
        // For an own message the status is shown and the sender name is cleared; for another
        // member's message the sender is shown and the status is cleared.
        conversation.IsLastMessageMine = message.IsMine;
        conversation.LastMessageStatus = message.IsMine ? message.Status : "";
        conversation.LastMessageSenderName = message.IsMine ? "" : message.SenderLabel;
    }

    /// <summary>
    /// Called after any change to unread or mute, so the total, the badge text and the taskbar
    /// badge stay in step.
    /// </summary>
    private void NotifyConversationListStateChanged()
    {
        OnPropertyChanged(nameof(TotalUnread));
        OnPropertyChanged(nameof(TotalUnreadBadgeValue));
        UpdateTaskbarBadge();
    }

    private ConversationItem EnsureFriendConversation(FriendItem friend)
    {
        // Needs CurrentUser to be set. It returns the stored entry for this private ConvId, or a
        // new item that is not added to any list, so the caller must add it.
        var convId = ConvIdUtil.BuildPrivate(CurrentUser!.UserId, friend.FriendId);
        return Conversations.FirstOrDefault(item => item.ConvId == convId) ?? new ConversationItem
        {
            ConvId = convId,
            TargetId = friend.FriendId,
            IsGroup = false,
            Name = friend.DisplayName,
            AvatarUrl = friend.Avatar ?? "",
            LastMessage = "点击开始聊天",
            UpdatedAt = DateTimeOffset.Now.ToUnixTimeMilliseconds()
        };
    }

    /// <summary>
    /// A conversation that reached this account only as a message (no list entry yet) is added
    /// with what the message tells: the peer for a private chat, the group id for a group.
    /// </summary>
    private ConversationItem EnsureConversationForMessage(ChatMessage message, bool isGroup)
    {
        // A known ConvId returns the entry as it is, and none of the message's fields are applied
        // to it.
        var conversation = Conversations.FirstOrDefault(item => item.ConvId == message.ConvId);
        if (conversation is not null)
            return conversation;

        // For a group, ToUid holds the group id. For a private chat the peer is the other party:
        // with 7 and 9, a message from 7 to 9 marked as own gives 9, and a message from 9 to 7 not
        // marked as own also gives 9.
        var targetId = isGroup ? message.ToUid : message.IsMine ? message.ToUid : message.FromUid;
        conversation = new ConversationItem
        {
            ConvId = message.ConvId,
            TargetId = targetId,
            IsGroup = isGroup,
            Name = isGroup ? "群聊" : message.IsMine ? "好友" : message.SenderLabel,
            UpdatedAt = message.Timestamp
        };
        // The entry is added to Conversations only; the shown list is updated by the caller.
        Conversations.Add(conversation);
        return conversation;
    }

    // ---------------- 打开 / 关闭会话 ----------------

    public async Task SelectConversationAsync(ConversationItem conversation)
    {
        // Each open takes a new version, and every await below is followed by a check. If A opens
        // as 5 and B opens as 6 while A's local load is still pending, A sees 6 ≠ 5 and stops, so
        // it never overwrites B's messages.
        var version = ++_conversationOpenVersion;
        // The draft of the conversation being left is kept on this machine.
        if (SelectedConversation is { } previous && !ReferenceEquals(previous, conversation))
            await _chatRepository.UpsertConversationAsync(previous);
        // A conversation that came from outside the list is added and placed in sorted order in
        // the shown list.
        if (!Conversations.Contains(conversation))
        {
            Conversations.Add(conversation);
            UpdateConversationInFilteredList(conversation);
        }

        ReplyToMessage = null;
        ClearMessageSelection();
        CloseInlinePanels();
        // The notice is cleared before the selection is set, so the header refresh shows no stale
        // notice from the previous group.
        _selectedGroupNotice = "";
        SelectedConversation = conversation;
        RestoreComposerDraft(conversation);
        Messages.Clear();
        FilteredMessages.Clear();
        // Older pages are assumed to exist until a load shows otherwise.
        _hasOlderMessages = true;
        RaiseMessageStateChanged();

        // Local history is shown before the network call, so the window fills at once.
        var local = await _chatRepository.LoadMessagesAsync(conversation.ConvId, 0, InitialMessageLoadLimit);
        if (version != _conversationOpenVersion)
            return;
        ShowMessages(local);

        try
        {
            // The first page from the server, at offset 0, with the same limit as the local load.
            var remote = await _api.GetMessagesAsync(conversation.ConvId, 0, "", InitialMessageLoadLimit, _sessionCts.Token);
            if (version != _conversationOpenVersion)
                return;
            // Server messages are merged with the ones already on screen; screen messages that the
            // merge did not return, matched by MessageId, are kept, and all are ordered by
            // Timestamp.
            var merged = await MergeServerMessagesAsync(conversation, remote);
            ShowMessages(merged.Concat(Messages.Where(message => !merged.Any(item => item.MessageId == message.MessageId)))
                .OrderBy(message => message.Timestamp).ToList());
            // A full page means older messages may still exist on the server.
            _hasOlderMessages = remote.Count >= InitialMessageLoadLimit;
        }
        catch (OperationCanceledException)
        {
            // A cancelled session ends the open here, without marking anything read.
            return;
        }
        catch (Exception exception)
        {
            // The local history stays on screen; paging falls back to what is cached.
            _hasOlderMessages = local.Count >= InitialMessageLoadLimit;
            AddEvent("HISTORY failed: " + exception.Message);
        }

        // Checked again before the read report, because the repository await inside the catch path
        // may have let another open start.
        if (version != _conversationOpenVersion)
            return;
        await MarkConversationReadAsync(conversation);
        if (conversation.IsGroup)
        {
            // The group id is TargetId, or ConvId when TargetId is not positive.
            var groupId = conversation.TargetId > 0 ? conversation.TargetId : conversation.ConvId;
            // Not awaited: the notice load checks its own revision and the selection before it
            // writes.
            _ = LoadSelectedGroupNoticeAsync(conversation, groupId);
            EnsureMentionMembersLoading(groupId);
        }
    }

    public void CloseSelectedConversation()
    {
        // The draft of the conversation being left is kept on this machine.
        if (SelectedConversation is { } previous)
            _ = _chatRepository.UpsertConversationAsync(previous);
        // Not awaited, so the save can still be running while the selection is reset.
        ResetSelectedConversation();
    }

    /// <summary>Leaves the open conversation without storing it (it is being deleted or cleared).</summary>
    private void ResetSelectedConversation()
    {
        // Bumping the version makes any SelectConversationAsync still pending stop at its next
        // check.
        ++_conversationOpenVersion;
        ReplyToMessage = null;
        ClearMessageSelection();
        CloseInlinePanels();
        SelectedConversation = null;
        RestoreComposerDraft(null);
        Messages.Clear();
        FilteredMessages.Clear();
        RaiseMessageStateChanged();
    }

    private async Task LoadSelectedGroupNoticeAsync(ConversationItem conversation, long groupId)
    {
        // Each load takes a new revision; a realtime notice update also bumps it, so an older
        // detail answer is dropped.
        var revision = ++_groupNoticeRevision;
        try
        {
            var group = await _api.GetGroupDetailAsync(groupId, _sessionCts.Token);
            // A later load or a switch to another conversation makes this answer stale.
            if (revision != _groupNoticeRevision || !ReferenceEquals(SelectedConversation, conversation))
                return;
            SetSelectedGroupNotice(group?.Notice);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            AddEvent("GROUP_NOTICE failed: " + exception.Message);
        }
    }

    private void SetSelectedGroupNotice(string? notice)
    {
        // Null becomes "", and surrounding whitespace is removed before it is shown.
        _selectedGroupNotice = notice?.Trim() ?? "";
        OnPropertyChanged(nameof(HasSelectedGroupNotice));
        OnPropertyChanged(nameof(SelectedGroupNoticePreview));
    }

    private void Realtime_GroupEventReceived(GroupSystemEvent groupEvent)
    {
        // The work runs through the dispatcher because it touches bound collections and
        // properties; RunAsync is not awaited, so the handler returns at once.
        _dispatcher.RunAsync(() =>
        {
            AddEvent($"GROUP_EVENT {groupEvent.GroupId} {groupEvent.EventName}");
            _ = RefreshContactsAndGroupsAsync();
            var conversation = SelectedConversation;
            // Only an open group conversation with the same id takes the notice and the @ list
            // reset.
            if (conversation is not { IsGroup: true })
                return;
            var groupId = conversation.TargetId > 0 ? conversation.TargetId : conversation.ConvId;
            if (groupId != groupEvent.GroupId)
                return;
            // The notice is replaced only when the event carries a "notice" property; the revision
            // bump stops a detail load still in flight from overwriting it.
            if (groupEvent.Extra.TryGetPropertyValue("notice", out var notice))
            {
                ++_groupNoticeRevision;
                SetSelectedGroupNotice(notice?.ToString());
            }
            // Membership changes invalidate the @ list; it is loaded again on next use.
            _mentionMembersGroupId = 0;
        });
    }

    // ---------------- 已读 / 未读 ----------------

    /// <summary>
    /// Reports the conversation as read and clears the unread badge: the server takes the newest id
    /// sent as "read up to here" (the newest on screen, or for a conversation not open its newest
    /// message); the sender then sees "已读" on them.
    /// </summary>
    public async Task MarkConversationReadAsync(ConversationItem conversation)
    {
        // Only the open conversation has messages on screen to report: those from others, not yet
        // "read", and with an id. Any other conversation gets an empty list.
        var unreadMessages = ReferenceEquals(conversation, SelectedConversation)
            ? Messages.Where(message => !message.IsMine && message.Status != "read" && !string.IsNullOrWhiteSpace(message.MessageId)).ToList()
            : [];
        // Nothing is unread in either form, so no request is sent.
        if (conversation.Unread == 0 && unreadMessages.Count == 0)
            return;

        // The badge is cleared and stored before the server call, and it is not restored if the
        // report fails.
        conversation.Unread = 0;
        NotifyConversationListStateChanged();
        await _chatRepository.UpsertConversationAsync(conversation);
        try
        {
            // With nothing unread on screen, the server's newest single message is used as the
            // read marker.
            var readMessages = unreadMessages.Count > 0 ? unreadMessages
                : await _api.GetMessagesAsync(conversation.ConvId, 0, "", 1, _sessionCts.Token);
            await _realtime.SendReadAsync(conversation.ConvId, readMessages.Select(message => message.MessageId).ToList());
            // Only the messages on screen are marked read locally and start burning; a message
            // fetched as the marker is not changed.
            foreach (var message in unreadMessages)
            {
                message.Status = "read";
                // Text burns once read here; an attachment only once it is opened.
                if (!message.HasAttachment)
                    StartBurnCountdown(message);
            }
            await _chatRepository.SaveMessagesAsync(unreadMessages);
        }
        catch (Exception exception)
        {
            AddEvent("READ failed: " + exception.Message);
        }
    }

    private void Realtime_UnreadSynced(ConversationUnreadSyncEvent sync)
    {
        _dispatcher.RunAsync(async () =>
        {
            // Conversations not in the list are skipped, and none is created for them.
            foreach (var (convId, unread) in sync.UnreadByConversation)
            {
                var conversation = Conversations.FirstOrDefault(item => item.ConvId == convId);
                // The open conversation is being read right now, so it keeps no badge.
                if (conversation is null || ReferenceEquals(conversation, SelectedConversation))
                    continue;
                conversation.Unread = unread;
                await _chatRepository.UpsertConversationAsync(conversation);
            }
            NotifyConversationListStateChanged();
        });
    }

    // ---------------- 置顶 / 免打扰 / 删除 ----------------

    /// <summary>The server is updated first; on failure the conversation keeps its state and a notice is shown.</summary>
    public async Task SetConversationPinAsync(ConversationItem conversation, bool isPinned)
    {
        try
        {
            // Null leaves the mute and burn settings as they are; only the pin is changed.
            await _api.UpdateConversationSettingsAsync(conversation.ConvId, isPinned: isPinned, isMuted: null, burnSeconds: null, _sessionCts.Token);
            conversation.IsPinned = isPinned;
            await _chatRepository.UpsertConversationAsync(conversation);
            // Pinning changes the sort key, so the entry moves in the shown list.
            UpdateConversationInFilteredList(conversation);
            ShowInfo(isPinned ? "已置顶" : "已取消置顶");
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            ShowInfo("设置置顶失败：" + exception.Message);
        }
    }

    public async Task SetConversationMuteAsync(ConversationItem conversation, bool isMuted)
    {
        try
        {
            await _api.UpdateConversationSettingsAsync(conversation.ConvId, isPinned: null, isMuted: isMuted, burnSeconds: null, _sessionCts.Token);
            conversation.IsMuted = isMuted;
            await _chatRepository.UpsertConversationAsync(conversation);
            // Mute changes whether the conversation counts toward TotalUnread, so the total and
            // the badge are raised again.
            NotifyConversationListStateChanged();
            ShowInfo(isMuted ? "已开启免打扰" : "已关闭免打扰");
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            ShowInfo("设置免打扰失败：" + exception.Message);
        }
    }

    /// <summary>Removes the conversation from the list on the server and here, with its local messages.</summary>
    public async Task DeleteConversationAsync(ConversationItem conversation)
    {
        try
        {
            await _api.DeleteConversationAsync(conversation.ConvId, _sessionCts.Token);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            ShowInfo("删除会话失败：" + exception.Message);
            // A server failure returns before any local change, so the conversation stays in the
            // list.
            return;
        }

        // The open conversation is reset without being stored, since its stored copy is deleted
        // below.
        if (ReferenceEquals(SelectedConversation, conversation))
            ResetSelectedConversation();
        Conversations.Remove(conversation);
        // Removed from both lists, because the shown list is not rebuilt from Conversations here.
        FilteredConversations.Remove(conversation);
        await _chatRepository.DeleteConversationAsync(conversation.ConvId);
        NotifyConversationListStateChanged();
        ShowInfo("会话已删除");
    }

    public async Task EndGuestChatByOwnerAsync(long convId)
    {
        // No catch here, so a failure reaches the caller and no notice is shown.
        await _api.EndGuestChatAsync(convId, _sessionCts.Token);
        ShowInfo("访客会话已结束");
    }

    private void Realtime_ConversationEventReceived(ConversationSystemEvent conversationEvent)
    {
        _dispatcher.RunAsync(async () =>
        {
            AddEvent($"CONVERSATION_EVENT {conversationEvent.ConvId} {conversationEvent.EventName}");
            // An event with no content is only logged and adds no message.
            if (string.IsNullOrWhiteSpace(conversationEvent.Content))
                return;
            // A missing MessageId is built from the conversation and the event time: ConvId 42 at
            // 1700 gives "event-42-1700". The id uses the raw Timestamp, even when the message
            // time falls back to now.
            var notice = new ChatMessage
            {
                ConvId = conversationEvent.ConvId,
                MessageId = string.IsNullOrWhiteSpace(conversationEvent.MessageId)
                    ? $"event-{conversationEvent.ConvId}-{conversationEvent.Timestamp}"
                    : conversationEvent.MessageId,
                FromUid = conversationEvent.ActorUid,
                MessageType = "system",
                Content = conversationEvent.Content,
                Timestamp = conversationEvent.Timestamp > 0 ? conversationEvent.Timestamp : DateTimeOffset.Now.ToUnixTimeMilliseconds()
            };
            // The notice goes through the same incoming path as a chat message, which adds the
            // conversation if it is missing.
            await ApplyIncomingMessageAsync(notice, conversationEvent.IsGroup);
        });
    }

    // ---------------- 会话分组 ----------------

    public IReadOnlyList<ConversationFolder> CustomConversationFolders =>
        _conversationFolderStore?.Snapshot.Folders ?? [];

    /// <summary>
    /// A missing store or a conversation with no assignment gives null.
    /// </summary>
    public long? GetConversationFolderId(long convId) =>
        _conversationFolderStore?.Snapshot.Assignments.TryGetValue(convId, out var folderId) == true ? folderId : null;

    public async Task AssignConversationFolderAsync(IEnumerable<ConversationItem> conversations, long? folderId)
    {
        // Needs the folder store to be set; the null-forgiving operator throws if it is not.
        await _conversationFolderStore!.AssignAsync(conversations.Select(item => item.ConvId), folderId);
        // Raised so that views read the store's snapshot again.
        OnPropertyChanged(nameof(CustomConversationFolders));
    }

    public async Task<long> CreateConversationFolderAsync(string name)
    {
        var id = await _conversationFolderStore!.CreateAsync(name);
        OnPropertyChanged(nameof(CustomConversationFolders));
        return id;
    }
}
