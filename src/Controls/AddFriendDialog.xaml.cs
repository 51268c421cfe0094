using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using DraviNia.ViewModels;
using Windows.System;

namespace DraviNia.Controls;

/// <summary>Search a user and write the request message; the hosting dialog's primary button sends it.</summary>
public sealed partial class AddFriendDialog : UserControl
{
    public AddFriendDialog(AddFriendViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
    }

    public AddFriendViewModel ViewModel { get; }

    /// <summary>A fixed 420 width, so the dialog does not jump as results come and go.</summary>
    public static void ConfigureDialogSize(ContentDialog dialog)
    {
        dialog.Resources["ContentDialogMinWidth"] = 420d;
        dialog.Resources["ContentDialogMaxWidth"] = 420d;
    }

    private async void KeywordBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Enter searches instead of pressing the dialog's primary button.
        if (e.Key != VirtualKey.Enter) return;
        e.Handled = true;
        await ViewModel.SearchAsync();
    }
}
