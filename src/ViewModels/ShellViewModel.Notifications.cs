using System.Collections.ObjectModel;
using DraviNia.Models;

namespace DraviNia.ViewModels;

public sealed partial class ShellViewModel
{
    /// <summary>System notices, newest first; they arrive in the notice conversation and are kept on this machine.</summary>
    public ObservableCollection<SystemNotificationItem> SystemNotifications { get; } = new();

    public bool IsSystemNotificationEmpty => SystemNotifications.Count == 0;

    public string SystemNotificationSummary => SystemNotifications.Count == 0
        ? "暂无系统通知"
        : $"共 {SystemNotifications.Count} 条系统通知";

    public int SystemNotificationUnread
    {
        get => _systemNotificationUnread;
        private set
        {
            if (SetProperty(ref _systemNotificationUnread, value))
                OnPropertyChanged(nameof(SystemNotificationUnreadBadgeValue));
        }
    }

    public string SystemNotificationUnreadBadgeValue => SystemNotificationUnread > 99 ? "99+" : SystemNotificationUnread.ToString();

    public AsyncRelayCommand ClearSystemNotificationsCommand { get; }

    /// <summary>A desktop notification was raised: new message, friend request or call (what the tray's message list shows).</summary>
    public event EventHandler<TrayNotificationEventArgs>? NotificationRequested
    {
        add => _notifications.NotificationRequested += value;
        remove => _notifications.NotificationRequested -= value;
    }

    private void AddSystemNotification(SystemNotificationItem notification)
    {
        if (SystemNotifications.Any(item => item.Message.MessageId == notification.Message.MessageId))
            return;
        SystemNotifications.Insert(0, notification);
        SystemNotificationUnread++;
        _ = _chatRepository.SaveMessageAsync(notification.Message);
        RaiseSystemNotificationsChanged();
    }

    private void RaiseSystemNotificationsChanged()
    {
        OnPropertyChanged(nameof(IsSystemNotificationEmpty));
        OnPropertyChanged(nameof(SystemNotificationSummary));
        ClearSystemNotificationsCommand.RaiseCanExecuteChanged();
    }

    private void Realtime_SystemNoticeReceived(SystemNotificationItem notification)
    {
        _dispatcher.RunAsync(() => AddSystemNotification(notification));
    }

    /// <summary>Notices published while this device was offline; those already kept here are skipped.</summary>
    private async Task LoadServerSystemNotificationsAsync()
    {
        try
        {
            foreach (var notification in await _api.GetSystemNotificationsAsync(_sessionCts.Token))
                AddSystemNotification(notification);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            AddEvent("system notices failed: " + exception.Message);
        }
    }

    private async Task LoadLocalSystemNotificationsAsync()
    {
        var messages = await _chatRepository.LoadMessagesAsync(SystemNotificationConversationId, 0, 200);
        foreach (var message in messages.OrderByDescending(item => item.Timestamp))
            SystemNotifications.Add(new SystemNotificationItem(message));
        RaiseSystemNotificationsChanged();
    }

    private async Task ClearSystemNotificationsAsync()
    {
        await _chatRepository.ClearConversationMessagesAsync(SystemNotificationConversationId);
        SystemNotifications.Clear();
        SystemNotificationUnread = 0;
        RaiseSystemNotificationsChanged();
        await DeleteServerSystemNotificationsAsync(() => _api.ClearSystemNotificationsAsync(_sessionCts.Token));
    }

    /// <summary>The card's delete: the notice leaves the list, this machine and the server's inbox.</summary>
    public async Task RemoveSystemNotificationAsync(SystemNotificationItem notification)
    {
        SystemNotifications.Remove(notification);
        SystemNotificationUnread = Math.Min(SystemNotificationUnread, SystemNotifications.Count);
        RaiseSystemNotificationsChanged();
        await _chatRepository.DeleteMessagesAsync([notification.Message.MessageId]);
        await DeleteServerSystemNotificationsAsync(() => _api.DeleteSystemNotificationAsync(notification.Message.MessageId, _sessionCts.Token));
    }

    /// <summary>Otherwise the next start would load the deleted notices from the server again.</summary>
    private async Task DeleteServerSystemNotificationsAsync(Func<Task> delete)
    {
        try
        {
            await delete();
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            ShowInfo("删除系统通知失败：" + exception.Message);
        }
    }

    // ---------------- 桌面通知 / 任务栏角标 ----------------

    /// <summary>Friend requests and calls; a detached chat window leaves notifying to the main shell.</summary>
    private void NotifyDesktop(string title, string body, long conversationId)
    {
        if (!_isDetachedChatWindow)
            _notifications.Notify(new TrayNotificationEventArgs(title, body, TotalUnread, conversationId));
    }

    private void UpdateTaskbarBadge()
    {
        if (!_isDetachedChatWindow)
            _notifications.UpdateTaskbarBadge(TotalUnread, _friendRequestUnread);
    }
}
