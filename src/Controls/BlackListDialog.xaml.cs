/*
 * Shows blocked friends: on load it subscribes to view model changes and loads data, on unload it
 * unsubscribes and disposes the view model, and clicking an entry opens that user's detail dialog
 * through the queue.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.Utilities;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class BlackListDialog : UserControl
{
    public BlackListDialog(BlackListViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        Loaded += BlackListDialog_Loaded;
        Unloaded += BlackListDialog_Unloaded;
    }

    public BlackListViewModel ViewModel { get; }

    private async void BlackListDialog_Loaded(object sender, RoutedEventArgs e)
    {
        // Removing first keeps a repeated Loaded event from attaching the handler twice.
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        await ViewModel.LoadAsync();
    }

    private void BlackListDialog_Unloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.Dispose();
    }

    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Re-evaluates every compiled binding, whichever property changed.
        Bindings.Update();
    }

    private async void BlockedFriendList_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Skips clicks on other item types and on entries whose user id is zero or negative.
        if (e.ClickedItem is not BlockedFriendListItem item || item.UserId <= 0)
        {
            return;
        }

        await ContentDialogQueue.ShowAsync(new FriendDetailDialog(new FriendDetailViewModel(ViewModel.ShellViewModel, item.UserId)).CreateHostDialog(XamlRoot));
    }
}
