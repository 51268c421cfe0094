/*
 * Switches one window between a login page and a signed-in shell. The constructor wires up the
 * endpoint service, the shared API client and the login view model. StartAsync then resolves the
 * server and loads any saved token to choose which side to show. EnterShellAsync builds a
 * ShellViewModel for the session, hands it to every panel and the tray, and subscribes to its
 * logout, expiry and property events. LeaveShell undoes those subscriptions and disposes the
 * shell. Changes to shell properties switch the visible section and open or close a separate call
 * window, while clicked banners and tray items land in Notification_ConversationActivated.
 */
using System.ComponentModel;
using DraviNia.Controls;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;
using DraviNia.ViewModels;
using DraviNia.Views;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace DraviNia;

/// <summary>
/// The main window: the login page until a session exists, then the shell. A saved session goes
/// straight to the shell; logout or a session the server no longer accepts returns to login.
/// </summary>
public sealed partial class MainWindow : Window
{
    /// <summary>The fixed address the API client starts from; ClientEndpointService moves it onto the server it selects.</summary>
    private static readonly Uri InitialApiBase = new("https://config.example");
    /// <summary>
    /// The API client and every shell share this service, and its Changed event keeps
    /// ServerConfig.ApiHost in step with the selected server.
    /// </summary>
    private readonly ClientEndpointService _endpoints;
    /// <summary>
    /// One client serves login, registration, password recovery and each shell.
    /// </summary>
    private readonly PelnorioApiClient _api;
    /// <summary>
    /// The store is read once at start and written when a login or registration succeeds. It is
    /// cleared when the server rejects the session.
    /// </summary>
    private readonly TokenStore _tokenStore = new();
    private CallWindow? _callWindow;

    public MainWindow()
    {
        // The file ends up under the user's roaming AppData, in a DraviNia folder as
        // endpoint.json.
        var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DraviNia");
        _endpoints = new ClientEndpointService(Path.Combine(dataFolder, "endpoint.json"));
        // This is subscribed before StartAsync, so any server change after startup also reaches
        // ServerConfig.
        _endpoints.Changed += UpdateApiHost;
        _api = new PelnorioApiClient(_endpoints, InitialApiBase);
        LoginViewModel = new LoginViewModel(_api, new AppSettingsService());
        // The handler is queued on the window's dispatcher, so entering the shell runs on the UI
        // thread whatever thread raises the event; save is true so the new token is stored.
        LoginViewModel.LoginSucceeded += (_, session) => DispatcherQueue.TryEnqueue(() => _ = EnterShellAsync(session, save: true));

        InitializeComponent();
        Title = AppBrand.DisplayName;
        AppWindow.SetIcon(Path.Combine(AppContext.BaseDirectory, AppBrand.IconRelativePath));
        AppWindow.Resize(new Windows.Graphics.SizeInt32(1120, 760));
        AppLockHost.ProtectWindow(this);
        // The event is static, so it is unsubscribed in MainWindow_Closed; otherwise the closed
        // window would still receive banner clicks.
        DesktopNotificationService.ConversationActivated += Notification_ConversationActivated;
        Closed += MainWindow_Closed;
        // The constructor cannot await, so startup runs fire-and-forget.
        _ = StartAsync();
    }

    public LoginViewModel LoginViewModel { get; }

    public ShellViewModel? ShellViewModel { get; private set; }

    public string AppTitle => AppBrand.DisplayName;

    /// <summary>A second launch asked to be shown: bring this window back from the taskbar and to the front.</summary>
    public void ActivateFromExternalRequest()
    {
        // A minimized window is restored before Activate brings it to the front.
        if (AppWindow.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Minimized } presenter)
            presenter.Restore();
        Activate();
    }

    private async Task StartAsync()
    {
        try
        {
            // The catch covers only endpoint setup, so loading the saved session goes ahead even
            // when discovery fails.
            await _endpoints.EnsureInitializedAsync();
            // ServerConfig is set here once directly, as well as on each later Changed event.
            UpdateApiHost();
        }
        catch (Exception exception)
        {
            // Without a server address the saved session still opens the cached chats.
            System.Diagnostics.Debug.WriteLine("[Pelnorio] endpoint discovery failed: " + exception.Message);
        }

        // With no saved session the login page opens without a notice. A restored session enters
        // the shell with save false, because it is already stored.
        var session = await _tokenStore.LoadAsync();
        if (session is null)
            await ShowLoginAsync(null);
        else
            await EnterShellAsync(session, save: false);
    }

    /// <summary>Relative attachment paths resolve against the server the endpoint service selected.</summary>
    private void UpdateApiHost() => ServerConfig.ApiHost = _endpoints.CurrentOrNull?.BaseUrl ?? ServerConfig.ApiHost;

    // ---------------- 登录 ----------------

    private async Task ShowLoginAsync(string? notice)
    {
        // An empty notice clears any earlier one, such as an expiry message left over before a
        // later plain logout.
        LoginViewModel.SetSessionNotice(notice ?? "");
        ShellRoot.Visibility = Visibility.Collapsed;
        LoginRoot.Visibility = Visibility.Visible;
        // Bindings.Update re-reads the x:Bind values after the login side becomes visible.
        Bindings.Update();
        // A fresh QR code is requested every time the login page is shown.
        await LoginViewModel.RefreshQrAsync();
    }

    private async void RegisterButton_Click(object sender, RoutedEventArgs e)
    {
        var viewModel = new RegisterViewModel(_api);
        var dialog = new ContentDialog
        {
            Title = "注册账号",
            Content = new RegisterDialog(viewModel),
            CloseButtonText = "关闭",
            XamlRoot = RootGrid.XamlRoot
        };
        // On success the dialog is hidden before the shell is entered, all on the UI thread, and
        // the new session is saved.
        viewModel.RegisterSucceeded += (_, session) => DispatcherQueue.TryEnqueue(() =>
        {
            dialog.Hide();
            _ = EnterShellAsync(session, save: true);
        });
        await ContentDialogQueue.ShowAsync(dialog);
    }

    private async void ForgetPasswordButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ContentDialog
        {
            Title = "找回密码",
            Content = new ForgetPasswordDialog(new ForgetPasswordViewModel(_api)),
            CloseButtonText = "关闭",
            XamlRoot = RootGrid.XamlRoot
        };
        await ContentDialogQueue.ShowAsync(dialog);
    }

    // ---------------- 主界面 ----------------

    private async Task EnterShellAsync(AuthenticatedSession session, bool save)
    {
        // Pending login work is cancelled first, whichever path led here.
        LoginViewModel.CancelLoginWork();
        if (save)
            await _tokenStore.SaveAsync(session.Token, session.User);

        var shell = new ShellViewModel(session, _api, _endpoints, _tokenStore, new UiDispatcher(DispatcherQueue));
        ShellViewModel = shell;
        AppServices.ShellVM = shell;
        shell.LogoutRequested += Shell_LogoutRequested;
        shell.SessionExpired += Shell_SessionExpired;
        shell.PropertyChanged += Shell_PropertyChanged;
        // The tray belongs to this shell and is torn down by HideTray in LeaveShell.
        ShowTray(shell);
        ChatListHeader.ViewModel = shell;
        ChatPanel.ViewModel = shell;
        NotificationsPanel.ViewModel = shell;
        SettingsPanel.ViewModel = shell;
        ShellFooter.ViewModel = shell;
        ContactListPanel.ViewModel = shell;
        GroupListPanel.ViewModel = shell;
        LoginRoot.Visibility = Visibility.Collapsed;
        ShellRoot.Visibility = Visibility.Visible;
        // The current section is applied once here, because Shell_PropertyChanged only reacts to
        // later changes.
        ShowSection(shell.ActiveSection);
        Bindings.Update();
        // The shell starts only after every panel has its view model and the shell side is
        // visible.
        await shell.StartAsync();
    }

    private void LeaveShell()
    {
        if (ShellViewModel is not { } shell)
            return;
        shell.LogoutRequested -= Shell_LogoutRequested;
        shell.SessionExpired -= Shell_SessionExpired;
        shell.PropertyChanged -= Shell_PropertyChanged;
        // The call window is still the current one here, so its Closed handler hangs up or cancels
        // the call through the shell before the shell is disposed.
        _callWindow?.Close();
        HideTray(shell);
        shell.Dispose();
        ShellViewModel = null;
    }

    private void Shell_LogoutRequested(object? sender, EventArgs e) => DispatcherQueue.TryEnqueue(() =>
    {
        LeaveShell();
        _ = ShowLoginAsync(null);
    });

    private void Shell_SessionExpired(object? sender, string notice) => DispatcherQueue.TryEnqueue(() =>
    {
        // The saved token is cleared so the next start does not reuse a rejected session, and the
        // server's notice is shown on the login page.
        _tokenStore.Clear();
        LeaveShell();
        _ = ShowLoginAsync(notice);
    });

    private void Shell_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // If the shell is gone, the section falls back to "chat".
        if (e.PropertyName == nameof(ViewModels.ShellViewModel.ActiveSection))
            ShowSection(ShellViewModel?.ActiveSection ?? "chat");
        else if (e.PropertyName == nameof(ViewModels.ShellViewModel.CallState))
            UpdateCallWindow();
    }

    /// <summary>A call that starts or rings opens the call window; the call's end closes it.</summary>
    private void UpdateCallWindow()
    {
        if (ShellViewModel is not { } shell)
            return;
        // The null check ensures only one call window opens for each active call, however often
        // CallState changes.
        if (shell.CallState.IsActive && _callWindow is null)
        {
            try
            {
                var window = new CallWindow(shell);
                // Closing the window while the call is still on hangs up or cancels it.
                window.Closed += (_, _) =>
                {
                    // A window that is no longer the current one is ignored. This happens, for
                    // example, when the branch below cleared _callWindow before closing it, so an
                    // ended call is not cancelled again.
                    if (_callWindow != window) return;
                    _callWindow = null;
                    shell.CancelOrHangupCallCommand.Execute(null);
                };
                _callWindow = window;
                window.Activate();
            }
            catch (Exception exception)
            {
                // A window that failed to construct leaves no window behind, and the shell reports
                // the failure.
                _callWindow = null;
                shell.ReportCallWindowFailure(exception.Message);
            }
        }
        else if (!shell.CallState.IsActive && _callWindow is { } open)
        {
            // _callWindow is cleared before Close, so the Closed handler returns early and does
            // not hang up a call that has already ended.
            _callWindow = null;
            open.Close();
        }
    }

    /// <summary>The chat's call banner was clicked: the open call window comes back to the front.</summary>
    public void ActivateCallWindow()
    {
        // Nothing happens when no call window is open.
        if (_callWindow?.AppWindow.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Minimized } presenter)
            presenter.Restore();
        _callWindow?.Activate();
    }

    private void ShowSection(string section)
    {
        // Chat, contacts and groups share the list column and the chat panel, while notifications
        // and settings hide both.
        var showsList = section is "chat" or "contacts" or "groups";
        ChatListColumn.Visibility = showsList ? Visibility.Visible : Visibility.Collapsed;
        ChatPanel.Visibility = ChatListColumn.Visibility;
        ConversationList.Visibility = section == "chat" ? Visibility.Visible : Visibility.Collapsed;
        ContactListPanel.Visibility = section == "contacts" ? Visibility.Visible : Visibility.Collapsed;
        GroupListPanel.Visibility = section == "groups" ? Visibility.Visible : Visibility.Collapsed;
        // The contacts and groups sections pass their own name as the search kind, and every other
        // section searches conversations.
        ChatListHeader.SearchKind = section is "contacts" or "groups" ? section : "conversation";
        ChatListHeader.PlaceholderText = section switch { "contacts" => "搜索联系人", "groups" => "搜索群聊", _ => "搜索会话" };
        NotificationsPanel.Visibility = section == "notifications" ? Visibility.Visible : Visibility.Collapsed;
        SettingsPanel.Visibility = section == "settings" ? Visibility.Visible : Visibility.Collapsed;
    }

    private void SectionButton_Click(object sender, RoutedEventArgs e)
    {
        // The section name comes from the clicked button's Tag.
        if (ShellViewModel is { } shell && sender is FrameworkElement { Tag: string section })
            shell.ActiveSection = section;
    }

    private void ShellInfoBar_Closed(InfoBar sender, InfoBarClosedEventArgs args)
    {
        // This keeps the shell's flag in step with a bar the user closed.
        if (ShellViewModel is { } shell)
            shell.IsInfoOpen = false;
    }

    // ---------------- 会话列表 ----------------

    private async void ConversationList_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (ShellViewModel is { } shell && e.ClickedItem is ConversationItem conversation)
            await shell.SelectConversationAsync(conversation);
    }

    private async void GlobalSearchButton_Click(object sender, RoutedEventArgs e)
    {
        if (ShellViewModel is not { } shell)
            return;
        var viewModel = new GlobalSearchViewModel(shell);
        var dialog = new ContentDialog
        {
            Title = "搜索",
            Content = new GlobalSearchDialog(viewModel),
            CloseButtonText = "关闭",
            XamlRoot = RootGrid.XamlRoot
        };
        viewModel.Opened += (_, _) => dialog.Hide();
        await ContentDialogQueue.ShowAsync(dialog);
    }

    /// <summary>The conversation's menu: pin, mute, mark read, own window, folder, delete.</summary>
    private void ConversationItem_RightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        // The menu needs a shell and a list item that carries a conversation.
        if (ShellViewModel is not { } shell || sender is not ConversationListItemControl { Conversation: { } conversation } element)
            return;
        // Marking the event handled stops it from bubbling to parent elements.
        e.Handled = true;

        var menu = new MenuFlyout();
        // Labels and actions are fixed from the state when the menu opens; for a pinned item the
        // entry reads 取消置顶 and unpins it.
        AddMenuItem(menu, conversation.IsPinned ? "取消置顶" : "置顶", () => shell.SetConversationPinAsync(conversation, !conversation.IsPinned));
        AddMenuItem(menu, conversation.IsMuted ? "关闭免打扰" : "消息免打扰", () => shell.SetConversationMuteAsync(conversation, !conversation.IsMuted));
        AddMenuItem(menu, "标为已读", () => shell.MarkConversationReadAsync(conversation));
        AddMenuItem(menu, "在独立窗口中打开", () => DetachedChatWindow.OpenAsync(shell, conversation));
        var folders = new MenuFlyoutSubItem { Text = "分组" };
        ConversationFolderMenu.Populate(folders, shell, element, conversation);
        menu.Items.Add(folders);
        menu.Items.Add(new MenuFlyoutSeparator());
        AddMenuItem(menu, "删除会话", () => ConfirmDeleteConversationAsync(shell, conversation));
        // The menu opens at the tap point relative to the item.
        menu.ShowAt(element, e.GetPosition(element));
    }

    private async Task ConfirmDeleteConversationAsync(ShellViewModel shell, ConversationItem conversation)
    {
        var dialog = new ContentDialog
        {
            Title = "删除会话",
            Content = $"删除与“{conversation.DisplayName}”的会话及其聊天记录？",
            PrimaryButtonText = "删除",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = RootGrid.XamlRoot
        };
        // Only the 删除 button deletes. Close is the default button, so pressing Enter cancels.
        if (await ContentDialogQueue.ShowAsync(dialog) == ContentDialogResult.Primary)
            await shell.DeleteConversationAsync(conversation);
    }

    private static void AddMenuItem(MenuFlyout menu, string text, Func<Task> action)
    {
        var item = new MenuFlyoutItem { Text = text };
        item.Click += async (_, _) => await action();
        menu.Items.Add(item);
    }

    /// <summary>A clicked notification banner: this window comes to the front on that conversation (or the friend requests).</summary>
    private void Notification_ConversationActivated(object? sender, long conversationId) => DispatcherQueue.TryEnqueue(() =>
    {
        // The window comes to the front even when no shell exists, and then nothing more happens.
        ActivateFromExternalRequest();
        if (ShellViewModel is not { } shell)
            return;
        // This reserved id stands for friend requests and opens the contacts section.
        if (conversationId == ViewModels.ShellViewModel.FriendRequestsTrayConversationId)
            shell.ActiveSection = "contacts";
        else if (shell.Conversations.FirstOrDefault(item => item.ConvId == conversationId) is { } conversation)
        {
            // The chat section is activated before selection so the chosen conversation is
            // visible; an id not in Conversations only brings the window forward.
            shell.ActivateChatSection();
            _ = shell.SelectConversationAsync(conversation);
        }
    });

    private void MainWindow_Closed(object sender, WindowEventArgs args)
    {
        // LeaveShell also closes the call window and tray, and the login view model is disposed
        // last.
        DesktopNotificationService.ConversationActivated -= Notification_ConversationActivated;
        LeaveShell();
        LoginViewModel.Dispose();
    }
}
