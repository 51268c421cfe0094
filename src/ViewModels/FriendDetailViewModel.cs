/*
 * Backs a profile card for one user id. LoadAsync fetches the user detail through the shell's API.
 * Every label and Can* flag is then computed from that detail, the shell's signed-in user and the
 * shell's selected conversation. Server actions go through RunAsync, which lets one run at a time
 * behind IsBusy and turns the outcome into Status. After any change to the detail or to the
 * request editor, RaiseState re-announces all derived properties and re-queries the commands, so
 * the buttons follow the user's relation to the viewer. Pin and mute hand off to the shell for the
 * open private chat.
 */
using DraviNia.Models;

namespace DraviNia.ViewModels;

/// <summary>
/// A user's profile card: a friend (message, remark, block, delete, and pin or mute of the open
/// chat with them), a stranger (send a friend request), a blocked user (unblock) or the signed-in
/// user. Detail becomes null once the friend is deleted, which closes the card.
/// </summary>
public sealed class FriendDetailViewModel : ObservableObject
{
    /// <summary>
    /// Every property whose value derives from Detail, the request-editor flag or the open
    /// conversation. RaiseState notifies each name here, so a new derived property must be added to
    /// this list or the view won't refresh it.
    /// </summary>
    private static readonly string[] StateProperties =
    [
        nameof(Detail), nameof(HasDetail), nameof(DisplayName), nameof(SecondaryName), nameof(AccountLabel), nameof(CopyableUserId),
        nameof(AvatarUrl), nameof(Initial), nameof(CanShowAccountLabel), nameof(CanSendMessage), nameof(CanEditRemark),
        nameof(CanBlockFriend), nameof(CanUnblockFriend), nameof(CanDeleteFriend), nameof(CanShowAddFriendButton),
        nameof(CanShowFriendRequestEditor), nameof(CanUseChatSettings), nameof(IsPinned), nameof(IsMuted)
    ];

    private readonly ShellViewModel _shell;
    /// <summary>
    /// Fixed for the card's life. The self check, all API calls and the chat match use this id
    /// rather than Detail.UserId, so they work before the detail loads.
    /// </summary>
    private readonly long _userId;
    private UserDetailResult? _detail;
    private string _remark = "";
    private string _friendRequestMessage = "";
    private string _status = "";
    private bool _isBusy;
    private bool _isRequestEditorOpen;

    public FriendDetailViewModel(ShellViewModel shell, long userId)
    {
        _shell = shell;
        _userId = userId;
        // Opening the chat goes through the shell rather than RunAsync, so it neither sets IsBusy
        // nor writes Status.
        SendMessageCommand = new AsyncRelayCommand(() => _shell.OpenFriendChatAsync(_userId), () => CanSendMessage);
        SaveRemarkCommand = new AsyncRelayCommand(SaveRemarkAsync, () => CanEditRemark && !IsBusy);
        DeleteFriendCommand = new AsyncRelayCommand(DeleteFriendAsync, () => CanDeleteFriend && !IsBusy);
        BlockFriendCommand = new AsyncRelayCommand(() => SetBlockedAsync(true), () => CanBlockFriend && !IsBusy);
        UnblockFriendCommand = new AsyncRelayCommand(() => SetBlockedAsync(false), () => CanUnblockFriend && !IsBusy);
        // The editor commands only flip local state, so they have no CanExecute and stay enabled.
        ShowFriendRequestEditorCommand = new AsyncRelayCommand(ShowFriendRequestEditorAsync);
        CancelFriendRequestEditorCommand = new AsyncRelayCommand(() => SetRequestEditorOpenAsync(false));
        SendFriendRequestCommand = new AsyncRelayCommand(SendFriendRequestAsync, () => !IsBusy);
        // Pin and mute are enabled only while the shell's selected conversation is this user's
        // private chat. They bypass RunAsync and IsBusy.
        TogglePinCommand = new AsyncRelayCommand(TogglePinAsync, () => Conversation is not null);
        ToggleMuteCommand = new AsyncRelayCommand(ToggleMuteAsync, () => Conversation is not null);
    }

    public UserDetailResult? Detail
    {
        get => _detail;
        // Every assignment, including null after deletion, re-raises all derived state and command
        // states.
        private set
        {
            _detail = value;
            RaiseState();
        }
    }

    public bool HasDetail => Detail is not null;
    /// <summary>
    /// False while no one is signed in: a null CurrentUser makes the lifted comparison against null
    /// fail.
    /// </summary>
    public bool IsSelf => _userId == _shell.CurrentUser?.UserId;
    /// <summary>
    /// A user marked as a friend who is also the signed-in user counts as self, so the card never
    /// offers friend actions on oneself.
    /// </summary>
    private bool IsFriend => Detail?.IsFriend == true && !IsSelf;
    private bool IsBlocked => Detail?.IsBlocked == true;

    /// <summary>The remark first, then the nickname, the username and the id.</summary>
    public string DisplayName => Detail is null ? $"用户 {_userId}"
        : FirstNonEmpty(Detail.Remark, Detail.Nickname, Detail.Username) ?? $"用户 {Detail.UserId}";

    /// <summary>Under a remark, the user's own nickname.</summary>
    public string SecondaryName => string.IsNullOrWhiteSpace(Detail?.Remark) ? ""
        : "昵称：" + (FirstNonEmpty(Detail.Nickname, Detail.Username) ?? "");

    public string AccountLabel => Detail is null ? "" : $"ID：{Detail.UserId}";
    public string CopyableUserId => Detail?.UserId.ToString() ?? "";
    public string? AvatarUrl => Detail?.Avatar;
    /// <summary>
    /// First character of DisplayName; for example, a remark of "Anna" gives "A". The slice takes
    /// one UTF-16 character.
    /// </summary>
    public string Initial => string.IsNullOrWhiteSpace(DisplayName) ? "友" : DisplayName[..1];
    /// <summary>
    /// Keyed on the constructor's id rather than Detail, so the avatar colour is the same before
    /// and after loading.
    /// </summary>
    public string AvatarColorKey => $"user:{_userId}";

    public bool CanShowAccountLabel => HasDetail;
    /// <summary>
    /// A blocked friend keeps remark, delete and chat settings but loses messaging.
    /// </summary>
    public bool CanSendMessage => IsFriend && !IsBlocked;
    public bool CanEditRemark => IsFriend;
    /// <summary>
    /// Blocking is offered to strangers as well as friends, but never on the signed-in user's own
    /// card.
    /// </summary>
    public bool CanBlockFriend => HasDetail && !IsSelf && !IsBlocked;
    /// <summary>
    /// Rests on the server's IsBlocked flag alone, with no self check.
    /// </summary>
    public bool CanUnblockFriend => HasDetail && IsBlocked;
    public bool CanDeleteFriend => IsFriend;
    /// <summary>
    /// Hidden while the editor is open, so the add button and the editor never show together. A
    /// blocked user must be unblocked before a request can be sent.
    /// </summary>
    public bool CanShowAddFriendButton => HasDetail && !IsFriend && !IsSelf && !IsBlocked && !_isRequestEditorOpen;
    public bool CanShowFriendRequestEditor => _isRequestEditorOpen;
    /// <summary>Pin, mute, search and clear act on the open chat, so they show only for the friend being chatted with.</summary>
    public bool CanUseChatSettings => IsFriend && Conversation is not null;
    public bool IsPinned => Conversation?.IsPinned == true;
    public bool IsMuted => Conversation?.IsMuted == true;

    public string Remark
    {
        get => _remark;
        // A null from the binding becomes an empty string, so the Trim in SaveRemarkAsync never
        // meets null.
        set => SetProperty(ref _remark, value ?? "");
    }

    public string FriendRequestMessage
    {
        get => _friendRequestMessage;
        set => SetProperty(ref _friendRequestMessage, value ?? "");
    }

    public string Status
    {
        get => _status;
        private set
        {
            // HasStatus is raised only when the text actually changes.
            if (SetProperty(ref _status, value)) OnPropertyChanged(nameof(HasStatus));
        }
    }

    public bool HasStatus => !string.IsNullOrWhiteSpace(Status);

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (!SetProperty(ref _isBusy, value)) return;
            // Only the commands whose CanExecute reads IsBusy are refreshed here; the others don't
            // depend on it.
            foreach (var command in new[] { SaveRemarkCommand, DeleteFriendCommand, BlockFriendCommand, UnblockFriendCommand, SendFriendRequestCommand })
                command.RaiseCanExecuteChanged();
        }
    }

    public AsyncRelayCommand SendMessageCommand { get; }
    public AsyncRelayCommand SaveRemarkCommand { get; }
    public AsyncRelayCommand DeleteFriendCommand { get; }
    public AsyncRelayCommand BlockFriendCommand { get; }
    public AsyncRelayCommand UnblockFriendCommand { get; }
    public AsyncRelayCommand ShowFriendRequestEditorCommand { get; }
    public AsyncRelayCommand CancelFriendRequestEditorCommand { get; }
    public AsyncRelayCommand SendFriendRequestCommand { get; }
    public AsyncRelayCommand TogglePinCommand { get; }
    public AsyncRelayCommand ToggleMuteCommand { get; }

    /// <summary>The private chat with this user when it is the one open in the shell.</summary>
    private ConversationItem? Conversation =>
        _shell.SelectedConversation is { IsGroup: false } conversation && conversation.TargetId == _userId ? conversation : null;

    /// <summary>
    /// The empty success text clears any old Status once loading succeeds. Remark is seeded from
    /// the loaded detail so the editor starts with the saved value. A failed load leaves Detail as
    /// it was and reports the error through Status.
    /// </summary>
    public Task LoadAsync() => RunAsync("", async () =>
    {
        Detail = await _shell.Api.GetUserDetailAsync(_userId, _shell.SessionToken);
        Remark = Detail?.Remark ?? "";
    }, "加载失败：");

    private Task SaveRemarkAsync() => RunAsync("备注已保存", async () =>
    {
        // Trimmed once and used for both the request and the local detail, so the card shows what
        // was sent.
        var remark = Remark.Trim();
        await _shell.Api.UpdateFriendRemarkAsync(_userId, remark, _shell.SessionToken);
        // Detail is non-null here because CanEditRemark requires IsFriend, which needs a loaded
        // detail. RaiseState is called by hand because changing a field of Detail bypasses the
        // Detail setter.
        Detail!.Remark = remark;
        RaiseState();
        // The contact list shows remarks, so it is reloaded.
        await _shell.LoadFriendsAsync();
    }, "保存备注失败：");

    private Task DeleteFriendAsync() => RunAsync("", async () =>
    {
        await _shell.Api.DeleteFriendAsync(_userId, _shell.SessionToken);
        // Null clears HasDetail and every Can* flag, which closes the card. Status stays empty on
        // success.
        Detail = null;
        await _shell.LoadFriendsAsync();
    }, "删除好友失败：");

    private Task SetBlockedAsync(bool blocked) => RunAsync(blocked ? "已加入黑名单" : "已移出黑名单", async () =>
    {
        if (blocked)
            await _shell.Api.BlockUserAsync(_userId, _shell.SessionToken);
        else
            await _shell.Api.UnblockUserAsync(_userId, _shell.SessionToken);
        // The flag changes only after the server call succeeds, so a failed call leaves it as it
        // was. For example, blocking a friend turns CanSendMessage off and CanUnblockFriend on
        // once RaiseState runs.
        Detail!.IsBlocked = blocked;
        RaiseState();
    }, blocked ? "加入黑名单失败：" : "移出黑名单失败：");

    private Task ShowFriendRequestEditorAsync()
    {
        // Pre-fills an introduction with the signed-in user's display name only when the box is
        // blank, so text typed earlier survives closing and reopening the editor.
        if (string.IsNullOrWhiteSpace(FriendRequestMessage))
            FriendRequestMessage = $"我是{_shell.CurrentUser?.DisplayName}";
        return SetRequestEditorOpenAsync(true);
    }

    /// <summary>
    /// Runs synchronously but returns a Task, so it can be a command body and be awaited inside
    /// RunAsync.
    /// </summary>
    private Task SetRequestEditorOpenAsync(bool open)
    {
        _isRequestEditorOpen = open;
        RaiseState();
        return Task.CompletedTask;
    }

    private Task SendFriendRequestAsync() => RunAsync("好友申请已发送", async () =>
    {
        // The editor closes only on success. On failure it stays open with the typed message, and
        // the error shows in Status.
        await _shell.Api.SendFriendRequestAsync(_userId, FriendRequestMessage.Trim(), _shell.SessionToken);
        await SetRequestEditorOpenAsync(false);
    }, "发送好友申请失败：");

    private async Task TogglePinAsync()
    {
        // The new state is the inverse of the conversation's current flag. IsPinned is re-raised
        // even when no chat matches, which just re-reads the same value.
        if (Conversation is { } conversation) await _shell.SetConversationPinAsync(conversation, !conversation.IsPinned);
        OnPropertyChanged(nameof(IsPinned));
    }

    private async Task ToggleMuteAsync()
    {
        // Mirrors TogglePinAsync for the mute flag.
        if (Conversation is { } conversation) await _shell.SetConversationMuteAsync(conversation, !conversation.IsMuted);
        OnPropertyChanged(nameof(IsMuted));
    }

    /// <summary>One server action at a time; its success text or its failure (prefix + server message) becomes Status.</summary>
    private async Task RunAsync(string done, Func<Task> action, string failure)
    {
        // A second action while one runs is dropped silently, not queued; for example, a
        // double-click on save sends one request.
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            // Status is set only after the action completes. Any exception except cancellation
            // becomes prefix plus message. Cancellation propagates to the caller after finally
            // resets IsBusy.
            await action();
            Status = done;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Status = failure + exception.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void RaiseState()
    {
        foreach (var name in StateProperties) OnPropertyChanged(name);
        foreach (var command in new[] { SendMessageCommand, SaveRemarkCommand, DeleteFriendCommand, BlockFriendCommand, UnblockFriendCommand, TogglePinCommand, ToggleMuteCommand })
            command.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Returns the first value that is not null, empty or whitespace, or null when none is; for
    /// example, ("", " ", "Ann") gives "Ann".
    /// </summary>
    private static string? FirstNonEmpty(params string?[] values) => values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
}
