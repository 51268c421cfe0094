/*
 * Shows a friend-requests view model in a XAML control. On load it subscribes to the model's
 * property changes and starts loading; on unload it unsubscribes and disposes the model. Changes
 * to the listed display properties refresh the compiled bindings. Clicking a request opens a
 * detail dialog for its sender through the dialog queue.
 */
#nullable disable
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class FriendRequestsDialog : UserControl
{
    public FriendRequestsViewModel ViewModel { get; }

    public FriendRequestsDialog(FriendRequestsViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        Loaded += FriendRequestsDialog_Loaded;
        Unloaded += FriendRequestsDialog_Unloaded;
    }

    private async void FriendRequestsDialog_Loaded(object sender, RoutedEventArgs e)
    {
        // Removing the handler before adding it keeps one subscription if Loaded fires again
        // without an Unloaded in between.
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        await ViewModel.LoadAsync();
    }

    private void FriendRequestsDialog_Unloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.Dispose();
    }

    private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(FriendRequestsViewModel.IsLoading)
            or nameof(FriendRequestsViewModel.HasStatus)
            or nameof(FriendRequestsViewModel.IsEmpty)
            or nameof(FriendRequestsViewModel.Status)
            or nameof(FriendRequestsViewModel.CountLabel)
            or nameof(FriendRequestsViewModel.SearchText)
            or nameof(FriendRequestsViewModel.HasSearchText))
        {
            // Bindings.Update re-evaluates every compiled binding, not just the one whose property
            // changed.
            Bindings.Update();
        }
    }

    private async void RequestsList_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Items with a non-positive sender id are ignored, so no detail dialog opens for them.
        if (e.ClickedItem is not FriendRequestItem item || item.FromId <= 0) return;
        await ContentDialogQueue.ShowAsync(new FriendDetailDialog(new FriendDetailViewModel(ViewModel.ShellViewModel, item.FromId)).CreateHostDialog(XamlRoot));
    }
}
