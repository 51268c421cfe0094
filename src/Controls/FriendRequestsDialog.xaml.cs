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
        this.Loaded += FriendRequestsDialog_Loaded;
        this.Unloaded += FriendRequestsDialog_Unloaded;
    }

    private async void FriendRequestsDialog_Loaded(object sender, RoutedEventArgs e)
    {
        // Loaded can fire again when the control re-enters the visual tree, so detaching first
        // keeps exactly one handler and avoids duplicate Bindings.Update calls.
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
            // Bindings.Update re-evaluates every compiled binding on this control, not just the
            // one for the changed property.
            Bindings.Update();
        }
    }

    private async void RequestsList_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Only FriendRequestItem clicks with a positive sender id open the detail dialog.
        if (e.ClickedItem is not FriendRequestItem item || item.FromId <= 0) return;
        var detail = new FriendDetailDialog(new FriendDetailViewModel(ViewModel.ShellViewModel, item.FromId));
        var dialog = new ContentDialog
        {
            Content = detail,
            Padding = new Thickness(0),
            Background = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources
                ["SolidBackgroundFillColorBaseBrush"],
            IsPrimaryButtonEnabled = false,
            IsSecondaryButtonEnabled = false,
            XamlRoot = this.XamlRoot
        };
        // Setting these resources on the dialog itself affects only this dialog; equal min and max
        // widths fix it at 360.
        dialog.Resources["ContentDialogPadding"] = new Thickness(0);
        dialog.Resources["ContentDialogContentMargin"] = new Thickness(0);
        dialog.Resources["ContentDialogMinWidth"] = 360d;
        dialog.Resources["ContentDialogMaxWidth"] = 360d;
        // Both dialog buttons are disabled, so the detail view's close request is the way this
        // dialog gets hidden.
        detail.CloseRequested += (_, _) => dialog.Hide();
        // WinUI allows only one open ContentDialog at a time, so showing goes through the shared
        // queue.
        await ContentDialogQueue.ShowAsync(dialog);
    }
}
