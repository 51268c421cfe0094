/*
 * Loads one group's detail and member list through the shell's API. The viewer's role comes from
 * the member whose id matches the signed-in user, so every permission flag depends on Members
 * being loaded. Server actions run through RunAsync, one at a time behind IsBusy, with the outcome
 * in Status. Member actions are commands that take a GroupMemberItem as their parameter and check
 * permission both to enable themselves and again before running. RaiseState re-announces derived
 * properties and re-queries every command after the detail or the members change.
 */
using System.Collections.ObjectModel;
using DraviNia.Models;
using DraviNia.Utilities;

namespace DraviNia.ViewModels;

/// <summary>
/// One group's details and members as the signed-in user may manage them. The owner (role 2)
/// names admins, transfers the group and dissolves it; the owner and admins (role 1) edit the
/// name, notice and avatar and moderate members below them (mute, remove); everyone invites
/// friends and, except the owner, may leave. Detail becomes null once the user left or dissolved
/// the group, which closes its dialog.
/// </summary>
public sealed class GroupDetailViewModel : ObservableObject
{
    /// <summary>A mute from the member list lasts one day.</summary>
    private static readonly TimeSpan MuteDuration = TimeSpan.FromDays(1);
    /// <summary>
    /// Derived properties re-raised by RaiseState. MemberCountLabel and MyRole read Members, so
    /// LoadMembersAsync also calls RaiseState.
    /// </summary>
    private static readonly string[] StateProperties =
    [
        nameof(Detail), nameof(DisplayName), nameof(Initial), nameof(AvatarUrl), nameof(MemberCountLabel), nameof(MyRole),
        nameof(IsOwner), nameof(CanEdit), nameof(CanManageMembers), nameof(CanManageAdmins), nameof(CanLeave)
    ];

    private readonly ShellViewModel _shell;
    private GroupDetailItem? _detail;
    private string _groupName = "";
    private string _notice = "";
    private string _memberSearchText = "";
    private string _status = "";
    private bool _isBusy;

    public GroupDetailViewModel(ShellViewModel shell, long groupId)
    {
        _shell = shell;
        GroupId = groupId;
        // Name and notice are saved separately. Each passes only its own field and leaves the
        // other update arguments null.
        SaveNameCommand = new AsyncRelayCommand(() => UpdateGroupAsync(name: GroupName), () => CanEdit);
        SaveNoticeCommand = new AsyncRelayCommand(() => UpdateGroupAsync(notice: Notice), () => CanEdit);
        SetAdminCommand = MemberCommand(CanSetAdmin, member => SetRoleAsync(member, 1));
        RemoveAdminCommand = MemberCommand(CanRemoveAdmin, member => SetRoleAsync(member, 0));
        TransferOwnerCommand = MemberCommand(CanTransferOwner, TransferOwnerAsync);
        MuteCommand = MemberCommand(member => CanModerate(member) && member.CanMute,
            member => MuteAsync(member, DateTimeOffset.Now.Add(MuteDuration).ToUnixTimeMilliseconds()));
        // A MuteUntil of 0 lifts the mute; MuteAsync uses the same value to choose its message.
        UnmuteCommand = MemberCommand(member => CanModerate(member) && member.CanUnmute, member => MuteAsync(member, 0));
        LeaveCommand = new AsyncRelayCommand(() => EndMembershipAsync(false), () => CanLeave);
        DissolveCommand = new AsyncRelayCommand(() => EndMembershipAsync(true), () => IsOwner);
    }

    /// <summary>Raised after an admin change or an ownership transfer went through.</summary>
    public event EventHandler? RoleManagementCompleted;

    public long GroupId { get; }
    public ShellViewModel ShellViewModel => _shell;
    public ObservableCollection<GroupMemberItem> Members { get; } = [];
    public ObservableCollection<GroupMemberItem> FilteredMembers { get; } = [];

    public GroupDetailItem? Detail
    {
        get => _detail;
        private set
        {
            _detail = value;
            // Assigning Detail overwrites the name and notice boxes and discards unsaved edits;
            // null clears them.
            GroupName = value?.Name ?? "";
            Notice = value?.Notice ?? "";
            RaiseState();
        }
    }

    public string DisplayName => Detail?.DisplayName ?? $"群聊 {GroupId}";
    public string Initial => Detail?.Initial ?? "群";
    public string AvatarColorKey => $"group:{GroupId}";
    public string? AvatarUrl => Detail?.Avatar;
    public string MemberCountLabel => $"{Members.Count} 人";
    /// <summary>
    /// 0 when signed out, so no member matches and MyRole falls to 0.
    /// </summary>
    public long CurrentUserId => _shell.CurrentUser?.UserId ?? 0;
    /// <summary>
    /// Taken from the member list, not from Detail. Until members load, the viewer counts as role 0
    /// and sees no management actions.
    /// </summary>
    public int MyRole => Members.FirstOrDefault(member => member.UserId == CurrentUserId)?.Role ?? 0;
    public bool IsOwner => MyRole == 2;
    public bool CanEdit => MyRole >= 1 && Detail is not null;
    public bool CanManageMembers => MyRole >= 1;
    public bool CanManageAdmins => IsOwner;
    /// <summary>
    /// The owner can't leave; the owner can only dissolve the group or transfer it first.
    /// </summary>
    public bool CanLeave => Detail is not null && !IsOwner;
    public bool IsEmpty => FilteredMembers.Count == 0;

    public string GroupName
    {
        get => _groupName;
        set => SetProperty(ref _groupName, value ?? "");
    }

    public string Notice
    {
        get => _notice;
        set => SetProperty(ref _notice, value ?? "");
    }

    public string MemberSearchText
    {
        get => _memberSearchText;
        set
        {
            if (SetProperty(ref _memberSearchText, value ?? "")) RefreshFilter();
        }
    }

    public string Status
    {
        get => _status;
        private set
        {
            if (SetProperty(ref _status, value)) OnPropertyChanged(nameof(HasStatus));
        }
    }

    public bool HasStatus => !string.IsNullOrWhiteSpace(Status);

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public AsyncRelayCommand SaveNameCommand { get; }
    public AsyncRelayCommand SaveNoticeCommand { get; }
    public AsyncRelayCommand SetAdminCommand { get; }
    public AsyncRelayCommand RemoveAdminCommand { get; }
    public AsyncRelayCommand TransferOwnerCommand { get; }
    public AsyncRelayCommand MuteCommand { get; }
    public AsyncRelayCommand UnmuteCommand { get; }
    public AsyncRelayCommand LeaveCommand { get; }
    public AsyncRelayCommand DissolveCommand { get; }

    /// <summary>
    /// Promotion excludes the viewer and ids of 0 or less. The member's own CanPromoteToAdmin flag
    /// adds the member-side condition.
    /// </summary>
    public bool CanSetAdmin(GroupMemberItem member) => IsOwner && member.UserId != CurrentUserId && member.UserId > 0 && member.CanPromoteToAdmin;

    public bool CanRemoveAdmin(GroupMemberItem member) => IsOwner && member.CanDemoteAdmin;

    public bool CanTransferOwner(GroupMemberItem member) => IsOwner && member.UserId != CurrentUserId && member.CanTransferOwner;

    /// <summary>The owner moderates anyone else, an admin only plain members.</summary>
    public bool CanModerate(GroupMemberItem member) =>
        member.UserId != CurrentUserId && member.UserId > 0 && (MyRole == 2 ? member.Role != 2 : MyRole == 1 && member.Role == 0);

    /// <summary>
    /// Members load before Detail is assigned, so the flags RaiseState announces already see the
    /// viewer's role. A failure in either call leaves Detail as it was.
    /// </summary>
    public Task LoadAsync() => RunAsync("", async () =>
    {
        var detail = await _shell.Api.GetGroupDetailAsync(GroupId, _shell.SessionToken);
        await LoadMembersAsync();
        Detail = detail;
    }, "加载群资料失败：");

    public async Task LoadMembersAsync()
    {
        var members = await _shell.Api.GetGroupMembersAsync(GroupId, _shell.SessionToken);
        Members.Clear();
        // The owner first, then admins, then members in joining order.
        foreach (var member in members.OrderByDescending(member => member.Role)) Members.Add(member);
        // The filter is rebuilt from the new list, then role-based state is re-raised.
        RefreshFilter();
        RaiseState();
    }

    /// <summary>Sets the avatar (already uploaded) as the group's; the server tells the members.</summary>
    public Task UpdateAvatarAsync(string avatarUrl) => UpdateGroupAsync(avatar: avatarUrl);

    private Task UpdateGroupAsync(string? name = null, string? notice = null, string? avatar = null) =>
        RunAsync(notice is not null ? "群公告已更新" : avatar is not null ? "群头像已更新" : "群名称已更新", async () =>
        {
            // The detail returned by the server replaces Detail, which also resets GroupName and
            // Notice to the saved values.
            Detail = await _shell.Api.UpdateGroupAsync(GroupId, name?.Trim(), notice?.Trim(), avatar, null, _shell.SessionToken);
        }, "修改群资料失败：");

    private Task SetRoleAsync(GroupMemberItem member, int role) => RunAsync(role == 1 ? "已设为管理员" : "已取消管理员", async () =>
    {
        await _shell.Api.SetGroupMemberRoleAsync(GroupId, member.UserId, role, _shell.SessionToken);
        // Set on the item only after the call succeeds. An exception skips
        // RoleManagementCompleted, so the event fires only on success.
        member.Role = role;
        RoleManagementCompleted?.Invoke(this, EventArgs.Empty);
    }, "设置管理员失败：");

    private Task TransferOwnerAsync(GroupMemberItem member) => RunAsync($"已将群主转让给 {member.DisplayName}", async () =>
    {
        await _shell.Api.TransferGroupOwnerAsync(GroupId, member.UserId, _shell.SessionToken);
        // OwnerId is set on the existing detail. LoadMembersAsync then re-sorts the members, and
        // its RaiseState refreshes IsOwner, so the former owner loses owner commands.
        Detail!.OwnerId = member.UserId;
        // Both roles change, so the list is read again.
        await LoadMembersAsync();
        RoleManagementCompleted?.Invoke(this, EventArgs.Empty);
    }, "转让群主失败：");

    private Task MuteAsync(GroupMemberItem member, long muteUntil) => RunAsync(muteUntil > 0 ? "已禁言" : "已解除禁言", async () =>
    {
        await _shell.Api.MuteGroupMemberAsync(GroupId, member.UserId, muteUntil, _shell.SessionToken);
        // Stored on the item only after the server accepts the change.
        member.MuteUntil = muteUntil;
    }, "禁言设置失败：");

    private Task EndMembershipAsync(bool dissolve) => RunAsync(dissolve ? "群聊已解散" : "已退出群聊", async () =>
    {
        if (dissolve)
            await _shell.Api.DissolveGroupAsync(GroupId, _shell.SessionToken);
        else
            await _shell.Api.LeaveGroupAsync(GroupId, _shell.SessionToken);
        // Null turns CanEdit and CanLeave off and closes the dialog; Members stays as loaded.
        Detail = null;
    }, dissolve ? "解散群聊失败：" : "退出群聊失败：");

    /// <summary>
    /// Builds a member command whose parameter must be a GroupMemberItem that passes canExecute.
    /// The check runs both for enabling and again at run time, so a stale button state runs
    /// nothing.
    /// </summary>
    private AsyncRelayCommand MemberCommand(Func<GroupMemberItem, bool> canExecute, Func<GroupMemberItem, Task> execute) =>
        new(parameter => parameter is GroupMemberItem member && canExecute(member) ? execute(member) : Task.CompletedTask,
            parameter => parameter is GroupMemberItem member && canExecute(member));

    /// <summary>One server action at a time; its success text or its failure (prefix + server message) becomes Status.</summary>
    private async Task RunAsync(string done, Func<Task> action, string failure)
    {
        // A request while another runs is dropped, not queued.
        if (IsBusy) return;
        IsBusy = true;
        try
        {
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

    private void RefreshFilter()
    {
        var keyword = MemberSearchText.Trim();
        FilteredMembers.Clear();
        // Matches by pinyin on the display name or by case-insensitive substring in AccountLabel.
        // An empty keyword lists everyone, since any string contains the empty string.
        foreach (var member in Members.Where(member => PinyinSearch.Matches(member.DisplayName, keyword)
                     || member.AccountLabel.Contains(keyword, StringComparison.OrdinalIgnoreCase)))
            FilteredMembers.Add(member);
        OnPropertyChanged(nameof(IsEmpty));
    }

    private void RaiseState()
    {
        foreach (var name in StateProperties) OnPropertyChanged(name);
        // Every command is re-queried because each one reads the viewer's role, Detail, or both.
        foreach (var command in new[] { SaveNameCommand, SaveNoticeCommand, LeaveCommand, DissolveCommand, SetAdminCommand, RemoveAdminCommand, TransferOwnerCommand, MuteCommand, UnmuteCommand })
            command.RaiseCanExecuteChanged();
    }
}
