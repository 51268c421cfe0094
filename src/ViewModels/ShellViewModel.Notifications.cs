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
    }
}
