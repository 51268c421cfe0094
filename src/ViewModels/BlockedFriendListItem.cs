using DraviNia.Models;
using Microsoft.UI.Xaml.Media;

namespace DraviNia.ViewModels;

/// <summary>A blacklisted user's row; IsOperating is set while the row's unblock runs.</summary>
public sealed class BlockedFriendListItem(UserInfo user) : ObservableObject
{
    private ImageSource? _avatarImage;
    private bool _isOperating;

    public long UserId => user.UserId;
    public string? Avatar => user.Avatar;
    public string DisplayName => user.DisplayName;
    public string AccountLabel => string.IsNullOrWhiteSpace(user.Username) ? "" : $"账号：{user.Username}";
    public bool HasAccountLabel => AccountLabel.Length > 0;
    public string Initial => string.IsNullOrWhiteSpace(DisplayName) ? "友" : DisplayName[..1];
    public string AvatarColorKey => $"user:{UserId}";

    public ImageSource? AvatarImage
    {
        get => _avatarImage;
        set => SetProperty(ref _avatarImage, value);
    }

    public bool IsOperating
    {
        get => _isOperating;
        set => SetProperty(ref _isOperating, value);
    }
}
