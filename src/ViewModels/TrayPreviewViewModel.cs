/*
 * Exposes tray-preview text built from the shell view model: the user name, its initial, and the
 * connection, unread and sync labels. The constructor subscribes to the shell's PropertyChanged.
 * Whenever one of a fixed set of shell properties changes, every label is recomputed. Dispose
 * removes the subscription.
 */
using DraviNia.Models;

namespace DraviNia.ViewModels;

public sealed class TrayPreviewViewModel : ObservableObject, IDisposable
{
    private readonly ShellViewModel _shell;
    private string _userName = "";
    private string _connectionLabel = "";
    private string _unreadLabel = "";
    private string _systemUnreadLabel = "";
    private string _syncLabel = "";
    private string _initial = "";

    public TrayPreviewViewModel(ShellViewModel shell)
    {
        _shell = shell;
        _shell.PropertyChanged += Shell_PropertyChanged;
        Refresh();
    }

    /// <summary>
    /// This value is read straight from the shell, so Refresh raises its change notification by
    /// hand.
    /// </summary>
    public string AvatarColorKey => _shell.CurrentUserAvatarColorKey;
    public string UserName { get => _userName; private set => SetProperty(ref _userName, value); }
    public string ConnectionLabel { get => _connectionLabel; private set => SetProperty(ref _connectionLabel, value); }
    public string UnreadLabel { get => _unreadLabel; private set => SetProperty(ref _unreadLabel, value); }
    public string SystemUnreadLabel { get => _systemUnreadLabel; private set => SetProperty(ref _systemUnreadLabel, value); }
    public string SyncLabel { get => _syncLabel; private set => SetProperty(ref _syncLabel, value); }
    public string Initial { get => _initial; private set => SetProperty(ref _initial, value); }

    public void Refresh()
    {
        OnPropertyChanged(nameof(AvatarColorKey));
        UserName = string.IsNullOrWhiteSpace(_shell.CurrentUserName) ? AppBrand.DisplayName : _shell.CurrentUserName;
        // A fixed character is used only when both the shell's user name and the brand name are
        // blank; otherwise the first character of the name is taken.
        Initial = string.IsNullOrWhiteSpace(UserName) ? "兔" : UserName[..1];
        ConnectionLabel = _shell.ConnectionStatusLabel;
        // The label shows the shell's badge value, while the raw count only decides which of the
        // two texts appears.
        UnreadLabel = _shell.TotalUnread > 0 ? $"{_shell.TotalUnreadBadgeValue} 条未读消息" : "暂无未读消息";
        SystemUnreadLabel = _shell.SystemNotificationUnread > 0 ? $"系统通知 {_shell.SystemNotificationUnreadBadgeValue}" : "系统通知已读";
        SyncLabel = _shell.IsConnected ? "消息保持同步" : "等待重新连接";
    }

    public void Dispose() => _shell.PropertyChanged -= Shell_PropertyChanged;

    private void Shell_PropertyChanged(object? _, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these six shell properties trigger a refresh; all other change notifications are
        // ignored.
        if (e.PropertyName is nameof(ShellViewModel.CurrentUserName) or nameof(ShellViewModel.CurrentUserAvatarColorKey) or nameof(ShellViewModel.IsConnected) or nameof(ShellViewModel.ConnectionStatusLabel) or nameof(ShellViewModel.TotalUnread) or nameof(ShellViewModel.SystemNotificationUnread))
            Refresh();
    }
}
