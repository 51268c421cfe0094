/*
 * Builds a conversation's folder submenu and the dialog that creates a new folder. Populate
 * rebuilds the submenu from the view model's folders and the conversation's current folder id.
 * Every menu action runs through RunAsync, which turns exceptions into a user notice.
 * ShowCreateDialogAsync creates the folder, optionally assigns the conversation to it, and uses a
 * static flag so only one create dialog is open at a time.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.Models;
using DraviNia.Utilities;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

internal static class ConversationFolderMenu
{
    /// <summary>
    /// Shared by all callers; while it is true, ShowCreateDialogAsync returns at once without
    /// showing anything.
    /// </summary>
    private static bool _createDialogOpen;

    public static void Populate(
        MenuFlyoutSubItem menu,
        ShellViewModel viewModel,
        FrameworkElement owner,
        ConversationItem? conversation)
    {
        // Clearing first stops a reopened menu from gaining duplicate items; for a null or
        // system-notification conversation the submenu stays empty and disabled.
        menu.Items.Clear();
        menu.IsEnabled = conversation != null && !conversation.IsSystemNotification;
        if (conversation == null || conversation.IsSystemNotification)
        {
            return;
        }

        var currentFolderId = viewModel.GetConversationFolderId(conversation.ConvId);
        var removeItem = new MenuFlyoutItem { Text = "移出分组" };
        // Assigning a null folder id is how the conversation leaves its folder, so this is
        // disabled when it has none.
        removeItem.IsEnabled = currentFolderId.HasValue;
        removeItem.Click += async (_, _) => await RunAsync(
            viewModel,
            () => viewModel.AssignConversationFolderAsync([conversation], null));
        menu.Items.Add(removeItem);

        foreach (var folder in viewModel.CustomConversationFolders)
        {
            var item = new ToggleMenuFlyoutItem
            {
                Text = folder.Name,
                IsChecked = currentFolderId == folder.Id
            };
            item.Click += async (_, _) => await RunAsync(
                viewModel,
                () => viewModel.AssignConversationFolderAsync([conversation], folder.Id));
            menu.Items.Add(item);
        }

        menu.Items.Add(new MenuFlyoutSeparator());
        var create = new MenuFlyoutItem { Text = "新建分组并加入…" };
        create.Click += async (_, _) => await RunAsync(
            viewModel,
            () => ShowCreateDialogAsync(viewModel, owner, conversation));
        menu.Items.Add(create);
    }

    /// <summary>
    /// Catches every exception from the action, including dialog failures, and shows its message as
    /// a notice, so nothing escapes the async click handlers.
    /// </summary>
    private static async Task RunAsync(ShellViewModel viewModel, Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            viewModel.ShowUserNotice($"分组操作失败：{ex.Message}");
        }
    }

    public static async Task ShowCreateDialogAsync(
        ShellViewModel viewModel,
        FrameworkElement owner,
        ConversationItem? conversation = null)
    {
        // A second request while a dialog is open is ignored rather than queued.
        if (_createDialogOpen)
        {
            return;
        }

        _createDialogOpen = true;
        try
        {
            var nameBox = new TextBox
            {
                Header = "分组名称",
                PlaceholderText = "例如：工作、客户、朋友",
                MaxLength = 20
            };
            var error = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Foreground = ThemeBrushes.Get(
                    "SystemFillColorCriticalBrush", Microsoft.UI.Colors.Red),
                Visibility = Visibility.Collapsed
            };
            var content = new StackPanel
            {
                Spacing = 12,
                MinWidth = 300
            };
            content.Children.Add(nameBox);
            if (conversation != null)
            {
                content.Children.Add(new TextBlock
                {
                    Text = $"创建后将“{conversation.DisplayName}”加入分组",
                    TextWrapping = TextWrapping.Wrap
                });
            }
            content.Children.Add(error);
            var dialog = new ContentDialog
            {
                Title = "新建分组",
                Content = content,
                PrimaryButtonText = "创建",
                CloseButtonText = "取消",
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = owner.XamlRoot,
                IsPrimaryButtonEnabled = false
            };

            // The dialog starts with the primary button disabled because the box is empty; it
            // stays enabled only while the name has non-whitespace text.
            nameBox.TextChanged += (_, _) => dialog.IsPrimaryButtonEnabled =
                !string.IsNullOrWhiteSpace(nameBox.Text);

            long? createdId = null;
            dialog.PrimaryButtonClick += async (_, args) =>
            {
                // The deferral holds the dialog open until the awaits finish, so setting
                // args.Cancel in the catch still takes effect.
                var deferral = args.GetDeferral();
                try
                {
                    // If creation succeeded but assignment failed, a retry reuses the stored id
                    // instead of creating a second folder. The name box is then locked so the name
                    // can't drift from the created folder.
                    createdId ??= await viewModel.CreateConversationFolderAsync(nameBox.Text);
                    nameBox.IsEnabled = false;
                    if (conversation != null)
                    {
                        await viewModel.AssignConversationFolderAsync(
                            [conversation], createdId);
                    }
                }
                catch (Exception ex)
                {
                    // Cancelling keeps the dialog open with the error shown, so the user can retry
                    // or close it.
                    args.Cancel = true;
                    error.Text = ex.Message;
                    error.Visibility = Visibility.Visible;
                }
                finally
                {
                    deferral.Complete();
                }
            };

            await ContentDialogQueue.ShowAsync(dialog);
        }
        finally
        {
            // Reset in finally so a failure while showing the dialog doesn't block later calls.
            _createDialogOpen = false;
        }
    }
}
