using Microsoft.UI.Xaml.Media;

namespace DraviNia.ViewModels;

public sealed class TrayMessageListViewModel : ObservableObject
{
    private readonly Dictionary<long, int> _conversationCounts = new();

    public System.Collections.ObjectModel.ObservableCollection<TrayMessagePopupItem> Messages { get; } = new();

    private int _unreadCount;
    public int UnreadCount
    {
        get => _unreadCount;
        set
        {
            if (SetProperty(ref _unreadCount, Math.Max(0, value)))
            {
                OnPropertyChanged(nameof(HeaderText));
                OnPropertyChanged(nameof(HasMessages));
            }
        }
    }

    public string HeaderText => UnreadCount <= 0
        ? "新消息"
        : $"新消息 {Math.Min(UnreadCount, 99)}";
    public bool HasMessages => Messages.Count > 0;

    public void AddMessage(
        long conversationId,
        string title,
        string body,
        int unreadCount,
        ImageSource? avatarImage = null,
        string avatarInitial = "",
        string avatarColorKey = "")
    {
        UnreadCount = unreadCount;
        var key = conversationId != 0 ? conversationId : title.GetHashCode();
        var existing = Messages.FirstOrDefault(item => item.ConversationId == key);
        var count = _conversationCounts.TryGetValue(key, out var previousCount)
            ? previousCount + 1
            : 1;
        _conversationCounts[key] = count;

        if (existing is not null)
        {
            Messages.Remove(existing);
        }

        Messages.Insert(0, new TrayMessagePopupItem(
            key,
            title,
            body,
            DateTimeOffset.Now,
            count,
            avatarImage,
            avatarInitial,
            avatarColorKey));

        while (Messages.Count > 6)
        {
            _conversationCounts.Remove(Messages[^1].ConversationId);
            Messages.RemoveAt(Messages.Count - 1);
        }

        OnPropertyChanged(nameof(HasMessages));
    }

    public void RemoveMessage(TrayMessagePopupItem item)
    {
        _conversationCounts.Remove(item.ConversationId);
        Messages.Remove(item);
        OnPropertyChanged(nameof(HasMessages));
    }

    public TrayMessagePopupItem? CycleNextUnreadConversationToFront()
    {
        if (Messages.Count == 0)
        {
            return null;
        }

        var unreadItems = Messages.Where(IsUnreadConversation).ToList();
        if (unreadItems.Count == 0)
        {
            return Messages[0];
        }

        if (unreadItems.Count == 1)
        {
            var current = Messages.IndexOf(unreadItems[0]);
            if (current > 0)
            {
                Messages.Move(current, 0);
            }

            return unreadItems[0];
        }

        var firstUnread = Messages.IndexOf(unreadItems[0]);
        if (firstUnread >= 0)
        {
            Messages.Move(firstUnread, Messages.Count - 1);
        }

        var next = Messages.FirstOrDefault(IsUnreadConversation);
        if (next is null)
        {
            return Messages[0];
        }

        var nextIndex = Messages.IndexOf(next);
        if (nextIndex > 0)
        {
            Messages.Move(nextIndex, 0);
        }

        return next;
    }

    private bool IsUnreadConversation(TrayMessagePopupItem item)
    {
        return _conversationCounts.TryGetValue(item.ConversationId, out var count) && count > 0;
    }

    public void SyncUnreadState(
        int unreadCount,
        IReadOnlySet<long> unreadConversationIds)
    {
        UnreadCount = unreadCount;
        for (var index = Messages.Count - 1; index >= 0; index--)
        {
            var item = Messages[index];
            if (!unreadConversationIds.Contains(item.ConversationId))
            {
                _conversationCounts.Remove(item.ConversationId);
                Messages.RemoveAt(index);
            }
        }

        if (unreadCount == 0)
        {
            _conversationCounts.Clear();
            Messages.Clear();
        }

        OnPropertyChanged(nameof(HasMessages));
    }

    public void Clear()
    {
        _conversationCounts.Clear();
        Messages.Clear();
        UnreadCount = 0;
        OnPropertyChanged(nameof(HasMessages));
    }
}

public sealed class TrayMessagePopupItem
{
    public TrayMessagePopupItem(
        long conversationId, string title, string body, DateTimeOffset receivedAt,
        int count = 1, ImageSource? avatarImage = null, string avatarInitial = "",
        string avatarColorKey = "")
    {
        ConversationId = conversationId;
        Title = string.IsNullOrWhiteSpace(title) ? "新消息" : title.Trim();
        Body = string.IsNullOrWhiteSpace(body) ? "收到一条新消息" : body.Trim();
        ReceivedAt = receivedAt;
        Count = Math.Max(1, count);
        AvatarImage = avatarImage;
        AvatarInitial = string.IsNullOrWhiteSpace(avatarInitial) ? Title[..1] : avatarInitial;
        AvatarColorKey = string.IsNullOrWhiteSpace(avatarColorKey)
            ? $"tray:{ConversationId}:{Title}"
            : avatarColorKey;
    }

    public long ConversationId { get; }
    public string Title { get; }
    public string Body { get; }
    public DateTimeOffset ReceivedAt { get; }
    public int Count { get; }
    public string CountLabel => Count <= 1 ? "" : $"{Math.Min(Count, 99)} 条";
    public bool HasCount => Count > 1;
    public string TimeLabel => ReceivedAt.LocalDateTime.ToString("HH:mm");
    public ImageSource? AvatarImage { get; }
    public string AvatarInitial { get; }
    public string AvatarColorKey { get; }
}

public sealed class TrayNotificationEventArgs(
    string title,
    string body,
    int unreadCount,
    long conversationId = 0,
    ImageSource? avatarImage = null,
    string avatarInitial = "",
    string avatarColorKey = "")
    : EventArgs
{
    /// <summary>
    /// 点击托盘消息预览跳转时携带的会话 ID。
    /// </summary>
    public long ConversationId { get; } = conversationId;

    public string Title { get; } = title;
    public string Body { get; } = body;
    public int UnreadCount { get; } = unreadCount;
    public ImageSource? AvatarImage { get; } = avatarImage;
    public string AvatarInitial { get; } = avatarInitial;
    public string AvatarColorKey { get; } = avatarColorKey;
}
