/*
 * Shows a friend picker for inviting group members. On load it subscribes to the view model's
 * change notifications, which refresh the compiled bindings, and then loads the friends. Clicking
 * an entry toggles that friend, and letter buttons scroll the list to the matching header.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.ComponentModel;
using System.Linq;
using DraviNia.ViewModels;

namespace DraviNia.Controls
{
    public sealed partial class InviteGroupMembersDialog : UserControl
    {
        public InviteGroupMembersDialog(InviteGroupMembersViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();

            Loaded += InviteGroupMembersDialog_Loaded;
            Unloaded += InviteGroupMembersDialog_Unloaded;
        }

        public InviteGroupMembersViewModel ViewModel { get; }

        private async void InviteGroupMembersDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps a single subscription if Loaded fires
            // again, so each change triggers one binding refresh.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            await ViewModel.LoadFriendsAsync();
        }

        private void InviteGroupMembersDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler stops binding refreshes while the control is out of the tree,
            // and Loaded adds it back.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e) => Bindings.Update();

        private void FriendListView_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.ClickedItem is CreateGroupFriendEntry entry && entry.Friend is not null)
                ViewModel.ToggleFriend(entry.Friend);
        }

        private void AlphabetButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement { Tag: string letter })
            {
                // Only header rows whose letter matches the button's Tag count as targets, and if
                // none matches, the click does nothing.
                var target = ViewModel.FriendEntries.FirstOrDefault(item => item.IsHeader && item.Letter == letter);
                if (target is not null)
                    FriendListView.ScrollIntoView(target, ScrollIntoViewAlignment.Leading);
            }
        }
    }
}
