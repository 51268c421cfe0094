using System.ComponentModel;
using DraviNia.Models;
using Microsoft.UI.Xaml.Media;

namespace DraviNia.ViewModels;

/// <summary>
/// A friend row that can be ticked, in the create-group and invite lists. Names and avatar come
/// from the friend, whose avatar may arrive after the row is shown.
/// </summary>
public sealed class SelectableFriendItem : ObservableObject
{
    private readonly FriendItem _friend;
    private bool _isSelected;

    public SelectableFriendItem(FriendItem friend)
    {
        _friend = friend;
        _friend.PropertyChanged += Friend_PropertyChanged;
    }

    public long FriendId => _friend.FriendId;
    public string DisplayName => _friend.DisplayName;
    /// <summary>The account name, which search also matches.</summary>
    public string SecondaryLabel => _friend.Username ?? "";
    public bool HasSecondaryLabel => !string.IsNullOrWhiteSpace(SecondaryLabel);
    public string Initial => string.IsNullOrWhiteSpace(DisplayName) ? "友" : DisplayName[..1];
    public string AvatarColorKey => $"user:{FriendId}";
    public ImageSource? AvatarImage => _friend.AvatarImage;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    private void Friend_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(FriendItem.AvatarImage)) OnPropertyChanged(nameof(AvatarImage));
    }
}
