/*
 * Holds the chat client's data models: a command record describing a local chat wipe, conversation
 * folders with a snapshot of folder assignments, and a bindable conversation list row.
 * ConversationItem keeps raw state in private fields written through SetField, which raises
 * PropertyChanged for the changed property; each setter then raises it again for every computed
 * display property that reads that field. The computed labels, visibilities and brushes are
 * rebuilt on every read from those fields plus the init-only ConvId, TargetId and IsGroup. Whether
 * the row is the system notification conversation or a guest chat decides its name, avatar and
 * kind badge.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using DraviNia.Utilities;

namespace DraviNia.Models;

/// <summary>
/// An instance that sets none of the flags clears conversations, messages and media cache, with
/// scope "all" and target "local".
/// </summary>
public sealed record ClearLocalChatCommand
{
    public string CommandId { get; init; } = "";
    public string Scope { get; init; } = "all";
    public string Target { get; init; } = "local";
    public bool ClearConversations { get; init; } = true;
    public bool ClearMessages { get; init; } = true;
    public bool ClearMediaCache { get; init; } = true;
    public string Reason { get; init; } = "";
    public long Timestamp { get; init; }
}

public sealed record ConversationFolder(long Id, string Name, int SortOrder);

public sealed record ConversationFolderSnapshot(
    IReadOnlyList<ConversationFolder> Folders,
    IReadOnlyDictionary<long, long> Assignments)
{
    /// <summary>
    /// Created once and handed to every caller, so the same empty folder list and dictionary are
    /// shared.
    /// </summary>
    public static ConversationFolderSnapshot Empty { get; } = new([], new Dictionary<long, long>());
}

public sealed class ConversationItem : INotifyPropertyChanged
{
    /// <summary>
    /// A ConvId equal to this marks the system notification row. In a one-to-one chat, any TargetId
    /// at or above GuestUserIdStart makes the row a guest, as does a Name starting with
    /// GuestPrefix.
    /// </summary>
    private const long SystemNotificationConversationId = 999999;
    private const long GuestUserIdStart = 900000;
    private const string GuestPrefix = "【访客】";

    /// <summary>
    /// These are init-only, so nothing that depends only on them ever needs a change notification.
    /// </summary>
    public long ConvId { get; init; }
    public long TargetId { get; init; }
    public bool IsGroup { get; init; }

    private string _avatarUrl = "";
    public string AvatarUrl
    {
        get => _avatarUrl;
        // A null value is stored as an empty string.
        set => SetField(ref _avatarUrl, value ?? "");
    }

    private ImageSource? _avatarImage;
    public ImageSource? AvatarImage
    {
        get => _avatarImage;
        set => SetField(ref _avatarImage, value);
    }

    private string _name = "";
    public string Name
    {
        get => _name;
        set
        {
            // IsGuest can flip when the guest prefix appears or disappears, so every name, badge
            // and avatar property that reads DisplayName or IsGuest is refreshed here, not only
            // DisplayName.
            if (SetField(ref _name, value))
            {
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(Initial));
                OnPropertyChanged(nameof(IsGuest));
                OnPropertyChanged(nameof(KindLabel));
                OnPropertyChanged(nameof(KindBadgeVisibility));
                OnPropertyChanged(nameof(KindBadgeBackground));
                OnPropertyChanged(nameof(KindBadgeForeground));
                OnPropertyChanged(nameof(NormalAvatarVisibility));
                OnPropertyChanged(nameof(SpecialAvatarVisibility));
                OnPropertyChanged(nameof(SpecialAvatarText));
                OnPropertyChanged(nameof(SpecialAvatarBackground));
                OnPropertyChanged(nameof(SpecialAvatarForeground));
            }
        }
    }

    private string _lastMessage = "";
    public string LastMessage
    {
        get => _lastMessage;
        set
        {
            // The group sender label does not read LastMessage, so only the two preview texts are
            // refreshed.
            if (SetField(ref _lastMessage, value))
            {
                OnPropertyChanged(nameof(PreviewText));
                OnPropertyChanged(nameof(ListPreviewText));
            }
        }
    }

    private string _draftText = "";
    public string DraftText
    {
        get => _draftText;
        set
        {
            // A non-blank draft replaces both previews and suppresses the group sender prefix, so
            // the sender label and its visibility change along with it.
            if (SetField(ref _draftText, value ?? ""))
            {
                OnPropertyChanged(nameof(HasDraft));
                OnPropertyChanged(nameof(PreviewText));
                OnPropertyChanged(nameof(ListPreviewText));
                OnPropertyChanged(nameof(GroupPreviewSenderLabel));
                OnPropertyChanged(nameof(GroupPreviewSenderVisibility));
            }
        }
    }

    private int _unread;
    public int Unread
    {
        get => _unread;
        set
        {
            // The badge value is capped, so Unread 150 shows 99.
            if (SetField(ref _unread, value))
            {
                OnPropertyChanged(nameof(UnreadBadgeValue));
                OnPropertyChanged(nameof(UnreadBadgeVisibility));
            }
        }
    }

    private bool _isMuted;
    public bool IsMuted
    {
        get => _isMuted;
        set
        {
            // Muting swaps the unread badge from the critical brush to the neutral one.
            if (SetField(ref _isMuted, value))
            {
                OnPropertyChanged(nameof(MuteLabel));
                OnPropertyChanged(nameof(MuteIconVisibility));
                OnPropertyChanged(nameof(UnreadBadgeBackground));
                OnPropertyChanged(nameof(UnreadBadgeForeground));
            }
        }
    }

    private bool _isPinned;
    public bool IsPinned
    {
        get => _isPinned;
        set
        {
            if (SetField(ref _isPinned, value))
            {
                OnPropertyChanged(nameof(PinLabel));
                OnPropertyChanged(nameof(PinBadgeVisibility));
            }
        }
    }

    private int _burnSeconds;
    public int BurnSeconds
    {
        get => _burnSeconds;
        set
        {
            // Negative values are clamped before the comparison, so setting -5 while already 0
            // raises nothing.
            if (SetField(ref _burnSeconds, Math.Max(0, value)))
            {
                OnPropertyChanged(nameof(BurnLabel));
                OnPropertyChanged(nameof(HasBurn));
            }
        }
    }

    private long _updatedAt;
    public long UpdatedAt
    {
        get => _updatedAt;
        set
        {
            if (SetField(ref _updatedAt, value))
            {
                OnPropertyChanged(nameof(TimeLabel));
            }
        }
    }

    private string _lastMessageStatus = "";
    public string LastMessageStatus
    {
        get => _lastMessageStatus;
        set
        {
            if (SetField(ref _lastMessageStatus, value ?? ""))
            {
                OnPropertyChanged(nameof(OutgoingStatusLabel));
                OnPropertyChanged(nameof(OutgoingStatusForeground));
                OnPropertyChanged(nameof(OutgoingStatusVisibility));
            }
        }
    }

    private bool _isLastMessageMine;
    public bool IsLastMessageMine
    {
        get => _isLastMessageMine;
        set
        {
            // Ownership of the last message controls both the outgoing read status and whether a
            // group preview gets the sender prefix.
            if (SetField(ref _isLastMessageMine, value))
            {
                OnPropertyChanged(nameof(OutgoingStatusLabel));
                OnPropertyChanged(nameof(OutgoingStatusForeground));
                OnPropertyChanged(nameof(OutgoingStatusVisibility));
                OnPropertyChanged(nameof(PreviewText));
                OnPropertyChanged(nameof(GroupPreviewSenderLabel));
                OnPropertyChanged(nameof(GroupPreviewSenderVisibility));
            }
        }
    }

    private string _lastMessageSenderName = "";
    public string LastMessageSenderName
    {
        get => _lastMessageSenderName;
        set
        {
            if (SetField(ref _lastMessageSenderName, value ?? ""))
            {
                OnPropertyChanged(nameof(PreviewText));
                OnPropertyChanged(nameof(GroupPreviewSenderLabel));
                OnPropertyChanged(nameof(GroupPreviewSenderVisibility));
            }
        }
    }

    public bool IsSystemNotification => ConvId == SystemNotificationConversationId;
    /// <summary>
    /// Group and system rows are never guests. For example, TargetId 900123 with Name "Alice"
    /// counts as a guest through the ID range alone.
    /// </summary>
    public bool IsGuest => !IsSystemNotification && !IsGroup &&
                          (TargetId >= GuestUserIdStart || Name.StartsWith(GuestPrefix, StringComparison.Ordinal));

    /// <summary>
    /// A prefixed guest name is shown without the prefix, trimmed: "【访客】 Bob" gives "Bob", and a
    /// prefix with only spaces gives "访客". A guest detected only by ID ignores Name, so TargetId
    /// 900123 shows "用户900123".
    /// </summary>
    public string DisplayName
    {
        get
        {
            if (IsSystemNotification)
            {
                return "系统通知";
            }
            if (IsGuest && Name.StartsWith(GuestPrefix, StringComparison.Ordinal))
            {
                var display = Name[GuestPrefix.Length..].Trim();
                return string.IsNullOrWhiteSpace(display) ? "访客" : display;
            }
            if (IsGuest)
            {
                return TargetId > 0 ? $"用户{TargetId}" : "访客";
            }
            return Name;
        }
    }

    public string KindLabel => IsSystemNotification ? "通知" : (IsGuest ? "访客" : (IsGroup ? "群聊" : "私聊"));
    public string MuteLabel => IsMuted ? "已免打扰" : "未免打扰";
    public string PinLabel => IsPinned ? "已置顶" : "未置顶";
    public string BurnLabel => BurnSeconds <= 0 ? "关闭" : $"{BurnSeconds}s";
    public bool HasBurn => BurnSeconds > 0;
    /// <summary>
    /// Takes the first character of DisplayName and falls back to "聊" when the name is blank.
    /// </summary>
    public string Initial => !string.IsNullOrWhiteSpace(DisplayName) ? DisplayName[..1] : "聊";
    /// <summary>
    /// Produces keys such as "group:12" or "user:12", so a group and a user with the same ID get
    /// distinct keys.
    /// </summary>
    public string AvatarColorKey => IsGroup ? $"group:{TargetId}" : $"user:{TargetId}";
    public string TimeLabel => FormatTime(UpdatedAt);
    public int UnreadBadgeValue => Math.Min(Unread, 99);
    public Visibility UnreadBadgeVisibility => Unread > 0 ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Each ThemeBrushes.Get call passes a theme resource key together with a fallback colour.
    /// </summary>
    public Brush UnreadBadgeBackground => IsMuted
        ? ThemeBrushes.Get("SystemFillColorNeutralBrush", Windows.UI.Color.FromArgb(255, 156, 163, 175))
        : ThemeBrushes.Get("SystemFillColorCriticalBrush", Windows.UI.Color.FromArgb(255, 232, 17, 35));
    public Brush UnreadBadgeForeground => ThemeBrushes.Get("TextOnAccentFillColorPrimaryBrush", Colors.White);
    public Visibility PinBadgeVisibility => IsPinned ? Visibility.Visible : Visibility.Collapsed;
    public Visibility MuteIconVisibility => IsMuted ? Visibility.Visible : Visibility.Collapsed;
    public Visibility KindBadgeVisibility => IsSystemNotification || IsGuest ? Visibility.Visible : Visibility.Collapsed;
    public Visibility NormalAvatarVisibility => IsSystemNotification || IsGuest ? Visibility.Collapsed : Visibility.Visible;
    public Visibility SpecialAvatarVisibility => IsSystemNotification || IsGuest ? Visibility.Visible : Visibility.Collapsed;
    public string SpecialAvatarText => IsSystemNotification ? "系" : (IsGuest ? "访" : "");
    /// <summary>
    /// Orange for guests and blue otherwise, which in practice means the system row, since only
    /// those two show the special avatar. A new brush is built on every read.
    /// </summary>
    public Brush SpecialAvatarBackground => IsGuest
        ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 152, 0))
        : new SolidColorBrush(Windows.UI.Color.FromArgb(255, 61, 126, 255));
    public Brush SpecialAvatarForeground => new SolidColorBrush(Colors.White);
    /// <summary>
    /// Uses the same hues as the special avatar at alpha 32, giving a translucent tint behind the
    /// kind label.
    /// </summary>
    public Brush KindBadgeBackground => IsGuest
        ? new SolidColorBrush(Windows.UI.Color.FromArgb(32, 255, 152, 0))
        : new SolidColorBrush(Windows.UI.Color.FromArgb(32, 61, 126, 255));
    public Brush KindBadgeForeground => IsGuest
        ? new SolidColorBrush(Windows.UI.Color.FromArgb(255, 245, 124, 0))
        : ThemeBrushes.Get("AccentTextFillColorPrimaryBrush", Windows.UI.Color.FromArgb(255, 61, 126, 255));
    /// <summary>
    /// Shown only for one-to-one rows, guests included, whose last message is the user's own and
    /// whose status is read, sent or sending. Any other status, such as an empty one, hides it.
    /// </summary>
    public Visibility OutgoingStatusVisibility => !IsSystemNotification && !IsGroup && IsLastMessageMine
        && (LastMessageStatus == "read" || LastMessageStatus == "sent" || LastMessageStatus == "sending")
        ? Visibility.Visible
        : Visibility.Collapsed;
    /// <summary>
    /// "sending" is labelled the same as "sent": both count as not yet read.
    /// </summary>
    public string OutgoingStatusLabel => LastMessageStatus switch
    {
        "read" => "[已读]",
        "sent" or "sending" => "[未读]",
        _ => ""
    };
    public Brush OutgoingStatusForeground => LastMessageStatus is "sent" or "sending"
        ? ThemeBrushes.Get("SystemFillColorCautionBrush", Windows.UI.Color.FromArgb(255, 180, 126, 0))
        : ThemeBrushes.Get("TextFillColorTertiaryBrush", Windows.UI.Color.FromArgb(255, 120, 120, 120));
    /// <summary>
    /// A draft of only whitespace counts as no draft.
    /// </summary>
    public bool HasDraft => !string.IsNullOrWhiteSpace(DraftText);
    /// <summary>
    /// PreviewText joins the group sender and message into one string. ListPreviewText leaves the
    /// sender out because it is exposed separately. With sender "Li" and message "hi" from someone
    /// else in a group, PreviewText is "Li：hi", ListPreviewText is "hi" and GroupPreviewSenderLabel
    /// is "Li：".
    /// </summary>
    public string PreviewText => HasDraft ? $"[草稿] {DraftText.Trim()}" : BuildPreviewText();
    public string ListPreviewText => HasDraft ? $"[草稿] {DraftText.Trim()}" : LastMessage;
    public string GroupPreviewSenderLabel => ShouldShowGroupPreviewSender ? $"{LastMessageSenderName}：" : "";
    public Visibility GroupPreviewSenderVisibility => ShouldShowGroupPreviewSender ? Visibility.Visible : Visibility.Collapsed;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Compares with the default equality comparer. On an equal value it stores nothing, raises
    /// nothing and returns false, which the setters use to skip their dependent notifications.
    /// CallerMemberName fills in the setter's property name.
    /// </summary>
    private bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // Handlers run synchronously on whichever thread invoked the setter.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private string BuildPreviewText()
    {
        return ShouldShowGroupPreviewSender
            ? $"{LastMessageSenderName}：{LastMessage}"
            : LastMessage;
    }

    /// <summary>
    /// The sender prefix appears only for group rows without a draft, where someone else sent the
    /// last message and the sender name is not blank.
    /// </summary>
    private bool ShouldShowGroupPreviewSender =>
        !HasDraft
        && !IsSystemNotification
        && IsGroup
        && !IsLastMessageMine
        && !string.IsNullOrWhiteSpace(LastMessageSenderName);

    /// <summary>
    /// Reads the timestamp as Unix milliseconds in local time, and zero or negative gives an empty
    /// label. Today shows as hour:minute, yesterday as "昨天", an earlier day this year as month/day
    /// without leading zeros, and older years with the year in front.
    /// </summary>
    private static string FormatTime(long timestamp)
    {
        if (timestamp <= 0)
        {
            return "";
        }

        var time = DateTimeOffset.FromUnixTimeMilliseconds(timestamp).LocalDateTime;
        var today = DateTime.Today;
        if (time.Date == today)
        {
            return time.ToString("HH:mm");
        }
        if (time.Date == today.AddDays(-1))
        {
            return "昨天";
        }
        return time.Year == today.Year ? time.ToString("M/d") : time.ToString("yyyy/M/d");
    }
}
