/*
 * Hosts the create-group dialog body around a CreateGroupViewModel given at construction. On load
 * it subscribes to the view model's property changes and loads friends, and any change refreshes
 * the compiled bindings until unload detaches the handler. Friend clicks toggle selection, and
 * alphabet buttons scroll to that letter's header.
 */
using System.ComponentModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.ViewModels;

namespace DraviNia.Controls
{
    /// <summary>
    /// The body of the create-group dialog: the group name and the friends to pick, listed by letter.
    /// </summary>
    public sealed partial class CreateGroupDialog : UserControl
    {
        public CreateGroupDialog(CreateGroupViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
            Loaded += CreateGroupDialog_Loaded;
            Unloaded += CreateGroupDialog_Unloaded;
        }

        public CreateGroupViewModel ViewModel { get; }

        private async void CreateGroupDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing first keeps a repeated Loaded from subscribing twice.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            await ViewModel.LoadFriendsAsync();
        }

        private void CreateGroupDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-evaluates every compiled binding, whatever property changed.
            Bindings.Update();
        }

        private void FriendListView_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Header rows and entries without a friend are ignored.
            if (e.ClickedItem is CreateGroupFriendEntry entry)
            {
                SelectableFriendItem friend = entry.Friend;
                if (friend != null)
                {
                    ViewModel.ToggleFriend(friend);
                }
            }
        }

        private void AlphabetButton_Click(object sender, RoutedEventArgs e)
        {
            // Each alphabet button carries its letter in Tag; anything else is ignored.
            if (sender is not FrameworkElement element || element.Tag is not string letter)
            {
                return;
            }

            CreateGroupFriendEntry header = ViewModel.FriendEntries.FirstOrDefault(item => item.IsHeader && item.Letter == letter);
            // If no header has that letter, the click does nothing; Leading puts the header at the
            // top.
            if (header != null)
            {
                FriendListView.ScrollIntoView(header, ScrollIntoViewAlignment.Leading);
            }
        }
    }
}
