/*
 * Wraps a GroupMemberItem for the removal dialog, adding only a tick state and passing the
 * member's display fields through. It listens to the member's PropertyChanged so that avatar, role
 * label and display name updates reach bindings on this wrapper.
 */
using System.ComponentModel;
using DraviNia.Models;
using Microsoft.UI.Xaml.Media;

namespace DraviNia.ViewModels;

/// <summary>A group member that can be ticked for removal; names and avatar come from the member.</summary>
public sealed class SelectableGroupMemberItem : ObservableObject
{
    private bool _isSelected;

    public SelectableGroupMemberItem(GroupMemberItem member)
    {
        Member = member;
        member.PropertyChanged += Member_PropertyChanged;
    }

    public GroupMemberItem Member { get; }
    public long UserId => Member.UserId;
    public string DisplayName => Member.DisplayName;
    public string RoleLabel => Member.RoleLabel;
    public string Initial => Member.Initial;
    public string AvatarColorKey => Member.AvatarColorKey;
    public ImageSource? AvatarImage => Member.AvatarImage;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    private void Member_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The name is raised unchanged, which works because the wrapper's properties share these
        // names; Initial and AvatarColorKey changes are not passed on.
        if (e.PropertyName is nameof(GroupMemberItem.AvatarImage) or nameof(GroupMemberItem.RoleLabel) or nameof(GroupMemberItem.DisplayName))
            OnPropertyChanged(e.PropertyName);
    }
}
