using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.Models;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

/// <summary>The shell's friend list; clicking a friend opens the chat.</summary>
public sealed partial class ContactListPanelControl : UserControl
{
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel), typeof(ShellViewModel), typeof(ContactListPanelControl), new PropertyMetadata(null));

    public ContactListPanelControl()
    {
        InitializeComponent();
    }

    public ShellViewModel ViewModel
    {
        get => (ShellViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    private void FriendRequestsButton_Click(object sender, RoutedEventArgs e) =>
        ShowListFlyout(sender, new FriendRequestsDialog(new FriendRequestsViewModel(ViewModel)));

    private void BlackListButton_Click(object sender, RoutedEventArgs e) =>
        ShowListFlyout(sender, new BlackListDialog(new BlackListViewModel(ViewModel)));

    /// <summary>The lists open as flyouts under their buttons, so a row's profile (a queued ContentDialog) opens while the list is shown.</summary>
    private static void ShowListFlyout(object button, UIElement content) =>
        new Flyout { Content = content }.ShowAt((FrameworkElement)button);

    private async void ContactList_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is FriendItem friend && ViewModel != null)
            await ViewModel.OpenFriendChatAsync(friend.FriendId);
    }
}
