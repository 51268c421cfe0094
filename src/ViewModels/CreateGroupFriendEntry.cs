using System.ComponentModel;
using Microsoft.UI.Xaml.Media;

namespace DraviNia.ViewModels;

/// <summary>
/// One row of an A-Z friend picker: a letter header, or a friend under that letter whose tick and
/// avatar follow the friend item. Bindable because the invite dialog reads Letter with {Binding}.
/// </summary>
[Microsoft.UI.Xaml.Data.Bindable]
public sealed class CreateGroupFriendEntry : ObservableObject
{
    private CreateGroupFriendEntry(string letter, SelectableFriendItem? friend)
    {
        Letter = letter;
        Friend = friend;
        if (friend is not null) friend.PropertyChanged += Friend_PropertyChanged;
    }

    public static CreateGroupFriendEntry Header(string letter) => new(letter, null);

    public static CreateGroupFriendEntry Row(string letter, SelectableFriendItem friend) => new(letter, friend);

    public string Letter { get; }
    public SelectableFriendItem? Friend { get; }
    public bool IsHeader => Friend is null;
    public bool IsFriend => Friend is not null;
    public bool IsSelected => Friend?.IsSelected ?? false;
    public string DisplayName => Friend?.DisplayName ?? "";
    public string Initial => Friend?.Initial ?? "";
    public string AvatarColorKey => Friend?.AvatarColorKey ?? "";
    public ImageSource? AvatarImage => Friend?.AvatarImage;
    public string SecondaryLabel => Friend?.SecondaryLabel ?? "";
    public bool HasSecondaryLabel => Friend?.HasSecondaryLabel ?? false;

    private void Friend_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(SelectableFriendItem.IsSelected) or nameof(SelectableFriendItem.AvatarImage))
            OnPropertyChanged(e.PropertyName);
    }
}
