using System.Diagnostics;
using DraviNia.Models;
using DraviNia.ViewModels;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;
using Microsoft.Windows.BadgeNotifications;

namespace DraviNia.Services;

/// <summary>
/// Desktop notifications of a signed-in shell. A new message, friend request or call becomes a
/// notification request (NotificationRequested, for the tray message list) and, while banners are
/// on, a Windows notification banner. Nothing is raised while notifications are off, for a muted
/// conversation or for one's own message. The taskbar badge follows the unread total.
/// </summary>
public sealed class DesktopNotificationService
{
    private static readonly object RegistrationGate = new();
    private static bool _registered;

    /// <summary>The "消息通知" switch; the shell keeps it equal to its setting.</summary>
    public bool NotificationsEnabled { get; set; } = true;

    /// <summary>The "横幅通知" switch: off keeps the tray entry but shows no banner.</summary>
    public bool BannersEnabled { get; set; } = true;

    public TaskbarBadgeMode BadgeMode { get; private set; }

    public event EventHandler<TrayNotificationEventArgs>? NotificationRequested;

    /// <summary>
    /// Raised, on a background thread, with the conversation ID a clicked banner carries (the
    /// friend-request list is ShellViewModel.FriendRequestsTrayConversationId).
    /// </summary>
    public static event EventHandler<long>? ConversationActivated;

    /// <summary>A group message shows "sender：text"; returns whether a request was raised.</summary>
    public bool NotifyMessage(ConversationItem conversation, ChatMessage message, int unreadCount)
    {
        if (conversation.IsMuted || message.IsMine)
        {
            return false;
        }

        var body = conversation.IsGroup && !string.IsNullOrWhiteSpace(message.SenderName)
            ? $"{message.SenderName}：{message.DisplayContent}"
            : message.DisplayContent;
        return Notify(new TrayNotificationEventArgs(conversation.DisplayName, body, unreadCount, conversation.ConvId,
            conversation.AvatarImage, conversation.Initial, conversation.AvatarColorKey));
    }

    /// <summary>For friend requests and calls, whose text the caller builds.</summary>
    public bool Notify(TrayNotificationEventArgs request)
    {
        if (!NotificationsEnabled)
        {
            return false;
        }

        NotificationRequested?.Invoke(this, request);
        if (BannersEnabled)
        {
            ShowBanner(request);
        }
        return true;
    }

    /// <summary>
    /// Red (an alert glyph) while something waits for the user, such as friend requests; grey (the
    /// count) for unread messages; none otherwise.
    /// </summary>
    public void UpdateTaskbarBadge(int unreadCount, int pendingCount)
    {
        BadgeMode = pendingCount > 0 ? TaskbarBadgeMode.Red : unreadCount > 0 ? TaskbarBadgeMode.Grey : TaskbarBadgeMode.None;
        try
        {
            switch (BadgeMode)
            {
                case TaskbarBadgeMode.Red:
                    BadgeNotificationManager.Current.SetBadgeAsGlyph(BadgeNotificationGlyph.Attention);
                    break;
                case TaskbarBadgeMode.Grey:
                    BadgeNotificationManager.Current.SetBadgeAsCount((uint)unreadCount);
                    break;
                default:
                    BadgeNotificationManager.Current.ClearBadge();
                    break;
            }
        }
        catch (Exception exception)
        {
            // The badge is decoration: where Windows refuses it the app goes on without one.
            Debug.WriteLine("[Pelnorio] taskbar badge failed: " + exception.Message);
        }
    }

    private static void ShowBanner(TrayNotificationEventArgs request)
    {
        try
        {
            EnsureRegistered();
            var notification = new AppNotificationBuilder()
                .AddArgument("conversationId", request.ConversationId.ToString())
                .AddText(request.Title)
                .AddText(request.Body)
                .BuildNotification();
            AppNotificationManager.Default.Show(notification);
        }
        catch (Exception exception)
        {
            // Banners blocked in Windows settings (or no notification platform): the tray entry stays.
            Debug.WriteLine("[Pelnorio] notification banner failed: " + exception.Message);
        }
    }

    /// <summary>The process registers once, with the click handler attached before Register as the API requires.</summary>
    private static void EnsureRegistered()
    {
        lock (RegistrationGate)
        {
            if (_registered)
            {
                return;
            }

            AppNotificationManager.Default.NotificationInvoked += (_, args) =>
            {
                if (args.Arguments.TryGetValue("conversationId", out var value) && long.TryParse(value, out var conversationId))
                {
                    ConversationActivated?.Invoke(null, conversationId);
                }
            };
            AppNotificationManager.Default.Register();
            _registered = true;
        }
    }
}
