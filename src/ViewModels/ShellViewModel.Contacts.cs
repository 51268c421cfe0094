using System.Collections.ObjectModel;
using DraviNia.Models;

namespace DraviNia.ViewModels;

public sealed partial class ShellViewModel
{
    private string _contactSearchText = "";
    private string _groupSearchText = "";

    /// <summary>The friend list as last loaded from the server.</summary>
    public ObservableCollection<FriendItem> Contacts { get; } = new();

    public string ContactSearchText
    {
        get => _contactSearchText;
        set => SetProperty(ref _contactSearchText, value ?? "");
    }

    public string GroupSearchText
    {
        get => _groupSearchText;
        set => SetProperty(ref _groupSearchText, value ?? "");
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
            if (!_messageAvatarImages.TryGetValue(url, out var image))
            {
                image = await _avatarCache.GetAvatarAsync(url, _sessionCts.Token);
                _messageAvatarImages[url] = image;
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

    private void Realtime_FriendRequestReceived(FriendRequestNotification notification)
    {
        _dispatcher.RunAsync(() =>
        {
            _friendRequestUnread++;
            ShowInfo(notification.Title);
        });
    }
}
