/*
 * Runs the message pane of the shell view model. Messages holds the selected conversation's
 * messages oldest first, and FilteredMessages mirrors it for the list, with time separators set on
 * the way. Messages come in through ShowMessages when a conversation opens, LoadOlderMessagesAsync
 * when paging back (the local store merged with the server), and the realtime handlers for new
 * messages, acks, reads, recalls and send failures, each run through the dispatcher. Changes are
 * saved through the chat repository, and the conversation record is updated when the list preview
 * changes. Burn-after-reading messages start a per-message countdown once the peer reads them.
 */
using System.Collections.ObjectModel;
using DraviNia.Models;
using DraviNia.Utilities;

namespace DraviNia.ViewModels;

public sealed partial class ShellViewModel
{
    /// <summary>
    /// Any message with this conversation id goes to the system notifications, not to a
    /// conversation.
    /// </summary>
    private const long SystemNotificationConversationId = 999999;
    /// <summary>A gap longer than this between two messages shows a time line above the later one.</summary>
    private const long TimeSeparatorGapMs = 5 * 60 * 1000;
    /// <summary>
    /// Caps the paging loop in FindMessageForLocateAsync, which runs for page 0 through this value
    /// inclusive.
    /// </summary>
    private const int MaxLocatePages = 50;
    /// <summary>
    /// Holds the cancellation source of each running burn countdown, keyed by message id. An entry
    /// exists only while its countdown runs, and it blocks a second countdown for the same message.
    /// </summary>
    private readonly Dictionary<string, CancellationTokenSource> _burnTimers = new(StringComparer.Ordinal);

    /// <summary>The loaded messages of the selected conversation, oldest first.</summary>
    public ObservableCollection<ChatMessage> Messages { get; } = new();

    /// <summary>What the message list shows; filled from Messages in one step per change.</summary>
    public ObservableRangeCollection<ChatMessage> FilteredMessages { get; } = new();

    /// <summary>
    /// The empty state appears only when a conversation is open and the shown list has nothing in
    /// it, so it stays hidden when nothing is selected.
    /// </summary>
    public bool ShouldShowMessageEmptyState => SelectedConversation is not null && FilteredMessages.Count == 0;

    /// <summary>
    /// The empty text depends on the selected conversation, so RaiseMessageStateChanged raises it
    /// together with the empty-state flag.
    /// </summary>
    public string MessageEmptyText => SelectedConversation?.IsSystemNotification == true
        ? "暂无系统通知"
        : "还没有消息，打个招呼吧";

    /// <summary>
    /// These command properties stay null until InitializeMessageCommands assigns them.
    /// </summary>
    public AsyncRelayCommand CopyMessageCommand { get; private set; } = null!;
    public AsyncRelayCommand CopyImageCommand { get; private set; } = null!;
    public AsyncRelayCommand CopyAttachmentCommand { get; private set; } = null!;
    public AsyncRelayCommand OpenAttachmentCommand { get; private set; } = null!;
    public AsyncRelayCommand SaveAttachmentCommand { get; private set; } = null!;
    public AsyncRelayCommand RedownloadAttachmentCommand { get; private set; } = null!;
    public AsyncRelayCommand ShowAttachmentInFolderCommand { get; private set; } = null!;
    public AsyncRelayCommand RetryCommand { get; private set; } = null!;
    public AsyncRelayCommand ReplyMessageCommand { get; private set; } = null!;
    public AsyncRelayCommand RecallMessageCommand { get; private set; } = null!;
    public AsyncRelayCommand DeleteMessageCommand { get; private set; } = null!;
    public AsyncRelayCommand EnterMessageSelectionCommand { get; private set; } = null!;
    public AsyncRelayCommand ToggleMessageSelectionCommand { get; private set; } = null!;
    public AsyncRelayCommand CancelMessageSelectionCommand { get; private set; } = null!;

    /// <summary>
    /// Each second lambda gates its command on the bound message by pattern-matching the parameter.
    /// Commands built without one check the parameter inside their body instead.
    /// </summary>
    private void InitializeMessageCommands()
    {
        CopyMessageCommand = new AsyncRelayCommand(CopyMessageAsync, parameter => parameter is ChatMessage { CanCopyText: true });
        CopyImageCommand = new AsyncRelayCommand(CopyImageAsync, parameter => parameter is ChatMessage { CanCopyImage: true });
        CopyAttachmentCommand = new AsyncRelayCommand(CopyAttachmentAsync, parameter => parameter is ChatMessage { HasAttachment: true });
        OpenAttachmentCommand = new AsyncRelayCommand(OpenAttachmentAsync, CanOpenAttachmentParameter);
        SaveAttachmentCommand = new AsyncRelayCommand(SaveAttachmentAsync, parameter => parameter is ChatMessage { CanSaveAttachment: true });
        RedownloadAttachmentCommand = new AsyncRelayCommand(RedownloadAttachmentAsync, parameter => parameter is ChatMessage { HasAttachment: true });
        ShowAttachmentInFolderCommand = new AsyncRelayCommand(ShowAttachmentInFolderAsync, parameter => parameter is ChatMessage { HasAttachment: true });
        // Only my own messages in status "failed" can be retried; Realtime_SendFailed is what sets
        // that status.
        RetryCommand = new AsyncRelayCommand(RetryMessageAsync, parameter => parameter is ChatMessage { IsMine: true, Status: "failed" });
        ReplyMessageCommand = new AsyncRelayCommand(parameter =>
        {
            // System notices cannot be replied to. Any other message becomes the pending reply.
            if (parameter is ChatMessage { IsSystemNotice: false } message)
                ReplyToMessage = message;
            return Task.CompletedTask;
        });
        // The predicate only checks ownership. The time limit is checked in RecallMessageAsync so
        // the user gets an explanation.
        RecallMessageCommand = new AsyncRelayCommand(RecallMessageAsync, parameter => parameter is ChatMessage { IsMine: true });
        DeleteMessageCommand = new AsyncRelayCommand(parameter =>
            parameter is ChatMessage message ? DeleteMessagesAsync([message]) : Task.CompletedTask);
        EnterMessageSelectionCommand = new AsyncRelayCommand(parameter =>
        {
            // Selection mode is entered even without a selectable message; the pressed message is
            // preselected only when it can be selected.
            IsMessageSelectionMode = true;
            if (parameter is ChatMessage { CanSelect: true } message)
                message.IsSelected = true;
            RaiseSelectionChanged();
            return Task.CompletedTask;
        });
        ToggleMessageSelectionCommand = new AsyncRelayCommand(parameter =>
        {
            if (parameter is ChatMessage { CanSelect: true } message)
            {
                message.IsSelected = !message.IsSelected;
                RaiseSelectionChanged();
            }
            return Task.CompletedTask;
        });
        CancelMessageSelectionCommand = new AsyncRelayCommand(() =>
        {
            ClearMessageSelection();
            return Task.CompletedTask;
        });
    }

    private void RaiseMessageStateChanged()
    {
        OnPropertyChanged(nameof(ShouldShowMessageEmptyState));
        OnPropertyChanged(nameof(MessageEmptyText));
    }

    // ---------------- 显示消息 ----------------

    private void ShowMessages(IReadOnlyList<ChatMessage> messages)
    {
        // Senders are filled in before the messages reach the view, so the first render already
        // has names and cached avatars.
        if (SelectedConversation is { } conversation)
        {
            foreach (var message in messages)
                EnrichMessageSender(message, conversation, true);
        }
        // The shown list is rebuilt once, after all messages are in.
        _suppressMessageFilterRefresh = true;
        // While the flag is set, each AddMessageToCurrentView call reaches RefreshMessageFilter,
        // which returns early. The finally resets the flag even if an add throws, so later single
        // adds refresh again.
        try
        {
            Messages.Clear();
            foreach (var message in messages)
                AddMessageToCurrentView(message);
        }
        finally
        {
            _suppressMessageFilterRefresh = false;
        }
        // One rebuild covers the whole batch.
        RefreshMessageFilter();
    }

    /// <summary>Rebuilds the shown list from Messages and marks where a time line goes.</summary>
    private void RefreshMessageFilter()
    {
        if (_suppressMessageFilterRefresh)
            return;
        // Separators are computed over the full ordered list before the snapshot is copied into
        // the shown list.
        UpdateTimeSeparators(Messages);
        FilteredMessages.ReplaceAll(Messages.ToList());
        RaiseMessageStateChanged();
    }

    /// <summary>
    /// The list must be oldest first. For timestamps 0, 60000 and 400000 ms, the first gets a
    /// separator, the second does not (a 60000 gap is not over 300000), and the third does (a
    /// 340000 gap).
    /// </summary>
    private static void UpdateTimeSeparators(IList<ChatMessage> messages)
    {
        for (var index = 0; index < messages.Count; index++)
        {
            messages[index].ShowTimeSeparator = index == 0 ||
                messages[index].Timestamp - messages[index - 1].Timestamp > TimeSeparatorGapMs;
        }
    }

    /// <summary>Adds a message of the selected conversation in time order, once per message id.</summary>
    private void AddMessageToCurrentView(ChatMessage message)
    {
        // A message whose id is already loaded is ignored, so a repeat delivery never adds a
        // second bubble.
        if (Messages.Any(item => item.MessageId == message.MessageId))
            return;
        var index = Messages.Count;
        // Walks back from the end past messages strictly newer than this one. Equal timestamps
        // keep arrival order. For timestamps 10, 20 and 30, a message at 25 goes to index 2.
        while (index > 0 && Messages[index - 1].Timestamp > message.Timestamp)
            index--;
        Messages.Insert(index, message);
        // Only the new message's separator is set here. When it lands before another message, the
        // full refresh below recomputes that next message too.
        message.ShowTimeSeparator = index == 0 || message.Timestamp - Messages[index - 1].Timestamp > TimeSeparatorGapMs;
        // The fast path covers the common case of a message appended at the end outside a batch:
        // one add instead of a rebuild. An insert in the middle, or any add during a batch, goes
        // to RefreshMessageFilter.
        if (index == Messages.Count - 1 && !_suppressMessageFilterRefresh)
        {
            FilteredMessages.Add(message);
            RaiseMessageStateChanged();
        }
        else
        {
            RefreshMessageFilter();
        }
    }

    private void RemoveMessagesFromView(IReadOnlyCollection<string> messageIds)
    {
        // The matches are copied to a list first because Messages is changed while they are
        // removed.
        foreach (var message in Messages.Where(item => messageIds.Contains(item.MessageId)).ToList())
            Messages.Remove(message);
        RefreshMessageFilter();
    }

    /// <summary>
    /// Fills in who sent the message: my own name and avatar, the peer of a private chat, or the
    /// group member from the loaded member list. loadAvatar also fetches the avatar image.
    /// </summary>
    private void EnrichMessageSender(ChatMessage message, ConversationItem conversation, bool loadAvatar)
    {
        string? avatarUrl;
        if (message.IsMine)
        {
            // A name already on the message is kept; only a blank one is filled from the signed-in
            // user.
            if (string.IsNullOrWhiteSpace(message.SenderName))
                message.SenderName = CurrentUser?.DisplayName ?? "";
            avatarUrl = CurrentUser?.Avatar;
        }
        else if (!conversation.IsGroup)
        {
            // In a private chat, any sender other than me is the conversation's peer.
            if (string.IsNullOrWhiteSpace(message.SenderName))
                message.SenderName = conversation.DisplayName;
            avatarUrl = conversation.AvatarUrl;
        }
        else
        {
            // The loaded member list is used only if it belongs to this group. The group id is
            // TargetId when positive, otherwise ConvId. With no match, the name stays as it is and
            // there is no avatar.
            var member = _mentionMembersGroupId == (conversation.TargetId > 0 ? conversation.TargetId : conversation.ConvId)
                ? _mentionMembers.FirstOrDefault(item => item.UserId == message.FromUid)
                : null;
            if (member is not null && string.IsNullOrWhiteSpace(message.SenderName))
                message.SenderName = member.DisplayName;
            avatarUrl = member?.Avatar;
        }

        // The trimmed URL is both the cache key and the value LoadMessageAvatarAsync compares
        // against, so both places must use the same form.
        var normalizedUrl = avatarUrl?.Trim() ?? "";
        message.SenderAvatarUrl = normalizedUrl;
        if (string.IsNullOrWhiteSpace(normalizedUrl))
            return;
        // A cached image is applied at once. Otherwise the fetch runs without being awaited, and
        // only when loadAvatar asks for it.
        if (_avatarImagesByUrl.TryGetValue(normalizedUrl, out var cached))
            message.SenderAvatarImage = cached;
        else if (loadAvatar)
            _ = LoadMessageAvatarAsync(message, normalizedUrl);
    }

    private async Task LoadMessageAvatarAsync(ChatMessage message, string avatarUrl)
    {
        try
        {
            var image = await _avatarCache.GetAvatarAsync(avatarUrl, _sessionCts.Token);
            // The image is cached before the dispatcher step, so other messages with the same URL
            // find it in _avatarImagesByUrl from then on.
            _avatarImagesByUrl[avatarUrl] = image;
            await _dispatcher.RunAsync(() =>
            {
                // The image is applied only if the message still points at this URL, since it may
                // have been enriched again while the fetch ran.
                if (message.SenderAvatarUrl == avatarUrl)
                    message.SenderAvatarImage = image;
            });
        }
        catch
        {
            // The bubble keeps the initial when an avatar cannot be loaded.
        }
    }

    // ---------------- 历史消息 ----------------

    /// <summary>
    /// Loads the page of OlderMessagePageSize messages before the oldest one shown, from this
    /// machine and the server, and returns how many were added.
    /// </summary>
    public async Task<int> LoadOlderMessagesAsync()
    {
        // The conversation is captured so that a conversation switch during the awaits cannot
        // redirect this load.
        var conversation = SelectedConversation;
        // Returns 0 when no conversation is open, a load is already running, or the history has
        // ended. FindMessageForLocateAsync treats 0 as "stop".
        if (conversation is null || _isLoadingOlderMessages || !_hasOlderMessages)
            return 0;

        _isLoadingOlderMessages = true;
        // The open version is taken before any await. A different version later means another
        // conversation was opened, and the page is dropped.
        var version = _conversationOpenVersion;
        try
        {
            // The oldest shown message is the paging cursor. With nothing shown, both values fall
            // back to defaults.
            var before = Messages.Count > 0 ? Messages[0].Timestamp : 0;
            var beforeId = Messages.Count > 0 ? Messages[0].MessageId : "";
            // The local page is read first so there is still something to show if the server call
            // fails.
            var page = await _chatRepository.LoadMessagesAsync(conversation.ConvId, before, OlderMessagePageSize, beforeId);
            try
            {
                var remote = await _api.GetMessagesAsync(conversation.ConvId, before, beforeId, OlderMessagePageSize, _sessionCts.Token);
                // Server messages win. A local message is kept only if the remote page lacks its
                // id, and the result is sorted oldest first. For example, remote 2 and 3 plus
                // local 1 and 2 become 1, 2 (server copy), 3.
                page = (await MergeServerMessagesAsync(conversation, remote))
                    .Concat(page.Where(local => remote.All(item => item.MessageId != local.MessageId)))
                    .OrderBy(message => message.Timestamp)
                    .ToList();
                // A full page from the server means more may exist. A shorter page ends the
                // paging.
                _hasOlderMessages = remote.Count >= OlderMessagePageSize;
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                _hasOlderMessages = page.Count >= OlderMessagePageSize;
                AddEvent("HISTORY failed: " + exception.Message);
            }

            if (version != _conversationOpenVersion)
                return 0;
            // Messages already shown, for example ones that arrived live during the load, are not
            // inserted twice.
            var added = page.Where(message => Messages.All(item => item.MessageId != message.MessageId)).ToList();
            foreach (var message in added)
                EnrichMessageSender(message, conversation, true);
            // The messages go in at the front in their order, so they stay older than everything
            // already shown.
            for (var index = 0; index < added.Count; index++)
                Messages.Insert(index, added[index]);
            if (added.Count > 0)
            {
                // A full recompute is needed because the previous first message had a separator
                // only for being first, and it may lose it now.
                UpdateTimeSeparators(Messages);
                // The shown list gets the same block at its head instead of a full rebuild, which
                // keeps the rest of the list as it is.
                FilteredMessages.InsertRange(0, added);
                RaiseMessageStateChanged();
                // Older messages still unread on the server are read now that they are shown.
                await MarkConversationReadAsync(conversation);
            }
            return added.Count;
        }
        finally
        {
            // The busy flag is cleared on every exit: a stale page, an error, or cancellation.
            _isLoadingOlderMessages = false;
        }
    }

    /// <summary>
    /// Takes a history page from the server: my own messages are marked as mine, local state that
    /// the server does not know (a downloaded copy) is kept, messages deleted, cleared or burned
    /// here are left out, and the page is cached here.
    /// </summary>
    private async Task<List<ChatMessage>> MergeServerMessagesAsync(ConversationItem conversation, IEnumerable<ChatMessage> remote)
    {
        var merged = new List<ChatMessage>();
        // WithoutDeletedAsync drops messages removed on this machine, so a delete, clear or burn
        // is not undone by the server.
        foreach (var item in await _chatRepository.WithoutDeletedAsync(remote))
        {
            var message = WithOwner(item);
            // The shown copy stays (with the server's status) unless the server knows it
            // differently: recalled, or at the time the server gave it.
            var shown = Messages.FirstOrDefault(existing => existing.MessageId == message.MessageId);
            // The shown instance is reused only when type and timestamp match. A recall changes
            // the type to "recall", so in that case the server's object replaces the shown one.
            if (shown is not null && shown.MessageType == message.MessageType && shown.Timestamp == message.Timestamp)
            {
                shown.Status = message.Status;
                // Keeping the shown instance keeps its bindings and local-only state; only the
                // status is taken from the server.
                message = shown;
            }
            EnrichMessageSender(message, conversation, true);
            merged.Add(message);
        }
        // The whole merged page, reused instances included, is written back to the local store.
        await _chatRepository.SaveMessagesAsync(merged);
        return merged;
    }

    /// <summary>
    /// Finds the message in the selected conversation, opening its conversation and paging back
    /// through older history until it turns up or the history ends.
    /// </summary>
    public async Task<ChatMessage?> FindMessageForLocateAsync(ChatMessage message)
    {
        // The conversation is switched only for a positive ConvId that differs from the current
        // one. Otherwise the search runs in the current conversation, and an unknown conversation
        // gives null.
        if (SelectedConversation?.ConvId != message.ConvId && message.ConvId > 0)
        {
            var conversation = Conversations.FirstOrDefault(item => item.ConvId == message.ConvId);
            if (conversation is null)
                return null;
            await SelectConversationAsync(conversation);
        }

        for (var page = 0; page <= MaxLocatePages; page++)
        {
            // The search runs on the shown list, so a found message can be scrolled to directly.
            var found = FilteredMessages.FirstOrDefault(item => item.MessageId == message.MessageId);
            if (found is not null)
                return found;
            // Newer than the newest shown means paging back cannot find it.
            if (Messages.Count > 0 && message.Timestamp > 0 && message.Timestamp > Messages[^1].Timestamp)
                return null;
            // A load that adds nothing ends the search, whether the history is exhausted, a load
            // is already running, or the conversation changed.
            if (await LoadOlderMessagesAsync() <= 0)
                return null;
        }
        return null;
    }

    /// <summary>Clears this conversation's history on this machine only.</summary>
    public async Task ClearSelectedConversationMessagesAsync()
    {
        if (SelectedConversation is not { } conversation)
            return;
        // The store is cleared first, then the view and the preview.
        await _chatRepository.ClearConversationMessagesAsync(conversation.ConvId);
        Messages.Clear();
        FilteredMessages.Clear();
        conversation.LastMessage = "";
        await _chatRepository.UpsertConversationAsync(conversation);
        // With no older pages left, LoadOlderMessagesAsync cannot refill the cleared view from the
        // server.
        _hasOlderMessages = false;
        RaiseMessageStateChanged();
        ShowInfo("聊天记录已清空");
    }

    // ---------------- 多选 / 删除 ----------------

    public bool IsMessageSelectionMode
    {
        get => _isMessageSelectionMode;
        private set => SetProperty(ref _isMessageSelectionMode, value);
    }

    /// <summary>
    /// Selection is read from the shown list and copied, so callers can change the collections
    /// while they use the result.
    /// </summary>
    public IEnumerable<ChatMessage> SelectedMessages() => FilteredMessages.Where(message => message.IsSelected).ToList();

    public bool HasSelectedMessages => FilteredMessages.Any(message => message.IsSelected);

    public int SelectedMessageCount => FilteredMessages.Count(message => message.IsSelected);

    public string MessageSelectionSummary => $"已选择 {SelectedMessageCount} 条消息";

    private void RaiseSelectionChanged()
    {
        OnPropertyChanged(nameof(HasSelectedMessages));
        OnPropertyChanged(nameof(SelectedMessageCount));
        OnPropertyChanged(nameof(MessageSelectionSummary));
    }

    public void ClearMessageSelection()
    {
        // Both collections are walked, so a selected item held in only one of them is still
        // unselected.
        foreach (var message in Messages.Concat(FilteredMessages).Where(item => item.IsSelected))
            message.IsSelected = false;
        IsMessageSelectionMode = false;
        RaiseSelectionChanged();
    }

    /// <summary>Deletes the selected messages from this machine only; the other side keeps them.</summary>
    public async Task DeleteSelectedMessagesAsync()
    {
        // The selection is copied before deleting, because the removal changes FilteredMessages.
        var selected = SelectedMessages().ToList();
        await DeleteMessagesAsync(selected);
        // Clearing runs after the delete, which also leaves selection mode.
        ClearMessageSelection();
    }

    private async Task DeleteMessagesAsync(IReadOnlyCollection<ChatMessage> messages)
    {
        if (messages.Count == 0)
            return;
        // Ids are compared ordinally, as in _burnTimers.
        var ids = messages.Select(message => message.MessageId).ToHashSet(StringComparer.Ordinal);
        // Storage is deleted before the view, so a failed delete leaves the bubbles in place.
        await _chatRepository.DeleteMessagesAsync(ids);
        RemoveMessagesFromView(ids);
        if (SelectedConversation is { } conversation)
        {
            // The preview falls back to the new last message. When nothing is left, the preview is
            // blank and its status is not updated.
            var last = Messages.LastOrDefault();
            conversation.LastMessage = last?.DisplayContent ?? "";
            if (last is not null)
                UpdateConversationLastMessageState(conversation, last);
            await _chatRepository.UpsertConversationAsync(conversation);
        }
        ShowInfo($"已删除 {messages.Count} 条消息");
    }

    // ---------------- 撤回 ----------------

    /// <summary>
    /// Recall works on my own sent messages within five minutes (ChatMessage.CanRecall); the
    /// server tells every device, mine included, to replace the message with a notice.
    /// </summary>
    private async Task RecallMessageAsync(object? parameter)
    {
        if (parameter is not ChatMessage message)
            return;
        // The check is made here and not in the command predicate, so a late attempt gets an
        // explanation instead of a disabled menu item.
        if (!message.CanRecall)
        {
            ShowInfo("只能撤回 5 分钟内发送成功的消息");
            return;
        }

        try
        {
            // Nothing changes locally here. The bubble is replaced only when
            // Realtime_MessageRecalled receives the server's event.
            await _realtime.SendRecallAsync(message.ConvId, message.MessageId);
        }
        catch (Exception exception)
        {
            ShowInfo("撤回失败：" + exception.Message);
        }
    }

    private void Realtime_MessageRecalled(MessageRecallEvent recall)
    {
        _dispatcher.RunAsync(async () =>
        {
            // The notice keeps the recalled message's id, so it overwrites the original in storage
            // and in the view. It reuses the shown timestamp to keep its place, then falls back to
            // the event's time, then to now.
            var notice = new ChatMessage
            {
                ConvId = recall.ConvId,
                MessageId = recall.MessageId,
                FromUid = recall.ActorUid,
                MessageType = "recall",
                Content = recall.ActorUid == CurrentUser?.UserId ? "你撤回了一条消息" : recall.Content,
                Timestamp = Messages.FirstOrDefault(item => item.MessageId == recall.MessageId)?.Timestamp
                    ?? (recall.Timestamp > 0 ? recall.Timestamp : DateTimeOffset.Now.ToUnixTimeMilliseconds()),
                IsMine = recall.ActorUid == CurrentUser?.UserId,
                Status = "sent"
            };
            // Whether the recalled message was the latest one decides if the list's preview changes.
            var latest = await _chatRepository.LoadMessagesAsync(recall.ConvId, 0, 1);
            // The latest message is loaded before the notice is saved, so it reflects what was
            // newest before the recall.
            await _chatRepository.SaveMessageAsync(notice);

            var index = Messages.ToList().FindIndex(item => item.MessageId == recall.MessageId);
            if (index >= 0)
            {
                // Replacing the item at the same index keeps the order; the refresh then rebuilds
                // the shown list and its separators.
                Messages[index] = notice;
                RefreshMessageFilter();
            }
            // A reply draft pointing at the recalled message is dropped.
            if (ReplyToMessage?.MessageId == recall.MessageId)
                ReplyToMessage = null;

            var conversation = Conversations.FirstOrDefault(item => item.ConvId == recall.ConvId);
            // The preview changes only if the recalled message was the newest one in the store.
            if (conversation is not null && latest.Count == 1 && latest[0].MessageId == recall.MessageId)
            {
                conversation.LastMessage = notice.DisplayContent;
                await _chatRepository.UpsertConversationAsync(conversation);
            }
        });
    }

    // ---------------- 收消息 ----------------

    private void Realtime_MessageReceived(ChatMessage message)
    {
        // Both the group check and the apply run on the dispatcher, where Conversations and
        // Messages are used.
        _dispatcher.RunAsync(() => ApplyIncomingMessageAsync(message, IsGroupMessage(message)));
    }

    /// <summary>A private conversation id is built from both user ids; anything else is a group.</summary>
    private bool IsGroupMessage(ChatMessage message)
    {
        // A known conversation decides. For an unknown one, the id is tested as a private pair
        // with the current user, and with no user signed in the message counts as a group message.
        var existing = Conversations.FirstOrDefault(item => item.ConvId == message.ConvId);
        if (existing is not null)
            return existing.IsGroup;
        return CurrentUser is null || !ConvIdUtil.TryGetPrivatePeer(message.ConvId, CurrentUser.UserId, out _);
    }

    /// <summary>The realtime and HTTP readers cannot know who is signed in, so ownership is settled here.</summary>
    private ChatMessage WithOwner(ChatMessage message)
    {
        // When IsMine is already right, the same instance is returned. Otherwise a copy is made
        // with the listed fields, and any other property starts at its default.
        var isMine = CurrentUser is not null && message.FromUid == CurrentUser.UserId;
        if (message.IsMine == isMine)
            return message;
        return new ChatMessage
        {
            ConvId = message.ConvId,
            MessageId = message.MessageId,
            FromUid = message.FromUid,
            ToUid = message.ToUid,
            MessageType = message.MessageType,
            PayloadJson = message.PayloadJson,
            Content = message.Content,
            ReplyToJson = message.ReplyToJson,
            SenderName = message.SenderName,
            Timestamp = message.Timestamp,
            Status = message.Status,
            IsMine = isMine
        };
    }

    /// <summary>
    /// One path for everything that arrives: a new message from someone, a copy of my own message
    /// sent on another device, or the server's ack of my message (same id, status "sent").
    /// </summary>
    private async Task ApplyIncomingMessageAsync(ChatMessage incoming, bool isGroup)
    {
        // Nothing is applied once the view model is disposed or no user is signed in.
        if (CurrentUser is null || _disposed)
            return;
        var message = WithOwner(incoming);
        // System notifications never reach a conversation or the message store.
        if (message.ConvId == SystemNotificationConversationId)
        {
            AddSystemNotification(new SystemNotificationItem(message));
            return;
        }

        var conversation = EnsureConversationForMessage(message, isGroup);
        // Shown messages are searched only when this is the open conversation, so acks for other
        // conversations take the new-message path.
        var shown = ReferenceEquals(conversation, SelectedConversation)
            ? Messages.FirstOrDefault(item => item.MessageId == message.MessageId)
            : null;
        if (shown is not null)
        {
            // The ack: the server only confirms; a read receipt that came first wins.
            if (shown.Status != "read")
                shown.Status = message.Status;
            // Continuing with the shown instance means the object saved below is the one on
            // screen.
            message = shown;
        }
        else
        {
            EnrichMessageSender(message, conversation, true);
            if (ReferenceEquals(conversation, SelectedConversation))
                AddMessageToCurrentView(message);
            else if (!message.IsMine && !message.IsSystemNotice)
            {
                // Unread counts and notifications apply only to other people's non-notice messages
                // in conversations not open. A detached chat window raises no notification.
                conversation.Unread++;
                if (!_isDetachedChatWindow)
                    _notifications.NotifyMessage(conversation, message, TotalUnread);
            }
        }

        await _chatRepository.SaveMessageAsync(message);
        // The preview moves only forward in time, or fills an empty one. With UpdatedAt at 1000, a
        // message at 900 leaves the preview "hi" alone, and Math.Max keeps UpdatedAt from going
        // back when an empty preview is filled by an older message.
        if (message.Timestamp >= conversation.UpdatedAt || conversation.LastMessage.Length == 0)
        {
            conversation.LastMessage = message.DisplayContent;
            conversation.UpdatedAt = Math.Max(conversation.UpdatedAt, message.Timestamp);
            UpdateConversationLastMessageState(conversation, message);
        }
        await _chatRepository.UpsertConversationAsync(conversation);
        UpdateConversationInFilteredList(conversation);
        NotifyConversationListStateChanged();

        // Someone else's message in the open conversation counts as read at once.
        if (!message.IsMine && ReferenceEquals(conversation, SelectedConversation))
            await MarkConversationReadAsync(conversation);
    }

    private void Realtime_MessageRead(MessageReadEvent read)
    {
        _dispatcher.RunAsync(async () =>
        {
            // A read by my own account on another device changes nothing here.
            if (read.ReaderId == CurrentUser?.UserId)
                return;
            var ids = read.MessageIds.ToHashSet(StringComparer.Ordinal);
            // Only my own messages turn "read", and that is the moment burn countdowns start.
            var changed = Messages.Where(message => message.IsMine && ids.Contains(message.MessageId)).ToList();
            foreach (var message in changed)
            {
                message.Status = "read";
                StartBurnCountdown(message);
            }
            await _chatRepository.SaveMessagesAsync(changed);

            var conversation = Conversations.FirstOrDefault(item => item.ConvId == read.ConvId);
            // The preview status changes only when the last message is mine.
            if (conversation is { IsLastMessageMine: true })
            {
                conversation.LastMessageStatus = "read";
                await _chatRepository.UpsertConversationAsync(conversation);
            }
        });
    }

    private void Realtime_SendFailed(RealtimeSendFailureEvent failure)
    {
        _dispatcher.RunAsync(async () =>
        {
            // A refused recall leaves the message as it was; only a refused message failed.
            var message = failure.Reason == "recall_refused" ? null : Messages.FirstOrDefault(item => item.MessageId == failure.MessageId);
            if (message is not null)
            {
                message.Status = "failed";
                await _chatRepository.SaveMessageAsync(message);
                // The failed status is set on the open conversation's preview when its last
                // message is mine.
                if (SelectedConversation is { IsLastMessageMine: true } conversation)
                    conversation.LastMessageStatus = "failed";
            }
            ShowInfo(FirstNonEmpty(failure.SystemText, failure.Reason, "消息发送失败"));
            // When the failure asks for it, the friend list is reloaded without awaiting.
            if (failure.ShouldSyncContacts)
                _ = LoadFriendsAsync();
        });
    }

    // ---------------- 阅后即焚 ----------------

    /// <summary>
    /// Starts the countdown of a burn-after-reading message once it has been seen; at zero the
    /// message is removed from this machine.
    /// </summary>
    private void StartBurnCountdown(ChatMessage message)
    {
        // Only burn messages that are not already burning and have no running countdown qualify,
        // so a repeat read event starts nothing new.
        if (!message.IsBurnMessage || message.IsBurning || _burnTimers.ContainsKey(message.MessageId))
            return;

        // The countdown is linked to the session token, so ending the session cancels every
        // running countdown.
        var cts = CancellationTokenSource.CreateLinkedTokenSource(_sessionCts.Token);
        _burnTimers[message.MessageId] = cts;
        // The count starts at BurnSeconds. With 10, ten one-second waits pass before the delete.
        message.BurnRemaining = message.BurnSeconds;
        _ = RunBurnCountdownAsync(message, cts);
    }

    private async Task RunBurnCountdownAsync(ChatMessage message, CancellationTokenSource cts)
    {
        try
        {
            // A value already at zero or below skips the waits and deletes at once.
            while (message.BurnRemaining > 0)
            {
                await Task.Delay(1000, cts.Token);
                // The decrement runs on the dispatcher because BurnRemaining is bound to the
                // bubble.
                await _dispatcher.RunAsync(() => message.BurnRemaining--);
            }
            // Cancellation jumps past this line, so a cancelled countdown never deletes.
            await _dispatcher.RunAsync(() => DeleteBurnedMessageAsync(message));
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // The entry is removed and the source disposed on completion, cancellation and error
            // alike, so the message could start a new countdown later.
            _burnTimers.Remove(message.MessageId);
            cts.Dispose();
        }
    }

    private async Task DeleteBurnedMessageAsync(ChatMessage message)
    {
        // As in DeleteMessagesAsync, storage is deleted before the view.
        await _chatRepository.DeleteMessagesAsync([message.MessageId]);
        RemoveMessagesFromView(new HashSet<string>(StringComparer.Ordinal) { message.MessageId });
    }

    private async Task RedownloadAttachmentAsync(object? parameter)
    {
        if (parameter is not ChatMessage message)
            return;
        try
        {
            // forceRedownload fetches the attachment again even if a local copy exists.
            await EnsureAttachmentLocalAsync(message, null, forceRedownload: true);
        }
        catch (OperationCanceledException)
        {
            ShowInfo("附件下载已取消");
        }
        catch (Exception exception)
        {
            ShowInfo("重新下载失败：" + exception.Message);
        }
    }
}
