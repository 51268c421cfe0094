/*
 * A settings control that mirrors an about-settings view model. It listens to the view model's
 * PropertyChanged and, for a fixed set of property names, refreshes the generated bindings and
 * sets the status InfoBar severity in code. Loaded re-subscribes by reassigning the stored view
 * model, and Unloaded detaches. The static restore flow needs no control instance: it asks for
 * confirmation, shows a progress dialog that receives the view model's messages, closes it, and on
 * failure shows an error dialog, with every dialog shown through ContentDialogQueue.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using DraviNia.Utilities;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class AboutSettingsControl : UserControl
{
    /// <summary>
    /// When null, the control shows Success severity, because the severity check requires HasError
    /// to be exactly true.
    /// </summary>
    private AboutSettingsViewModel? _viewModel;

    public AboutSettingsControl()
    {
        InitializeComponent();
        Loaded += AboutSettingsControl_Loaded;
        Unloaded += AboutSettingsControl_Unloaded;
    }

    public AboutSettingsViewModel? ViewModel
    {
        get => _viewModel;
        set
        {
            // The old view model is detached first, so reassigning the same instance leaves
            // exactly one subscription.
            if (_viewModel is not null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            _viewModel = value;
            if (_viewModel is not null)
            {
                _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }

            // Severity is set here rather than bound, so it must be recomputed after every binding
            // refresh.
            Bindings.Update();
            SyncStatusSeverity();
        }
    }

    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Any other name is ignored, including null or empty, which by convention means all
        // properties changed.
        if (e.PropertyName is nameof(AboutSettingsViewModel.HasError)
            or nameof(AboutSettingsViewModel.HasStatus)
            or nameof(AboutSettingsViewModel.Status)
            or nameof(AboutSettingsViewModel.IsCheckingUpdate)
            or nameof(AboutSettingsViewModel.IsBackingUpChats)
            or nameof(AboutSettingsViewModel.IsRestoringChats)
            or nameof(AboutSettingsViewModel.IsChatBackupBusy)
            or nameof(AboutSettingsViewModel.HasUpdateSummary)
            or nameof(AboutSettingsViewModel.IsDownloadingUpdate)
            or nameof(AboutSettingsViewModel.UpdateDownloadLabel)
            or nameof(AboutSettingsViewModel.UpdateDownloadProgress)
            or nameof(AboutSettingsViewModel.CanDownloadUpdate)
            or nameof(AboutSettingsViewModel.UpdateSummary)
            or nameof(AboutSettingsViewModel.CanOpenLatestDownload))
        {
            Bindings.Update();
            SyncStatusSeverity();
        }
    }

    /// <summary>
    /// Unloaded unsubscribes; assigning the same view model again runs the setter, which
    /// subscribes once more and refreshes the bindings and severity.
    /// </summary>
    private void AboutSettingsControl_Loaded(object sender, RoutedEventArgs e) => ViewModel = _viewModel;

    private void AboutSettingsControl_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }

    private async void RestoreChatsButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement element)
        {
            // The attached flyout is closed before any dialog opens over it.
            FlyoutBase.GetAttachedFlyout(element)?.Hide();
        }

        await RestoreChatsAsync(_viewModel, XamlRoot);
    }

    /// <summary>The restore with confirmation and progress, shared with the shell footer.</summary>
    internal static async Task RestoreChatsAsync(AboutSettingsViewModel? viewModel, XamlRoot xamlRoot)
    {
        // This check makes a click during a running backup or restore do nothing.
        if (viewModel is null || viewModel.IsChatBackupBusy)
        {
            return;
        }

        var confirm = new ContentDialog
        {
            Title = "恢复聊天记录",
            Content = "将从云端最新备份恢复到本机，并覆盖当前本地聊天缓存。恢复完成后会自动刷新会话、通讯录和群聊，是否继续？",
            PrimaryButtonText = "恢复",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = xamlRoot
        };

        // Only the primary button proceeds, and because Close is the default button, pressing
        // Enter cancels.
        if (await ContentDialogQueue.ShowAsync(confirm) != ContentDialogResult.Primary)
        {
            return;
        }

        var progressText = new TextBlock
        {
            Text = "正在准备恢复...",
            TextWrapping = TextWrapping.Wrap
        };
        var progressDialog = new ContentDialog
        {
            Title = "正在恢复聊天记录",
            Content = new StackPanel
            {
                Spacing = 14,
                Children =
                {
                    new ProgressBar { IsIndeterminate = true },
                    progressText
                }
            },
            XamlRoot = xamlRoot
        };
        // Progress<T> captures the synchronization context at construction, so reports from the
        // restore update the TextBlock on the UI thread.
        var progress = new Progress<string>(message => progressText.Text = message);

        // This is deliberately not awaited yet, because the returned task completes only after
        // Hide is called.
        var showOperation = ContentDialogQueue.ShowAsync(progressDialog);
        try
        {
            // There is a 120 ms pause before the restore begins.
            await Task.Delay(120);
            await viewModel.RestoreChatsWithProgressAsync(progress);
            progressText.Text = "恢复完成，正在刷新界面...";
            // The completion text stays visible for 250 ms before the dialog closes.
            await Task.Delay(250);
        }
        catch (Exception ex)
        {
            progressDialog.Hide();
            // Awaiting the show task ensures the progress dialog is fully closed before the error
            // dialog is queued.
            await showOperation;
            await ShowRestoreErrorAsync(ex.Message, xamlRoot);
            return;
        }

        progressDialog.Hide();
        await showOperation;
    }

    private static async Task ShowRestoreErrorAsync(string message, XamlRoot xamlRoot)
    {
        var errorDialog = new ContentDialog
        {
            Title = "恢复失败",
            Content = string.IsNullOrWhiteSpace(message) ? "恢复聊天记录失败，请稍后重试。" : message,
            CloseButtonText = "知道了",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = xamlRoot
        };
        await ContentDialogQueue.ShowAsync(errorDialog);
    }

    private void SyncStatusSeverity()
    {
        StatusInfoBar.Severity = ViewModel?.HasError == true ? InfoBarSeverity.Error : InfoBarSeverity.Success;
    }
}
