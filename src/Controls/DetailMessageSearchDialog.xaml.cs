/*
 * Shows a message search dialog whose results and filters live in the supplied view model, and
 * reports what the user picks to its host through events instead of acting on messages itself.
 * Clicking a result, or choosing the locate entry in a context menu, raises MessageSelected.
 * Right-tapping an image, video or file result builds a menu whose entries depend on that
 * message's flags. The view model is refreshed when the control loads and disposed when it
 * unloads.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Foundation.Collections;
using DraviNia.Models;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class DetailMessageSearchDialog : UserControl
{
    public DetailMessageSearchDialog(DetailMessageSearchViewModel viewModel)
    {
        // The view model is assigned before InitializeComponent so it is already set when the XAML
        // is built.
        ViewModel = viewModel;
        InitializeComponent();
        Loaded += DetailMessageSearchDialog_Loaded;
        Unloaded += DetailMessageSearchDialog_Unloaded;
    }

    public DetailMessageSearchViewModel ViewModel { get; }

    public event EventHandler<ChatMessage>? MessageSelected;
    public event EventHandler<ChatMessage>? CopyImageRequested;
    public event EventHandler<ChatMessage>? SaveAttachmentRequested;
    public event EventHandler<ChatMessage>? ShowAttachmentInFolderRequested;
    public event EventHandler? CloseRequested;

    public void ConfigureLayout(double width, double height)
    {
        // Each side is clamped on its own, so a request of 1000 by 300 becomes 720 by 360.
        var targetWidth = Math.Clamp(width, 360, 720);
        var targetHeight = Math.Clamp(height, 360, 640);
        SearchDialogRoot.Width = targetWidth;
        // Setting the Max value to the same target keeps the root from stretching past the clamped
        // size.
        SearchDialogRoot.MaxWidth = targetWidth;
        SearchDialogRoot.Height = targetHeight;
        SearchDialogRoot.MaxHeight = targetHeight;
    }

    private async void DetailMessageSearchDialog_Loaded(object sender, RoutedEventArgs e)
    {
        // Focus moves to the search box only after the refresh has finished.
        await ViewModel.RefreshAsync(false);
        SearchTextBox.Focus(FocusState.Programmatic);
    }

    private void DetailMessageSearchDialog_Unloaded(object sender, RoutedEventArgs e)
    {
        // The view model passed in by the caller is disposed here, so the caller must not reuse it
        // once the dialog unloads.
        ViewModel.Dispose();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private void TypeFilterTabView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The filter value is taken from the selected tab's Tag, and a tab without a string Tag
        // leaves the current filter unchanged.
        if (TypeFilterTabView.SelectedItem is TabViewItem item &&
            item.Tag is string filter)
        {
            ViewModel.TypeFilter = filter;
        }
    }

    private void ResultList_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is DetailMessageSearchResultItem item)
        {
            MessageSelected?.Invoke(this, item.Message);
        }
    }

    private void MediaResult_RightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        // A result item with a non-null Message is required; otherwise the tap is left unhandled.
        if (sender is not FrameworkElement element ||
            element.DataContext is not DetailMessageSearchResultItem { Message: { } message })
        {
            return;
        }

        if (!CanShowMediaContextMenu(message))
        {
            return;
        }

        // The event is marked handled only when a menu will be shown, so right-taps on other
        // results keep routing.
        e.Handled = true;
        var menu = new MenuFlyout();
        if (message.CanCopyImage)
        {
            AddMenuItem(menu, "复制图片", "\uEB9F", () => CopyImageRequested?.Invoke(this, message));
        }

        if (message.CanSaveAttachment)
        {
            AddMenuItem(menu, "另存为", "\uE74E", () => SaveAttachmentRequested?.Invoke(this, message));
        }

        // This entry is added without any condition, so the menu always has at least one item.
        AddMenuItem(menu, "定位聊天", "\uE8B5", () => MessageSelected?.Invoke(this, message));
        if (message.HasAttachment)
        {
            AddMenuItem(menu, "在文件夹中显示", "\uE8B7", () => ShowAttachmentInFolderRequested?.Invoke(this, message));
        }

        menu.ShowAt(element, e.GetPosition(element));
    }

    private static bool CanShowMediaContextMenu(ChatMessage message)
    {
        return message.IsImage || message.IsVideo || message.IsFile;
    }

    private static void AddMenuItem(MenuFlyout menu, string text, string glyph, Action action)
    {
        var item = new MenuFlyoutItem
        {
            Text = text,
            Icon = new FontIcon { Glyph = glyph }
        };
        // The handler ignores the sender and event arguments and just runs the captured action.
        item.Click += delegate { action(); };
        menu.Items.Add(item);
    }
}
