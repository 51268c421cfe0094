using DraviNia.Services;
using DraviNia.Utilities;
using DraviNia.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace DraviNia.Controls;

/// <summary>
/// The bottom of the shell's section rail: own profile card, chat background, app lock, the
/// settings page's update check, restore and clear, and logout.
/// </summary>
public sealed partial class ShellFooterControl : UserControl
{
    public ShellFooterControl()
    {
        // Commands are assigned before the bindings first read them (x:Bind defaults to OneTime).
        ConfirmLogoutCommand = new AsyncRelayCommand(ConfirmLogoutAsync);
        ShowSelfDetailCommand = new AsyncRelayCommand(ShowSelfDetailAsync);
        ShowChatBackgroundCommand = new AsyncRelayCommand(ShowChatBackgroundAsync);
        ShowAppLockSettingsCommand = new AsyncRelayCommand(ShowAppLockSettingsAsync);
        LockApplicationCommand = new AsyncRelayCommand(() =>
        {
            AppLockService.Shared.Lock();
            return Task.CompletedTask;
        }, () => AppLockService.Shared.IsEnabled);
        // Update check, restore and clear are the settings page's own: its about view model shows
        // the result there.
        CheckVersionCommand = new AsyncRelayCommand(CheckVersionAsync);
        RestoreChatDataCommand = new AsyncRelayCommand(() => AboutSettingsControl.RestoreChatsAsync(FindSettingsPanel().AboutViewModel, XamlRoot));
        ConfirmClearLocalChatDataCommand = new AsyncRelayCommand(() => FindSettingsPanel().ClearLocalChatDataCommand.ExecuteAsync(null));
        InitializeComponent();
        Loaded += (_, _) =>
        {
            AppLockService.Shared.Changed -= AppLock_Changed;
            AppLockService.Shared.Changed += AppLock_Changed;
            LockApplicationCommand.RaiseCanExecuteChanged();
        };
        Unloaded += (_, _) => AppLockService.Shared.Changed -= AppLock_Changed;
    }

    public AsyncRelayCommand ConfirmLogoutCommand { get; }
    public AsyncRelayCommand ShowSelfDetailCommand { get; }
    public AsyncRelayCommand ShowChatBackgroundCommand { get; }
    public AsyncRelayCommand ShowAppLockSettingsCommand { get; }
    public AsyncRelayCommand LockApplicationCommand { get; }
    public AsyncRelayCommand CheckVersionCommand { get; }
    public AsyncRelayCommand RestoreChatDataCommand { get; }
    public AsyncRelayCommand ConfirmClearLocalChatDataCommand { get; }

    /// <summary>The signed-in shell; assigned on every entry to the shell.</summary>
    public ShellViewModel? ViewModel { get; set; }

    private void AppLock_Changed(object? sender, EventArgs e) =>
        DispatcherQueue.TryEnqueue(LockApplicationCommand.RaiseCanExecuteChanged);

    /// <summary>The shell's settings section, a sibling of the rail this footer sits in.</summary>
    private SettingsPanelControl FindSettingsPanel()
    {
        for (DependencyObject? element = this; element is not null; element = VisualTreeHelper.GetParent(element))
            if (element is Panel panel && panel.Children.OfType<SettingsPanelControl>().FirstOrDefault() is { } settings)
                return settings;
        throw new InvalidOperationException("找不到设置页。");
    }

    private async Task ConfirmLogoutAsync()
    {
        var dialog = new ContentDialog
        {
            Title = "退出登录",
            Content = "退出后需要重新扫码登录，本机聊天记录会保留。",
            PrimaryButtonText = "退出",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = XamlRoot
        };
        if (await ContentDialogQueue.ShowAsync(dialog) == ContentDialogResult.Primary)
            await ViewModel!.LogoutAsync();
    }

    /// <summary>The signed-in user's own card, opened like the chat panel opens other users' cards.</summary>
    private async Task ShowSelfDetailAsync()
    {
        if (ViewModel?.CurrentUser is not { } user)
            return;
        await ContentDialogQueue.ShowAsync(new FriendDetailDialog(new FriendDetailViewModel(ViewModel, user.UserId)).CreateHostDialog(XamlRoot));
    }

    private async Task ShowChatBackgroundAsync()
    {
        // Each choice is saved to ChatBackgroundStore.Shared at once, which the chat panel follows.
        using var picker = new ChatBackgroundPicker();
        var dialog = new ContentDialog
        {
            Title = "聊天背景",
            Content = picker,
            CloseButtonText = "完成",
            XamlRoot = XamlRoot
        };
        await ContentDialogQueue.ShowAsync(dialog);
    }

    private async Task ShowAppLockSettingsAsync()
    {
        var viewModel = new AppLockSettingsViewModel(AppLockService.Shared);
        var current = new PasswordBox { Header = "当前应用锁密码", MaxLength = 64 };
        var password = new PasswordBox { Header = "新密码（6–64 位）", MaxLength = 64 };
        var confirm = new PasswordBox { Header = "确认新密码", MaxLength = 64 };
        var status = new InfoBar { IsClosable = false };
        var save = new Button { Style = (Style)Application.Current.Resources["AccentButtonStyle"], Command = viewModel.SaveCommand };
        var disable = new Button { Content = "关闭应用锁", Command = viewModel.DisableCommand };
        current.PasswordChanged += (_, _) => viewModel.CurrentPassword = current.Password;
        password.PasswordChanged += (_, _) => viewModel.NewPassword = password.Password;
        confirm.PasswordChanged += (_, _) => viewModel.ConfirmPassword = confirm.Password;
        void sync()
        {
            // Set mode asks for the new password twice; with a password set, the current one
            // changes it or turns the lock off.
            current.Visibility = disable.Visibility = viewModel.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
            confirm.Visibility = viewModel.IsEnabled ? Visibility.Collapsed : Visibility.Visible;
            save.Content = viewModel.IsEnabled ? "修改密码" : "开启应用锁";
            status.IsOpen = viewModel.HasStatus;
            status.Message = viewModel.Status;
            status.Severity = viewModel.HasError ? InfoBarSeverity.Error : InfoBarSeverity.Success;
        }
        viewModel.PropertyChanged += (_, e) =>
        {
            // IsEnabled is raised after each success: the typed passwords are cleared then.
            if (e.PropertyName == nameof(AppLockSettingsViewModel.IsEnabled))
                current.Password = password.Password = confirm.Password = "";
            sync();
        };
        sync();
        var dialog = new ContentDialog
        {
            Title = "应用锁",
            Content = new StackPanel
            {
                Spacing = 12,
                MinWidth = 320,
                Children = { current, password, confirm, status, new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { save, disable } } }
            },
            CloseButtonText = "关闭",
            XamlRoot = XamlRoot
        };
        await ContentDialogQueue.ShowAsync(dialog);
    }

    /// <summary>Shows the settings section and runs its about page's update check, whose result shows there.</summary>
    private async Task CheckVersionAsync()
    {
        var settings = FindSettingsPanel();
        ViewModel!.ActiveSection = "settings";
        await settings.AboutViewModel!.CheckUpdateCommand.ExecuteAsync(null);
        // The about block ends the settings page; scrolled to the end, its status is in view.
        if (settings.Content is ScrollViewer scroll)
            scroll.ChangeView(null, scroll.ScrollableHeight, null);
    }
}
