using System.Collections.ObjectModel;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;

namespace DraviNia.ViewModels;

public sealed partial class ShellViewModel
{
    private string _contactSearchText = "";
    private string _groupSearchText = "";

    private List<GroupItem> _groups = [];

    /// <summary>The friend list as last loaded from the server.</summary>
    public ObservableCollection<FriendItem> Contacts { get; } = new();

    /// <summary>The friends whose name, remark or account contains ContactSearchText.</summary>
    public ObservableCollection<FriendItem> FilteredContacts { get; } = new();

    /// <summary>The groups, split into the ones the user owns and the ones joined, filtered by GroupSearchText.</summary>
    public ObservableCollection<GroupListSection> GroupSections { get; } = new();

    /// <summary>The session's API client, for the contact and group dialogs' view models.</summary>
    public PelnorioApiClient Api => _api;

    /// <summary>Cancelled when the session ends, so the dialogs' requests end with it.</summary>
    public CancellationToken SessionToken => _sessionCts.Token;

    public string ContactSearchText
    {
        get => _contactSearchText;
        set
        {
            if (SetProperty(ref _contactSearchText, value ?? ""))
                ApplyContactFilter();
        }
    }

    public string GroupSearchText
    {
        get => _groupSearchText;
        set
        {
            if (SetProperty(ref _groupSearchText, value ?? ""))
                ApplyGroupSections();
        }
    }

    private void ApplyContactFilter()
    {
        var keyword = _contactSearchText.Trim();
        FilteredContacts.Clear();
        foreach (var friend in Contacts.Where(friend => PinyinSearch.Matches(friend.DisplayName, keyword)
            || (friend.Username?.Contains(keyword, StringComparison.OrdinalIgnoreCase) ?? false)
            || PinyinSearch.Matches(friend.Nickname, keyword)))
            FilteredContacts.Add(friend);
    }

    private void ApplyGroupSections()
    {
        var keyword = _groupSearchText.Trim();
        var owned = new GroupListSection("我创建的群聊");
        var joined = new GroupListSection("我加入的群聊");
        foreach (var group in _groups.Where(group => keyword.Length == 0 || group.DisplayName.Contains(keyword, StringComparison.OrdinalIgnoreCase)))
            (group.OwnerId == CurrentUser?.UserId ? owned : joined).Items.Add(group);
        GroupSections.Clear();
        GroupSections.Add(owned);
        GroupSections.Add(joined);
    }

    /// <summary>Loads the group list from the server into GroupSections.</summary>
    public async Task LoadGroupsAsync()
    {
        _groups = await _api.GetGroupsAsync(_sessionCts.Token);
        ApplyGroupSections();
    }

    /// <summary>Friends and groups are loaded at start and again when the server reports a change; a failure keeps the old lists.</summary>
    private async Task RefreshContactsAndGroupsAsync()
    {
        try
        {
            await LoadFriendsAsync();
            await LoadGroupsAsync();
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            AddEvent("CONTACTS failed: " + exception.Message);
        }
    }

    /// <summary>Opens the group's chat, creating the conversation entry when the list has none yet.</summary>
    public async Task OpenGroupChatAsync(GroupItem group)
    {
        var groupId = group.EffectiveGroupId;
        var conversation = Conversations.FirstOrDefault(item => item.IsGroup && (item.TargetId == groupId || item.ConvId == groupId));
        if (conversation == null)
        {
            conversation = new ConversationItem
            {
                ConvId = groupId,
                TargetId = groupId,
                IsGroup = true,
                Name = group.DisplayName,
                AvatarUrl = group.Avatar ?? "",
                UpdatedAt = DateTimeOffset.Now.ToUnixTimeMilliseconds()
            };
            Conversations.Add(conversation);
        }

        ActiveSection = "chat";
        await SelectConversationAsync(conversation);
    }

    /// <summary>Loads the friend list from the server and keeps it in Contacts.</summary>
    public async Task<IReadOnlyList<FriendItem>> LoadFriendsAsync()
    {
        if (_isLoadingContacts)
            return Contacts.ToList();
        _isLoadingContacts = true;
        try
        {
            var friends = await _api.GetFriendsAsync(_sessionCts.Token);
            Contacts.Clear();
            foreach (var friend in friends)
                Contacts.Add(friend);
            ApplyContactFilter();
            return friends;
        }
        finally
        {
            _isLoadingContacts = false;
        }
    }

    /// <summary>Fills the friend's avatar image from the shared avatar cache; failures leave the initial.</summary>
    public async Task LoadFriendAvatarAsync(FriendItem friend)
    {
        var url = friend.Avatar?.Trim() ?? "";
        if (string.IsNullOrWhiteSpace(url))
            return;
        try
        {
            if (!_avatarImagesByUrl.TryGetValue(url, out var image))
            {
                image = await _avatarCache.GetAvatarAsync(url, _sessionCts.Token);
                _avatarImagesByUrl[url] = image;
            }
            await _dispatcher.RunAsync(() => friend.AvatarImage = image);
        }
        catch
        {
        }
    }

    public async Task InviteGroupMembersAsync(long groupId, List<long> userIds)
    {
        await _api.InviteGroupMembersAsync(groupId, userIds, _sessionCts.Token);
        // The member list changed, so the @ list is loaded again when next needed.
        if (_mentionMembersGroupId == groupId)
            _mentionMembersGroupId = 0;
        ShowInfo($"已邀请 {userIds.Count} 位好友");
    }

    /// <summary>The 新的朋友 list was loaded: its requests are seen, so the badge no longer turns red for them.</summary>
    public void MarkFriendRequestsRead()
    {
        _friendRequestUnread = 0;
        UpdateTaskbarBadge();
    }

    private void Realtime_FriendRequestReceived(FriendRequestNotification notification)
    {
        _dispatcher.RunAsync(() =>
        {
            _friendRequestUnread++;
            ShowInfo(notification.Title);
            NotifyDesktop(notification.Title, notification.Body, FriendRequestsTrayConversationId);
            UpdateTaskbarBadge();
            _ = RefreshContactsAndGroupsAsync();
        });
    }

    // ---------------- 打开好友私聊 ----------------

    public async Task OpenFriendChatAsync(long friendId)
    {
        if (CurrentUser == null || friendId <= 0)
        {
            return;
        }

        var conversation = Conversations.FirstOrDefault(item => !item.IsGroup && item.TargetId == friendId);
        if (conversation == null)
        {
            var friend = Contacts.FirstOrDefault(item => item.FriendId == friendId);
            conversation = friend == null
                ? new ConversationItem
                {
                    ConvId = ConvIdUtil.BuildPrivate(CurrentUser.UserId, friendId),
                    TargetId = friendId,
                    IsGroup = false,
                    Name = "好友",
                    LastMessage = "点击开始聊天",
                    UpdatedAt = DateTimeOffset.Now.ToUnixTimeMilliseconds()
                }
                : EnsureFriendConversation(friend);

            if (!Conversations.Contains(conversation))
            {
                Conversations.Add(conversation);
            }
        }

        ActiveSection = "chat";
        await SelectConversationAsync(conversation);
    }
}
