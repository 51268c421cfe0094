/*
 * Runs the message composer of the shell: typed text and each conversation's draft, the reply
 * quote, @-mentions in groups, emoji and sticker panels, burn-after-reading, and sending of text,
 * stickers and local files. Every send starts in CreateOutgoingMessage, which builds a "sending"
 * message of mine for the selected conversation, then goes through PublishOutgoingMessageAsync or,
 * for files, UploadAndSendAsync, which show and store it before handing it to the realtime socket.
 * Group members for mentions load in the background once per group and are also used to fill in
 * sender names of shown messages. Failures mark messages "failed" so RetryMessageAsync can send
 * them again.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Text.Json;
using DraviNia.Models;
using DraviNia.Utilities;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace DraviNia.ViewModels;

public sealed partial class ShellViewModel
{
    /// <summary>The faces, gestures and symbols that EmojiPanelControl sorts into its tabs.</summary>
    private static readonly IReadOnlyList<string> DefaultEmojiItems =
    [
        "😀", "😃", "😄", "😁", "😆", "😅", "😂", "🤣", "😊", "😇", "🙂", "🙃", "😉", "😌", "😍", "🥰",
        "😘", "😗", "😙", "😚", "😋", "😛", "😝", "😜", "🤪", "🤨", "🧐", "🤓", "😎", "🥳", "😏", "😒",
        "😞", "😔", "😟", "😕", "🙁", "☹", "😣", "😖", "😫", "😩", "🥺", "😢", "😭", "😤", "😠", "😡",
        "👍", "👎", "👏", "🙌", "🙏", "💪", "👌", "✌️",
        "❤️", "💔", "🔥", "🎉", "💰", "🌹", "✨", "⭐"
    ];

    /// <summary>
    /// The full member list of the last group loaded; _mentionMembersGroupId tells which group it
    /// belongs to.
    /// </summary>
    private readonly List<GroupMemberItem> _mentionMembers = new();
    /// <summary>Members picked from the @ list for the text being written; kept while their @name stays in it.</summary>
    private readonly List<GroupMemberItem> _composerMentions = new();
    private string _composerText = "";
    private IReadOnlyList<StickerItem> _stickerItems = [];

    public AsyncRelayCommand SendCommand { get; private set; } = null!;
    public AsyncRelayCommand CancelReplyCommand { get; private set; } = null!;
    public AsyncRelayCommand TriggerMentionCommand { get; private set; } = null!;
    public AsyncRelayCommand InsertMentionCommand { get; private set; } = null!;
    public AsyncRelayCommand SelectNextMentionCommand { get; private set; } = null!;
    public AsyncRelayCommand SelectPreviousMentionCommand { get; private set; } = null!;
    public AsyncRelayCommand InsertEmojiCommand { get; private set; } = null!;
    public AsyncRelayCommand SendStickerCommand { get; private set; } = null!;
    public AsyncRelayCommand SetBurnSecondsCommand { get; private set; } = null!;
    public AsyncRelayCommand AttachImageCommand { get; private set; } = null!;
    public AsyncRelayCommand AttachVideoCommand { get; private set; } = null!;
    public AsyncRelayCommand AttachFileCommand { get; private set; } = null!;

    /// <summary>
    /// Must run before ComposerText is first set, because the setter raises CanExecuteChanged on
    /// SendCommand and the mention selection commands.
    /// </summary>
    private void InitializeComposerCommands()
    {
        SendCommand = new AsyncRelayCommand(SendTextAsync, () => CanSendText);
        CancelReplyCommand = new AsyncRelayCommand(() =>
        {
            ReplyToMessage = null;
            return Task.CompletedTask;
        });
        TriggerMentionCommand = new AsyncRelayCommand(() =>
        {
            // Goes through the ComposerText setter, so the suggestion list opens at once with an
            // empty query.
            ComposerText += "@";
            return Task.CompletedTask;
        }, () => CanTriggerMention);
        // The member to insert comes in as the command parameter; anything else leaves the command
        // disabled.
        InsertMentionCommand = new AsyncRelayCommand(InsertMention, parameter => parameter is GroupMemberItem);
        SelectNextMentionCommand = new AsyncRelayCommand(() => MoveMentionSelection(1), () => HasMentionSuggestions);
        SelectPreviousMentionCommand = new AsyncRelayCommand(() => MoveMentionSelection(-1), () => HasMentionSuggestions);
        InsertEmojiCommand = new AsyncRelayCommand(parameter =>
        {
            if (parameter is string { Length: > 0 } emoji)
                ComposerText += emoji;
            return Task.CompletedTask;
        });
        // Sticker and burn commands share the rule that a conversation other than system
        // notifications is open and a user is signed in.
        SendStickerCommand = new AsyncRelayCommand(SendStickerAsync, parameter => parameter is StickerItem && CanSendToSelected);
        SetBurnSecondsCommand = new AsyncRelayCommand(SetBurnSecondsAsync, _ => CanSendToSelected);
        AttachImageCommand = new AsyncRelayCommand(() => PickAndSendAsync("image"), () => CanAttachFile);
        AttachVideoCommand = new AsyncRelayCommand(() => PickAndSendAsync("video"), () => CanAttachFile);
        AttachFileCommand = new AsyncRelayCommand(() => PickAndSendAsync("file"), () => CanAttachFile);
    }

    // ---------------- 输入框 / 草稿 ----------------

    public string ComposerText
    {
        get => _composerText;
        set
        {
            // Null becomes an empty string; when the text is unchanged nothing else below runs.
            if (!SetProperty(ref _composerText, value ?? ""))
                return;
            // Each conversation keeps what was typed into it as its draft.
            if (!_isRestoringComposerDraft && SelectedConversation is { } conversation)
                conversation.DraftText = _composerText;
            // A picked member is dropped once "@" plus their display name no longer occurs in the
            // text (ordinal match); deleting "@Ann" drops Ann, but Ann stays while that string
            // appears anywhere.
            _composerMentions.RemoveAll(member => !_composerText.Contains("@" + member.DisplayName, StringComparison.Ordinal));
            UpdateMentionSuggestions();
            SendCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>The composer text under the name the paste code uses.</summary>
    public string Draft
    {
        get => ComposerText;
        set => ComposerText = value;
    }

    private void RestoreComposerDraft(ConversationItem? conversation)
    {
        // The flag is reset in finally so a throw during the load cannot leave drafts unsaved
        // afterwards.
        _isRestoringComposerDraft = true;
        try
        {
            // Cleared first because the picked mentions belonged to the previous conversation's
            // text.
            _composerMentions.Clear();
            ComposerText = conversation?.DraftText ?? "";
        }
        finally
        {
            _isRestoringComposerDraft = false;
        }
    }

    private bool CanSendToSelected =>
        SelectedConversation is { IsSystemNotification: false } && CurrentUser is not null;

    /// <summary>
    /// _isSending disables sending while a text is still being published, and whitespace-only text
    /// cannot be sent.
    /// </summary>
    private bool CanSendText => CanSendToSelected && !_isSending && !string.IsNullOrWhiteSpace(ComposerText);

    public bool CanAttachFile => CanSendToSelected;

    // ---------------- 引用回复 ----------------

    private ChatMessage? ReplyToMessage
    {
        get => _replyToMessage;
        set
        {
            // Compared by reference, so setting the same message object again raises no change.
            if (ReferenceEquals(_replyToMessage, value))
                return;
            _replyToMessage = value;
            OnPropertyChanged(nameof(HasReplyTarget));
            OnPropertyChanged(nameof(ReplyTargetText));
        }
    }

    public bool HasReplyTarget => _replyToMessage is not null;

    public string ReplyTargetText => _replyToMessage is null
        ? ""
        : $"{_replyToMessage.SenderLabel}: {_replyToMessage.DisplayContent}";

    /// <summary>The quoted message in the keys ChatMessage reads back (msg_id, msgType, content, from_name).</summary>
    private static string BuildReplyJson(ChatMessage target) => JsonSerializer.Serialize(new Dictionary<string, object>
    {
        ["msg_id"] = target.MessageId,
        ["msgType"] = target.NormalizedMessageType,
        ["content"] = target.NormalizedMessageType == "text" ? target.TextContent : target.DisplayContent,
        ["fileName"] = target.IsFile ? target.AttachmentFileName : "",
        ["from_name"] = target.IsMine ? "我" : target.SenderLabel
    });

    // ---------------- @ 提及 ----------------

    public ObservableCollection<GroupMemberItem> MentionSuggestions { get; } = new();

    public GroupMemberItem? SelectedMentionSuggestion
    {
        get => _selectedMentionSuggestion;
        set => SetProperty(ref _selectedMentionSuggestion, value);
    }

    /// <summary>
    /// Read by the view after UpdateMentionSuggestions and CloseInlinePanels raise it, since the
    /// collection itself raises no change for this property.
    /// </summary>
    public bool HasMentionSuggestions => MentionSuggestions.Count > 0;

    public bool CanTriggerMention => SelectedConversation?.IsGroup == true;

    /// <summary>The members of the open group that can be mentioned; the signed-in user is left out.</summary>
    public IReadOnlyList<GroupMemberItem> CurrentMentionMembers =>
        _mentionMembers.Where(member => member.UserId != CurrentUser?.UserId).ToList();

    /// <summary>
    /// While the text ends in "@word" in a group, lists the members whose name matches the word
    /// (pinyin initials count), with "全体成员" first.
    /// </summary>
    private void UpdateMentionSuggestions()
    {
        // Null outside groups or when the text does not end in an @word, which leaves the list
        // empty.
        var query = SelectedConversation?.IsGroup == true ? ReadMentionQuery(_composerText) : null;
        MentionSuggestions.Clear();
        if (query is not null)
        {
            // The group id is the conversation's TargetId when positive, else its conv id.
            var groupId = SelectedConversation!.TargetId > 0 ? SelectedConversation.TargetId : SelectedConversation.ConvId;
            // Starts the member load the first time; until it finishes the list may hold only the
            // all-members entry, and ApplyMentionMembersWhenLoadedAsync refreshes it later.
            EnsureMentionMembersLoading(groupId);

            // The all-members entry is built on the fly with MentionAllUserId and is matched by
            // name like any member.
            if (PinyinSearch.Matches(MentionAllName, query))
                MentionSuggestions.Add(new GroupMemberItem { GroupId = groupId, UserId = MentionAllUserId, Nickname = MentionAllName });
            foreach (var member in CurrentMentionMembers.Where(member => PinyinSearch.Matches(member.DisplayName, query)))
                MentionSuggestions.Add(member);
        }

        // The first suggestion is preselected, or null when the list is empty.
        SelectedMentionSuggestion = MentionSuggestions.FirstOrDefault();
        OnPropertyChanged(nameof(HasMentionSuggestions));
        SelectNextMentionCommand.RaiseCanExecuteChanged();
        SelectPreviousMentionCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Loads the group's members once per group; when they arrive, the open list and the sender
    /// names of the shown messages are filled in from them.
    /// </summary>
    private void EnsureMentionMembersLoading(long groupId)
    {
        // Returns when this group's list is already loaded or a load for it is in flight; a failed
        // load leaves neither set, so the next @ tries again.
        if (_mentionMembersGroupId == groupId || _mentionMembersLoadingGroupId == groupId)
            return;
        _mentionMembersLoadingGroupId = groupId;
        _mentionMembersLoadTask = LoadMentionMembersAsync(groupId);
        // Fire-and-forget; errors are caught inside the continuation rather than here.
        _ = ApplyMentionMembersWhenLoadedAsync(_mentionMembersLoadTask, groupId);
    }

    private async Task ApplyMentionMembersWhenLoadedAsync(Task load, long groupId)
    {
        try
        {
            // A failure of the load is caught here and only logged as an event.
            await load;
        }
        catch (Exception exception)
        {
            AddEvent("GROUP_MEMBERS failed: " + exception.Message);
            return;
        }
        // Applied only if a group is still open and the loaded list is still for groupId.
        if (SelectedConversation is not { IsGroup: true } conversation || _mentionMembersGroupId != groupId)
            return;
        foreach (var message in Messages)
            EnrichMessageSender(message, conversation, true);
        // The suggestions are refreshed only while the text still ends in an @word.
        if (ReadMentionQuery(_composerText) is not null)
            UpdateMentionSuggestions();
    }

    /// <summary>"hi @zh" gives "zh", "hi @" gives "", text without a trailing @word gives null.</summary>
    private static string? ReadMentionQuery(string text)
    {
        // Only the last @ counts, so earlier mentions in the text do not matter.
        var at = text.LastIndexOf('@');
        if (at < 0)
            return null;
        var query = text[(at + 1)..];
        // Whitespace after the @ ends the mention: "hi @zh x" gives null.
        return query.Any(char.IsWhiteSpace) ? null : query;
    }

    private Task InsertMention(object? parameter)
    {
        if (parameter is not GroupMemberItem member || ReadMentionQuery(_composerText) is not { } query)
            return Task.CompletedTask;
        // With text "hi @zh" the query is "zh" and the prefix "hi @"; the result is that prefix,
        // the member's name and a space, and the trailing space makes ReadMentionQuery return
        // null, which empties the list.
        var prefix = _composerText[..(_composerText.Length - query.Length)];
        // A member is listed once even if inserted several times.
        if (_composerMentions.All(item => item.UserId != member.UserId))
            _composerMentions.Add(member);
        ComposerText = prefix + member.DisplayName + " ";
        return Task.CompletedTask;
    }

    private Task MoveMentionSelection(int step)
    {
        if (MentionSuggestions.Count == 0)
            return Task.CompletedTask;
        var index = SelectedMentionSuggestion is null ? -1 : MentionSuggestions.IndexOf(SelectedMentionSuggestion);
        // Wraps around: with 3 suggestions, next from index 2 gives 0 and previous from 0 gives 2;
        // with none selected, next gives 0.
        index = (index + step + MentionSuggestions.Count) % MentionSuggestions.Count;
        SelectedMentionSuggestion = MentionSuggestions[index];
        return Task.CompletedTask;
    }

    // ---------------- 表情 / 贴纸 ----------------

    public IReadOnlyList<string> EmojiItems => DefaultEmojiItems;

    public IReadOnlyList<StickerItem> StickerItems
    {
        get => _stickerItems;
        private set
        {
            // StickerPacks is derived from the items, so it is raised only when the items really
            // changed.
            if (SetProperty(ref _stickerItems, value))
                OnPropertyChanged(nameof(StickerPacks));
        }
    }

    /// <summary>The sticker packs by name, in catalog order.</summary>
    public IReadOnlyList<string> StickerPacks => _stickerItems.Select(item => item.PackName).Distinct().ToList();

    public bool IsEmojiPanelOpen
    {
        get => _isEmojiPanelOpen;
        set => SetProperty(ref _isEmojiPanelOpen, value);
    }

    public bool IsStickerPanelOpen
    {
        get => _isStickerPanelOpen;
        set => SetProperty(ref _isStickerPanelOpen, value);
    }

    /// <summary>Only one inline panel is open at a time.</summary>
    public void SetEmojiPanelOpen(bool isOpen)
    {
        // Opening one panel closes the other; closing leaves the other as it was.
        IsEmojiPanelOpen = isOpen;
        if (isOpen)
            IsStickerPanelOpen = false;
    }

    public void SetStickerPanelOpen(bool isOpen)
    {
        IsStickerPanelOpen = isOpen;
        if (isOpen)
        {
            IsEmojiPanelOpen = false;
            // The catalog loads the first time the panel opens, and again on a later open if it is
            // still empty.
            if (_stickerItems.Count == 0)
                _ = LoadStickersAsync();
        }
    }

    public void CloseInlinePanels()
    {
        IsEmojiPanelOpen = false;
        IsStickerPanelOpen = false;
        // Also clears the mention suggestions, though the text still holds its @word until it is
        // edited again.
        MentionSuggestions.Clear();
        OnPropertyChanged(nameof(HasMentionSuggestions));
    }

    private async Task LoadStickersAsync()
    {
        try
        {
            // Not cancelled by closing the panel; only the session token stops it.
            StickerItems = await _stickerCatalog.GetStickersAsync(_sessionCts.Token);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            ShowInfo("贴纸加载失败：" + exception.Message);
        }
    }

    private async Task SendStickerAsync(object? parameter)
    {
        // Returns without sending when CreateOutgoingMessage gives null (no sendable conversation
        // or no signed-in user).
        if (parameter is not StickerItem sticker || CreateOutgoingMessage("sticker", sticker.Url, new Dictionary<string, object?>
            {
                ["url"] = sticker.Url,
                ["cover"] = sticker.Cover,
                ["packId"] = sticker.PackId,
                ["stickerId"] = sticker.StickerId,
                ["width"] = sticker.Width,
                ["height"] = sticker.Height,
                ["format"] = sticker.Format,
                ["animated"] = sticker.Animated
            }) is not { } message)
            return;
        // The panel closes before the publish is awaited.
        IsStickerPanelOpen = false;
        await PublishOutgoingMessageAsync(message);
    }

    // ---------------- 阅后即焚 ----------------

    public bool HasBurnSeconds => SelectedConversation?.HasBurn == true;

    public string CurrentBurnLabel => HasBurnSeconds ? "阅后即焚 " + SelectedConversation!.BurnLabel : "";

    /// <summary>The seconds come from the menu item (text or number); the server keeps the choice per conversation.</summary>
    private async Task SetBurnSecondsAsync(object? parameter)
    {
        // The value is parsed from the parameter's text, so "30" and 30 both work; unparsable or
        // negative values are ignored, and 0 turns burn off.
        if (SelectedConversation is not { } conversation || !int.TryParse(parameter?.ToString(), out var seconds) || seconds < 0)
            return;
        try
        {
            // The server is asked first; the local setting changes and is stored only after it
            // succeeds.
            await _api.UpdateConversationSettingsAsync(conversation.ConvId, isPinned: null, isMuted: null, burnSeconds: seconds, _sessionCts.Token);
            conversation.BurnSeconds = seconds;
            await _chatRepository.UpsertConversationAsync(conversation);
            OnPropertyChanged(nameof(HasBurnSeconds));
            OnPropertyChanged(nameof(CurrentBurnLabel));
            ShowInfo(seconds > 0 ? $"阅后即焚已开启：{conversation.BurnLabel}" : "阅后即焚已关闭");
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            ShowInfo("设置阅后即焚失败：" + exception.Message);
        }
    }

    // ---------------- 发送 ----------------

    private async Task SendTextAsync()
    {
        // Checked again because the command can run after its enablement has changed.
        if (!CanSendText)
            return;
        // Only trailing whitespace is trimmed; leading spaces and line breaks inside are sent.
        var text = ComposerText.TrimEnd();
        var payload = new Dictionary<string, object?> { ["content"] = text };
        // Members with a non-positive id are left out of the mention list; picking the all-members
        // entry is sent as the separate atAll flag.
        var mentions = _composerMentions.Where(member => member.UserId > 0).ToList();
        if (mentions.Count > 0)
            payload["mentions"] = mentions.Select(member => new { userId = member.UserId, displayName = member.DisplayName }).ToList();
        if (_composerMentions.Any(member => member.UserId == MentionAllUserId))
            payload["atAll"] = true;
        if (CreateOutgoingMessage("text", text, payload) is not { } message)
            return;

        // The composer, quote and mentions are cleared before the await so typing can continue;
        // the message already holds the text, the quote and the mentions.
        ComposerText = "";
        ReplyToMessage = null;
        _composerMentions.Clear();
        // Keeps SendCommand disabled until the publish finishes, success or failure.
        _isSending = true;
        SendCommand.RaiseCanExecuteChanged();
        try
        {
            await PublishOutgoingMessageAsync(message);
        }
        finally
        {
            _isSending = false;
            SendCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// A new message of mine to the selected conversation, carrying the reply quote and the
    /// conversation's burn-after-reading seconds.
    /// </summary>
    private ChatMessage? CreateOutgoingMessage(string messageType, string content, Dictionary<string, object?> payload)
    {
        if (SelectedConversation is not { IsSystemNotification: false } conversation || CurrentUser is null)
            return null;
        // The conversation's burn seconds are added only when positive.
        if (conversation.BurnSeconds > 0)
            payload["burnSeconds"] = conversation.BurnSeconds;
        payload["senderName"] = CurrentUser.DisplayName;
        // ToUid is the conversation's TargetId when positive, else its conv id; the quote is taken
        // from the current ReplyToMessage.
        return new ChatMessage
        {
            ConvId = conversation.ConvId,
            MessageId = MessageIdGenerator.Generate(CurrentUser.UserId),
            FromUid = CurrentUser.UserId,
            ToUid = conversation.TargetId > 0 ? conversation.TargetId : conversation.ConvId,
            MessageType = messageType,
            Content = content,
            PayloadJson = JsonSerializer.Serialize(payload),
            ReplyToJson = ReplyToMessage is null ? "" : BuildReplyJson(ReplyToMessage),
            SenderName = CurrentUser.DisplayName,
            Timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
            Status = "sending",
            IsMine = true
        };
    }

    /// <summary>
    /// Shows and stores the message at once, then hands it to the realtime socket; the server's
    /// copy (status "sent") confirms it, a failure leaves it marked "failed" for a retry.
    /// </summary>
    private async Task PublishOutgoingMessageAsync(ChatMessage message)
    {
        // The conversation preview is updated and stored only when the conversation is in the
        // list.
        var conversation = Conversations.FirstOrDefault(item => item.ConvId == message.ConvId);
        if (conversation is not null)
        {
            EnrichMessageSender(message, conversation, true);
            conversation.LastMessage = message.DisplayContent;
            conversation.UpdatedAt = message.Timestamp;
            UpdateConversationLastMessageState(conversation, message);
            UpdateConversationInFilteredList(conversation);
            await _chatRepository.UpsertConversationAsync(conversation);
        }
        if (SelectedConversation?.ConvId == message.ConvId)
            AddMessageToCurrentView(message);
        // Stored with status "sending" before the socket send, so the message is kept even if the
        // send never completes.
        await _chatRepository.SaveMessageAsync(message);
        await SendOverRealtimeAsync(message);
    }

    private async Task SendOverRealtimeAsync(ChatMessage message)
    {
        try
        {
            await _realtime.SendMessageAsync(message);
        }
        catch (Exception exception)
        {
            // The failed status is stored, and the preview shows it only when the conversation's
            // last message is mine.
            message.Status = "failed";
            await _chatRepository.SaveMessageAsync(message);
            if (Conversations.FirstOrDefault(item => item.ConvId == message.ConvId) is { IsLastMessageMine: true } conversation)
                conversation.LastMessageStatus = "failed";
            ShowInfo("发送失败：" + exception.Message);
        }
    }

    /// <summary>A failed text goes out again as it was; a failed attachment is uploaded again first.</summary>
    private async Task RetryMessageAsync(object? parameter)
    {
        // Only my own messages marked "failed" are retried.
        if (parameter is not ChatMessage { IsMine: true, Status: "failed" } message)
            return;
        message.Status = "sending";
        // Uploaded again only when a local file is known and AttachmentUrl is not yet an http(s)
        // address.
        if (message.HasAttachment && !string.IsNullOrWhiteSpace(message.LocalAttachmentPath) && !IsRemoteUrl(message.AttachmentUrl))
        {
            await UploadAndSendAsync(message, message.LocalAttachmentPath);
            return;
        }
        await _chatRepository.SaveMessageAsync(message);
        await SendOverRealtimeAsync(message);
    }

    // ---------------- 附件 ----------------

    private async Task PickAndSendAsync(string kind)
    {
        // Images use the app's file picker service; videos and other files use the picker below.
        var path = kind == "image" ? await _filePicker.PickImageFilePathAsync() : await PickAttachmentFilePathAsync(kind);
        if (!string.IsNullOrWhiteSpace(path))
            await SendLocalFileAsync(path);
    }

    /// <summary>The open-file picker for a video or any file, owned by the active window.</summary>
    private static async Task<string?> PickAttachmentFilePathAsync(string kind)
    {
        var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.DocumentsLibrary };
        if (kind == "video")
        {
            foreach (var extension in new[] { ".mp4", ".mov", ".avi", ".mkv", ".wmv" })
                picker.FileTypeFilter.Add(extension);
        }
        else
        {
            // "*" lets the picker show files of any type.
            picker.FileTypeFilter.Add("*");
        }
        // A desktop file picker needs an owner window handle, taken from the active window through
        // user32.
        InitializeWithWindow.Initialize(picker, GetActiveWindow());
        var file = await picker.PickSingleFileAsync();
        return file?.Path;
    }

    [DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();

    /// <summary>
    /// Files go one at a time, each waiting for the previous one's upload and send.
    /// </summary>
    public async Task SendImageFilesAsync(string[] filePaths)
    {
        foreach (var path in filePaths)
            await SendLocalFileAsync(path);
    }

    public async Task SendFilesAsync(string[] filePaths)
    {
        foreach (var path in filePaths)
            await SendLocalFileAsync(path);
    }

    /// <summary>
    /// Sends one local file: shown at once from the local copy with upload progress, uploaded,
    /// then sent with the file's URL. The kind (image, video, voice, file) follows the extension.
    /// </summary>
    public async Task SendLocalFileAsync(string filePath)
    {
        if (!File.Exists(filePath))
        {
            ShowInfo("文件不存在：" + Path.GetFileName(filePath));
            return;
        }

        // Chosen by lower-cased extension; any unlisted extension is sent as a plain file.
        var kind = Path.GetExtension(filePath).ToLowerInvariant() switch
        {
            ".png" or ".jpg" or ".jpeg" or ".gif" or ".bmp" or ".webp" => "image",
            ".mp4" or ".mov" or ".avi" or ".mkv" or ".wmv" => "video",
            ".m4a" or ".mp3" or ".wav" or ".aac" => "voice",
            _ => "file"
        };
        // url holds the local path for now; UploadAndSendAsync replaces it with the uploaded
        // address.
        var payload = new Dictionary<string, object?>
        {
            ["url"] = filePath,
            ["name"] = Path.GetFileName(filePath),
            ["size"] = new FileInfo(filePath).Length
        };
        if (kind == "image")
        {
            // Both are 0 when the image cannot be decoded.
            var (width, height) = await GetImageSizeAsync(filePath);
            payload["width"] = width;
            payload["height"] = height;
        }
        // Media messages carry the local path as content, plain files a label with the file name.
        var content = kind == "file" ? "[文件] " + Path.GetFileName(filePath) : filePath;
        if (CreateOutgoingMessage(kind, content, payload) is not { } message)
            return;
        // Lets the message show from the local copy while it uploads.
        message.CachedAttachmentPath = filePath;

        // The conversation preview is updated but not stored here; the message is first stored by
        // UploadAndSendAsync once the upload's outcome is known.
        var conversation = Conversations.FirstOrDefault(item => item.ConvId == message.ConvId);
        if (conversation is not null)
        {
            EnrichMessageSender(message, conversation, true);
            conversation.LastMessage = message.DisplayContent;
            conversation.UpdatedAt = message.Timestamp;
            UpdateConversationLastMessageState(conversation, message);
            UpdateConversationInFilteredList(conversation);
        }
        if (SelectedConversation?.ConvId == message.ConvId)
            AddMessageToCurrentView(message);
        // The quote is cleared only after the message has taken it.
        ReplyToMessage = null;
        await UploadAndSendAsync(message, filePath);
    }

    private async Task UploadAndSendAsync(ChatMessage message, string filePath)
    {
        // A counter, so IsUploading stays true while any of several uploads is running.
        _activeAttachmentUploads++;
        IsUploading = true;
        message.IsUploadingAttachment = true;
        try
        {
            var url = await _api.UploadDirectAsync(filePath, message.NormalizedMessageType, _sessionCts.Token);
            // An empty address is treated as a failure and ends in the general catch.
            if (string.IsNullOrWhiteSpace(url))
                throw new InvalidOperationException("上传成功，但服务端没有返回文件地址。");
            // The payload now names the uploaded file, so the other side can download it.
            using var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(message.PayloadJson) ? "{}" : message.PayloadJson);
            var payload = document.RootElement.EnumerateObject().ToDictionary(item => item.Name, item => (object?)item.Value.Clone());
            payload["url"] = url;
            message.PayloadJson = JsonSerializer.Serialize(payload);
            message.UploadError = "";
            await _chatRepository.SaveMessageAsync(message);
            await SendOverRealtimeAsync(message);
        }
        catch (OperationCanceledException)
        {
            // A cancelled upload is stored as failed with a fixed message, without a notice.
            message.Status = "failed";
            message.UploadError = "上传已取消";
            await _chatRepository.SaveMessageAsync(message);
        }
        catch (Exception exception)
        {
            message.Status = "failed";
            message.UploadError = exception.Message;
            await _chatRepository.SaveMessageAsync(message);
            ShowInfo("上传失败：" + exception.Message);
        }
        finally
        {
            message.IsUploadingAttachment = false;
            _activeAttachmentUploads--;
            // Recomputed from the counter so a finishing upload does not hide another one still
            // running.
            IsUploading = _activeAttachmentUploads > 0;
        }
    }

    /// <summary>
    /// Only absolute http or https addresses count as remote; a local file path does not.
    /// </summary>
    private static bool IsRemoteUrl(string? url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    /// <summary>Saves the image on the clipboard to a file for sending; null when the clipboard holds none.</summary>
    public Task<string?> SaveClipboardImageToFileAsync() => _clipboardImage.SaveImageToFileAsync(_sessionCts.Token);

    // ---------------- 群成员（@ 提及） ----------------

    private async Task LoadMentionMembersAsync(long groupId)
    {
        // Token and user are captured before the await; the result is dropped if the session was
        // cancelled or the user changed meanwhile.
        var token = _sessionCts.Token;
        var userId = CurrentUser?.UserId;
        try
        {
            var members = await _api.GetGroupMembersAsync(groupId, token);
            if (token.IsCancellationRequested || CurrentUser?.UserId != userId)
            {
                return;
            }

            // The old list is replaced only after a successful fetch, so a failed load keeps the
            // previous group's members.
            _mentionMembers.Clear();
            _mentionMembers.AddRange(members);
            _mentionMembersGroupId = groupId;
            OnPropertyChanged(nameof(CurrentMentionMembers));
        }
        finally
        {
            // The in-flight marker is cleared only if it still names this group, so a newer load
            // for another group keeps its own.
            if (_mentionMembersLoadingGroupId == groupId)
            {
                _mentionMembersLoadTask = null;
                _mentionMembersLoadingGroupId = 0;
            }
        }
    }

    // ---------------- 图片尺寸 ----------------

    private static async Task<(int Width, int Height)> GetImageSizeAsync(string filePath)
    {
        try
        {
            var file = await StorageFile.GetFileFromPathAsync(filePath);
            using var stream = await file.OpenReadAsync();
            var decoder = await BitmapDecoder.CreateAsync(stream);
            return ((int)decoder.PixelWidth, (int)decoder.PixelHeight);
        }
        catch
        {
            // Any failure to open or decode the file gives a size of 0 by 0.
            return (0, 0);
        }
    }
}
