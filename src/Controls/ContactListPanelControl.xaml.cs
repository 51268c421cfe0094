using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.Models;
using DraviNia.Utilities;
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

    private async void FriendRequestsButton_Click(object sender, RoutedEventArgs e) =>
        await ShowDialogAsync("新的朋友", new FriendRequestsDialog(new FriendRequestsViewModel(ViewModel)));

    private async void BlackListButton_Click(object sender, RoutedEventArgs e) =>
        await ShowDialogAsync("黑名单", new BlackListDialog(new BlackListViewModel(ViewModel)));

    private Task ShowDialogAsync(string title, UIElement content) =>
        ContentDialogQueue.ShowAsync(new ContentDialog { Title = title, Content = content, CloseButtonText = "关闭", XamlRoot = XamlRoot });

    private async void ContactList_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is FriendItem friend && ViewModel != null)
            await ViewModel.OpenFriendChatAsync(friend.FriendId);
    }
}
