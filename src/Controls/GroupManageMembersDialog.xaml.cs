/*
 * Shows the view model's filtered group members as a selectable list and offers role actions on a
 * member through a right-click menu. The control keeps one selected member and listens to that
 * item's change notifications so its compiled bindings stay current. When the view model reports a
 * change that drops the selected member from the filtered list, the first remaining member is
 * selected instead. View model handlers are attached on Loaded and removed on Unloaded. Completed
 * role management and profile requests are passed to the host through CloseRequested and
 * MemberProfileRequested.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.ComponentModel;
using System.Linq;
using DraviNia.Models;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class GroupManageMembersDialog : UserControl
{
    private GroupMemberItem? _selectedMember;

    public GroupManageMembersDialog(GroupDetailViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        Loaded += GroupManageMembersDialog_Loaded;
        Unloaded += GroupManageMembersDialog_Unloaded;
    }

    public GroupDetailViewModel ViewModel { get; }

    public event EventHandler<long>? MemberProfileRequested;
    public event EventHandler? CloseRequested;

    private GroupMemberItem? SelectedMember
    {
        get => _selectedMember;
        set
        {
            // Assigning the same reference does nothing, so there is no duplicate subscription and
            // no extra binding refresh.
            if (ReferenceEquals(_selectedMember, value))
            {
                return;
            }

            // Detach from the old item so that later edits to it no longer refresh this view.
            if (_selectedMember is not null)
            {
                _selectedMember.PropertyChanged -= SelectedMember_PropertyChanged;
            }

            _selectedMember = value;
            if (_selectedMember is not null)
            {
                _selectedMember.PropertyChanged += SelectedMember_PropertyChanged;
            }

            // This private property raises no change notification, so the compiled bindings are
            // refreshed by hand.
            Bindings.Update();
        }
    }

    private void GroupManageMembersDialog_Loaded(object sender, RoutedEventArgs e)
    {
        // Removing each handler before adding it keeps exactly one subscription if Loaded runs
        // again.
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        ViewModel.RoleManagementCompleted -= ViewModel_RoleManagementCompleted;
        ViewModel.RoleManagementCompleted += ViewModel_RoleManagementCompleted;
        SelectFirstAvailableMember();
        Bindings.Update();
    }

    private void GroupManageMembersDialog_Unloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.RoleManagementCompleted -= ViewModel_RoleManagementCompleted;
        // Clearing the selection also detaches the member's PropertyChanged handler.
        SelectedMember = null;
    }

    private void ViewModel_RoleManagementCompleted(object? sender, EventArgs e)
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // This check runs on every view model property change. For example, if a filter leaves
        // only members B and C while A is selected, the selection moves to B. If nothing is left,
        // the selection becomes null.
        if (SelectedMember is not null && !ViewModel.FilteredMembers.Contains(SelectedMember))
        {
            SelectFirstAvailableMember();
        }

        Bindings.Update();
    }

    private void SelectedMember_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        Bindings.Update();
    }

    private void MemberList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SelectedMember = MemberList.SelectedItem as GroupMemberItem;
    }

    private void SelectFirstAvailableMember()
    {
        // FirstOrDefault gives null for an empty list. Setting MemberList.SelectedItem raises
        // SelectionChanged, which assigns the same reference again, and the setter's reference
        // check ignores it.
        var firstMember = ViewModel.FilteredMembers.FirstOrDefault();
        SelectedMember = firstMember;
        MemberList.SelectedItem = firstMember;
    }

    private void GroupMember_ProfileRequested(object? sender, GroupMemberItem member)
    {
        // User ids of zero or below are not forwarded to the host.
        if (member.UserId > 0)
        {
            MemberProfileRequested?.Invoke(this, member.UserId);
        }
    }

    private void ManageMember_RightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        // Each row element carries its member in Tag, and right-taps from any other sender are
        // ignored.
        if (sender is not FrameworkElement { Tag: GroupMemberItem member } element)
        {
            return;
        }

        // The tapped member becomes the selection, so the list matches the member the menu acts
        // on.
        SelectedMember = member;
        MemberList.SelectedItem = member;
        var menu = new MenuFlyout();
        AddCommandItem(menu, "设为管理员", ViewModel.SetAdminCommand, member, ViewModel.CanSetAdmin(member));
        AddCommandItem(menu, "取消管理员", ViewModel.RemoveAdminCommand, member, ViewModel.CanRemoveAdmin(member));
        AddTransferOwnerItem(menu, member);
        // If no action is allowed, no menu is shown and the event stays unhandled.
        if (menu.Items.Count == 0)
        {
            return;
        }

        menu.ShowAt(element, e.GetPosition(element));
        e.Handled = true;
    }

    private static void AddCommandItem(MenuFlyout menu, string text, AsyncRelayCommand command, GroupMemberItem member, bool canExecute)
    {
        // Permission is checked once when the menu is built and again through CanExecute on click,
        // because state can change while the menu is open.
        if (!canExecute)
        {
            return;
        }

        var item = new MenuFlyoutItem { Text = text };
        item.Click += async (_, _) =>
        {
            if (command.CanExecute(member))
            {
                await command.ExecuteAsync(member);
            }
        };
        menu.Items.Add(item);
    }

    /// <summary>
    /// This follows the same pattern as AddCommandItem, but the permission check and the command
    /// both come from the view model's owner-transfer members.
    /// </summary>
    private void AddTransferOwnerItem(MenuFlyout menu, GroupMemberItem member)
    {
        if (!ViewModel.CanTransferOwner(member))
        {
            return;
        }

        var item = new MenuFlyoutItem { Text = "转让群主" };
        item.Click += async (_, _) =>
        {
            if (ViewModel.TransferOwnerCommand.CanExecute(member))
            {
                await ViewModel.TransferOwnerCommand.ExecuteAsync(member);
            }
        };
        menu.Items.Add(item);
    }
}
