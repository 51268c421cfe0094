using System.ComponentModel;
using DraviNia.Services;
using DraviNia.ViewModels;
using DraviNia.Views;
using Windows.Graphics;

namespace DraviNia;

/// <summary>
/// The tray icon of a signed-in shell: hovering shows the preview card, a click brings the next
/// unread conversation to the front of the new-message list and opens that list (or, with nothing
/// new, this window); a list item opens its conversation here as a clicked banner does.
/// </summary>
public sealed partial class MainWindow
{
    private readonly TrayMessageListViewModel _trayMessages = new();
    private TrayIcon? _trayIcon;
    private TrayPreviewViewModel? _trayPreview;
    private TrayPreviewWindow? _trayPreviewWindow;
    private TrayMessageListWindow? _trayListWindow;

    private void ShowTray(ShellViewModel shell)
    {
        _trayPreview = new TrayPreviewViewModel(shell);
        _trayPreviewWindow = new TrayPreviewWindow(_trayPreview);
        _trayListWindow = new TrayMessageListWindow(_trayMessages);
        _trayListWindow.ConversationRequested += id => Notification_ConversationActivated(this, id);
        shell.NotificationRequested += Shell_NotificationRequested;
        shell.PropertyChanged += Tray_ShellPropertyChanged;
        _trayIcon = new TrayIcon(WinRT.Interop.WindowNative.GetWindowHandle(this), Path.Combine(AppContext.BaseDirectory, AppBrand.IconRelativePath), AppBrand.DisplayName);
        _trayIcon.PopupOpened += anchor => _trayPreviewWindow?.ShowAt(anchor);
        _trayIcon.PopupClosed += () => _trayPreviewWindow?.Hide();
        _trayIcon.Selected += TrayIcon_Selected;
    }

    private void HideTray(ShellViewModel shell)
    {
        shell.NotificationRequested -= Shell_NotificationRequested;
        shell.PropertyChanged -= Tray_ShellPropertyChanged;
        _trayIcon?.Dispose();
        _trayPreviewWindow?.Close();
        _trayListWindow?.Close();
        _trayPreview?.Dispose();
        _trayMessages.Clear();
        (_trayIcon, _trayPreviewWindow, _trayListWindow, _trayPreview) = (null, null, null, null);
    }

    private void TrayIcon_Selected(PointInt32 anchor)
    {
        _trayPreviewWindow?.Hide();
        if (_trayMessages.CycleNextUnreadConversationToFront() is null)
            ActivateFromExternalRequest();
        else
            _trayListWindow?.ShowAt(anchor);
    }

    private void Shell_NotificationRequested(object? sender, TrayNotificationEventArgs e) => DispatcherQueue.TryEnqueue(() =>
        _trayMessages.AddMessage(e.ConversationId, e.Title, e.Body, e.UnreadCount, e.AvatarImage, e.AvatarInitial, e.AvatarColorKey));

    /// <summary>Read conversations leave the list; the friend-request entry stays until it is opened or nothing is unread.</summary>
    private void Tray_ShellPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(ViewModels.ShellViewModel.TotalUnread) || sender is not ViewModels.ShellViewModel shell)
            return;
        var unreadConversationIds = shell.Conversations.Where(item => item.Unread > 0 && !item.IsMuted).Select(item => item.ConvId).ToHashSet();
        unreadConversationIds.Add(ViewModels.ShellViewModel.FriendRequestsTrayConversationId);
        _trayMessages.SyncUnreadState(shell.TotalUnread, unreadConversationIds);
    }
}
