using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Media;

namespace DraviNia.Models;

/// <summary>
/// One friend in the contact list (GET friends). The display name prefers the remark the user
/// gave, then the friend's nickname and username. Only AvatarImage changes after loading.
/// </summary>
public sealed class FriendItem : INotifyPropertyChanged
{
    private ImageSource? _avatarImage;

    public event PropertyChangedEventHandler? PropertyChanged;

    public long FriendId { get; set; }
    public string? Username { get; set; }
    public string? Nickname { get; set; }
    public string? Remark { get; set; }
    public string? Avatar { get; set; }

    public string DisplayName => !string.IsNullOrWhiteSpace(Remark) ? Remark
        : !string.IsNullOrWhiteSpace(Nickname) ? Nickname
        : !string.IsNullOrWhiteSpace(Username) ? Username : $"用户 {FriendId}";

    public ImageSource? AvatarImage
    {
        get => _avatarImage;
        set
        {
            if (ReferenceEquals(_avatarImage, value)) return;
            _avatarImage = value;
            OnPropertyChanged();
        }
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
