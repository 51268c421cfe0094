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

    private async void ContactList_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is FriendItem friend && ViewModel != null)
            await ViewModel.OpenFriendChatAsync(friend.FriendId);
    }
}
