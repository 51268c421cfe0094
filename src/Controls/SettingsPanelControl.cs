/*
 * Shows a settings panel whose profile, privacy and about view models are all built from the shell
 * view model assigned to ViewModel. The three commands each open a dialog through
 * ContentDialogQueue, anchored to this control's XamlRoot. ViewModel must be set before any
 * command runs, because every handler dereferences it with the null-forgiving operator.
 */
using DraviNia.Utilities;
using DraviNia.ViewModels;
using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.Models;

namespace DraviNia.Controls;

public sealed partial class SettingsPanelControl : UserControl
{
    private ShellViewModel? _viewModel;
    private ProfileSettingsViewModel? _profileViewModel;
    private PrivacySettingsViewModel? _privacyViewModel;
    private AboutSettingsViewModel? _aboutViewModel;

    public SettingsPanelControl()
    {
        InitializeComponent();
        ChangePasswordCommand = new AsyncRelayCommand(ShowChangePasswordDialogAsync);
        ClearLocalChatDataCommand = new AsyncRelayCommand(ConfirmClearLocalChatDataAsync);
        DeleteAccountCommand = new AsyncRelayCommand(ShowDeleteAccountDialogAsync);
    }

    public AsyncRelayCommand ChangePasswordCommand { get; }
    public AsyncRelayCommand ClearLocalChatDataCommand { get; }
    public AsyncRelayCommand DeleteAccountCommand { get; }
    public ProfileSettingsViewModel? ProfileViewModel => _profileViewModel;
    public PrivacySettingsViewModel? PrivacyViewModel => _privacyViewModel;
    public AboutSettingsViewModel? AboutViewModel => _aboutViewModel;

    public ShellViewModel? ViewModel
    {
        get => _viewModel;
        set
        {
            _viewModel = value;
            // The setter expects a non-null value, and each assignment rebuilds all three child
            // view models, replacing the earlier instances.
            _profileViewModel = value!.CreateProfileSettingsViewModel();
            _privacyViewModel = value.CreatePrivacySettingsViewModel();
            _aboutViewModel = value.CreateAboutSettingsViewModel();
            // The child view model properties raise no change notification, so compiled bindings
            // are refreshed by hand to pick up the new instances.
            Bindings.Update();
        }
    }

    private async Task ConfirmClearLocalChatDataAsync()
    {
        // Close is the default button, so pressing Enter cancels instead of clearing.
        var dialog = new ContentDialog
        {
            Title = "清空本地聊天记录",
            Content = "将删除当前账号在此电脑上的所有会话和消息缓存，服务器数据不会受影响。是否继续？",
            PrimaryButtonText = "清空",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = XamlRoot
        };

        // Only the primary button clears the data; any other result, such as Escape or the close
        // button, leaves it untouched.
        if (await ContentDialogQueue.ShowAsync(dialog) == ContentDialogResult.Primary)
        {
            await ViewModel!.ClearAllLocalChatDataAsync();
        }
    }

    private async Task ShowChangePasswordDialogAsync()
    {
        // A new view model is built on every invocation, so no input from a previous opening
        // carries over.
        var viewModel = new ChangePasswordViewModel(ViewModel!);
        var panel = new ChangePasswordDialog
        {
            ViewModel = viewModel
        };
        var dialog = new ContentDialog
        {
            Title = "修改登录密码",
            Content = panel,
            CloseButtonText = "关闭",
            XamlRoot = XamlRoot
        };
        await ContentDialogQueue.ShowAsync(dialog);
    }

    private async Task ShowDeleteAccountDialogAsync()
    {
        var viewModel = new DeleteAccountViewModel(ViewModel!);
        var panel = new DeleteAccountDialog(viewModel);
        var dialog = new ContentDialog
        {
            Title = "注销账号",
            Content = panel,
            PrimaryButtonText = "完成",
            CloseButtonText = "关闭",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = XamlRoot
        };

        // 只有账号注销成功后（IsDeleted == true）才允许关闭弹窗
        dialog.PrimaryButtonClick += (_, args) =>
        {
            // The close button is not hooked, so it can still dismiss the dialog without deleting.
            args.Cancel = !viewModel.IsDeleted;
        };

        await ContentDialogQueue.ShowAsync(dialog);
    }
}
