/*
 * Holds the JSON models for friend requests, groups, group details, group members and upload
 * responses. Many values can be read under several JSON keys (camelCase, snake_case or other
 * names), because alias properties forward to one backing property; if a payload carries two of
 * those keys, the key that appears later in the JSON wins. FriendRequestItem, GroupItem and
 * GroupMemberItem also raise PropertyChanged. Their setters, or GroupItem.ApplyDetail, announce
 * both the changed value and every computed label that depends on it. ApplyDetail merges a
 * GroupDetailItem into an existing GroupItem and raises each affected name once, after all fields
 * are assigned.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.UI.Xaml.Media;

namespace DraviNia.Models;

/// <summary>
/// Combines one friend request read from JSON with UI-only state (AvatarImage, IsOperating). Only
/// Status, AvatarImage and IsOperating raise events. Changing any other property after binding
/// raises nothing, either for it or for labels such as DisplayName, RequestText or CreatedAtLabel.
/// </summary>
public sealed class FriendRequestItem : INotifyPropertyChanged
{
    /// <summary>
    /// These are the backing fields for the notifying properties. Each setter returns early on an
    /// equal value, so a no-op assignment raises no event.
    /// </summary>
    private int _status;
    private bool _isOperating;
    private ImageSource? _avatarImage;

    public event PropertyChangedEventHandler? PropertyChanged;

    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("fromId")]
    public long FromId { get; set; }

    /// <summary>
    /// Forwards to FromId, so "fromId" and "from_id" fill the same value. When the object is
    /// serialized, both keys are written.
    /// </summary>
    [JsonPropertyName("from_id")]
    public long FromIdLegacy
    {
        get => FromId;
        set => FromId = value;
    }

    [JsonPropertyName("toId")]
    public long ToId { get; set; }

    /// <summary>
    /// Uses the same forwarding as FromIdLegacy, so "to_id" and "toId" share ToId.
    /// </summary>
    [JsonPropertyName("to_id")]
    public long ToIdLegacy
    {
        get => ToId;
        set => ToId = value;
    }

    [JsonPropertyName("content")]
    public string? Content { get; set; }

    /// <summary>
    /// The setter also raises events for StatusLabel and IsPending, because both are computed from
    /// Status. Without those events, bound labels would keep the old state.
    /// </summary>
    [JsonPropertyName("status")]
    public int Status
    {
        get => _status;
        set
        {
            if (_status == value)
            {
                return;
            }

            _status = value;
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(StatusLabel));
            OnPropertyChanged(nameof(IsPending));
        }
    }

    [JsonPropertyName("createdAt")]
    public DateTimeOffset? CreatedAt { get; set; }

    /// <summary>
    /// CreatedAt is parsed as a DateTimeOffset from the JSON, unlike the numeric long timestamps in
    /// GroupDetailItem.
    /// </summary>
    [JsonPropertyName("created_at")]
    public DateTimeOffset? CreatedAtLegacy
    {
        get => CreatedAt;
        set => CreatedAt = value;
    }

    [JsonPropertyName("nickname")]
    public string? Nickname { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("username")]
    public string? Username { get; set; }

    [JsonPropertyName("avatar")]
    public string? Avatar { get; set; }

    /// <summary>
    /// This property has no JSON name and is set by other code. Change is tested by reference, so
    /// assigning the same instance raises nothing.
    /// </summary>
    public ImageSource? AvatarImage
    {
        get => _avatarImage;
        set
        {
            if (ReferenceEquals(_avatarImage, value))
            {
                return;
            }

            _avatarImage = value;
            OnPropertyChanged(nameof(AvatarImage));
        }
    }

    public bool IsOperating
    {
        get => _isOperating;
        set
        {
            if (_isOperating == value)
            {
                return;
            }

            _isOperating = value;
            OnPropertyChanged(nameof(IsOperating));
        }
    }

    /// <summary>
    /// The first non-blank of Nickname, Name and Username wins, then a numbered label. For example,
    /// Nickname null, Name "  " and FromId 42 give the label with 42. FromId 0 passes null, so
    /// FirstNonEmpty falls back to its fixed text.
    /// </summary>
    public string DisplayName => FirstNonEmpty(Nickname, Name, Username, FromId == 0 ? null : $"用户 {FromId}");
    /// <summary>
    /// Takes the first UTF-16 character of DisplayName.
    /// </summary>
    public string Initial => string.IsNullOrWhiteSpace(DisplayName) ? "友" : DisplayName[..1];
    /// <summary>
    /// Keys by sender, so FromId 42 gives "user:42", the same key GroupMemberItem builds for UserId
    /// 42.
    /// </summary>
    public string AvatarColorKey => $"user:{FromId}";
    /// <summary>
    /// Blank or null Content is replaced by a fixed request sentence.
    /// </summary>
    public string RequestText => string.IsNullOrWhiteSpace(Content) ? "请求添加你为好友" : Content;
    public bool IsPending => Status == 0;

    /// <summary>
    /// Status 1 and 2 get their own labels. Every other value, including 0 and unknown codes such
    /// as 3, gets the pending label, while IsPending is true only for 0.
    /// </summary>
    public string StatusLabel => Status switch
    {
        1 => "已同意",
        2 => "已拒绝",
        _ => "待处理"
    };

    /// <summary>
    /// Converts to the machine's local zone before formatting as month-day and 24-hour time. A null
    /// CreatedAt gives an empty string.
    /// </summary>
    public string CreatedAtLabel => CreatedAt?.ToLocalTime().ToString("MM-dd HH:mm") ?? "";

    /// <summary>
    /// Returns the first argument that is not null, empty or whitespace, in argument order. If none
    /// qualifies, it returns a fixed fallback, so the result is never blank.
    /// </summary>
    private static string FirstNonEmpty(params string?[] values)
    {
        foreach (var value in values)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
        }

        return "未知用户";
    }

    /// <summary>
    /// Takes the name explicitly, so every caller passes nameof of the property to announce.
    /// </summary>
    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/// <summary>
/// Represents one group entry in a list. The JSON properties are plain, and ApplyDetail is the path
/// that updates them and announces the changes.
/// </summary>
public sealed class GroupItem : INotifyPropertyChanged
{
    private ImageSource? _avatarImage;

    public event PropertyChangedEventHandler? PropertyChanged;

    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("groupId")]
    public long GroupId { get; set; }

    [JsonPropertyName("group_id")]
    public long GroupIdSnake
    {
        get => GroupId;
        set => GroupId = value;
    }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("avatar")]
    public string? Avatar { get; set; }

    [JsonPropertyName("ownerId")]
    public long OwnerId { get; set; }

    [JsonPropertyName("owner_id")]
    public long OwnerIdSnake
    {
        get => OwnerId;
        set => OwnerId = value;
    }

    [JsonPropertyName("notice")]
    public string? Notice { get; set; }

    [JsonPropertyName("memberCount")]
    public int MemberCount { get; set; }

    /// <summary>
    /// Uses the static Equals, which calls any Equals override on ImageSource. The property name
    /// comes from CallerMemberName.
    /// </summary>
    public ImageSource? AvatarImage
    {
        get => _avatarImage;
        set
        {
            if (!Equals(_avatarImage, value))
            {
                _avatarImage = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Prefers GroupId when positive, otherwise uses Id. For example, GroupId 0 and Id 7 give 7,
    /// and GroupId 9 and Id 7 give 9.
    /// </summary>
    public long EffectiveGroupId => GroupId > 0 ? GroupId : Id;
    public string AvatarColorKey => $"group:{EffectiveGroupId}";

    /// <summary>
    /// A blank Name gives a numbered label built from EffectiveGroupId.
    /// </summary>
    public string DisplayName => string.IsNullOrWhiteSpace(Name) ? $"群聊 {EffectiveGroupId}" : Name;
    public string Initial => string.IsNullOrWhiteSpace(DisplayName) ? "群" : DisplayName[..1];
    /// <summary>
    /// A count of 5 gives "5 人", while zero or a negative count gives a generic label.
    /// </summary>
    public string MemberCountLabel => MemberCount <= 0 ? "群聊" : $"{MemberCount} 人";

    /// <summary>
    /// Overwrites only with informative detail values: ids and owner must be positive, the name
    /// must be non-blank, and avatar and notice must be non-null (an empty string still
    /// overwrites). Names go into a HashSet, so properties added by several branches, such as
    /// DisplayName, are raised once. Events fire only after every field is assigned, so handlers
    /// read the final state.
    /// </summary>
    public void ApplyDetail(GroupDetailItem detail, int? memberCount = null)
    {
        var changed = new HashSet<string>();
        var detailGroupId = detail.EffectiveGroupId;
        if (detailGroupId > 0 && GroupId != detailGroupId)
        {
            GroupId = detailGroupId;
            changed.Add(nameof(GroupId));
            changed.Add(nameof(EffectiveGroupId));
            changed.Add(nameof(AvatarColorKey));
            // A blank name shows the id, so the name's labels follow it.
            changed.Add(nameof(DisplayName));
            changed.Add(nameof(Initial));
        }

        // Id is filled only when it has no positive value. An existing positive Id is kept even if
        // it differs from the detail's.
        if (detailGroupId > 0 && Id <= 0)
        {
            Id = detailGroupId;
            changed.Add(nameof(Id));
            changed.Add(nameof(EffectiveGroupId));
            changed.Add(nameof(AvatarColorKey));
            changed.Add(nameof(DisplayName));
            changed.Add(nameof(Initial));
        }

        if (!string.IsNullOrWhiteSpace(detail.Name) && Name != detail.Name)
        {
            Name = detail.Name;
            changed.Add(nameof(Name));
            changed.Add(nameof(DisplayName));
            changed.Add(nameof(Initial));
        }

        // Only Avatar is announced, and AvatarImage is left as it is.
        if (detail.Avatar is not null && Avatar != detail.Avatar)
        {
            Avatar = detail.Avatar;
            changed.Add(nameof(Avatar));
        }

        if (detail.OwnerId > 0 && OwnerId != detail.OwnerId)
        {
            OwnerId = detail.OwnerId;
            changed.Add(nameof(OwnerId));
        }

        if (detail.Notice is not null && Notice != detail.Notice)
        {
            Notice = detail.Notice;
            changed.Add(nameof(Notice));
        }

        // A non-null memberCount argument always wins. For example, memberCount 0 with
        // detail.MemberCount 12 resolves to 0 and is skipped, keeping the old count, while a null
        // argument uses 12.
        var resolvedMemberCount = memberCount ?? detail.MemberCount;
        if (resolvedMemberCount > 0 && MemberCount != resolvedMemberCount)
        {
            MemberCount = resolvedMemberCount;
            changed.Add(nameof(MemberCount));
            changed.Add(nameof(MemberCountLabel));
        }

        // HashSet defines no enumeration order, so handlers must not depend on the order of these
        // events.
        foreach (var propertyName in changed)
        {
            OnPropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// CallerMemberName supplies the name for AvatarImage, and ApplyDetail passes its names
    /// explicitly.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/// <summary>
/// Holds group detail as a plain, non-notifying model. Numeric members marked
/// AllowReadingFromString accept either form, so "id": "123" and "id": 123 both give 123.
/// </summary>
public sealed class GroupDetailItem
{
    [JsonPropertyName("id")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long Id { get; set; }

    [JsonPropertyName("groupId")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long GroupId { get; set; }

    [JsonPropertyName("group_id")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long GroupIdSnake
    {
        get => GroupId;
        set => GroupId = value;
    }

    /// <summary>
    /// Name is filled by "name", "groupName" or "group_name".
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("groupName")]
    public string? GroupName
    {
        get => Name;
        set => Name = value;
    }

    [JsonPropertyName("group_name")]
    public string? GroupNameSnake
    {
        get => Name;
        set => Name = value;
    }

    [JsonPropertyName("avatar")]
    public string? Avatar { get; set; }

    [JsonPropertyName("ownerId")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long OwnerId { get; set; }

    [JsonPropertyName("owner_id")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long OwnerIdSnake
    {
        get => OwnerId;
        set => OwnerId = value;
    }

    /// <summary>
    /// MemberCount is filled by "memberCount", "member_count" or "memberNum".
    /// </summary>
    [JsonPropertyName("memberCount")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public int MemberCount { get; set; }

    [JsonPropertyName("member_count")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public int MemberCountSnake
    {
        get => MemberCount;
        set => MemberCount = value;
    }

    [JsonPropertyName("memberNum")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public int MemberNum
    {
        get => MemberCount;
        set => MemberCount = value;
    }

    [JsonPropertyName("notice")]
    public string? Notice { get; set; }

    /// <summary>
    /// Lets "announcement" fill Notice as well.
    /// </summary>
    [JsonPropertyName("announcement")]
    public string? Announcement
    {
        get => Notice;
        set => Notice = value;
    }

    /// <summary>
    /// Defaults to true, so a payload without either key leaves it true, and only an explicit false
    /// turns it off.
    /// </summary>
    [JsonPropertyName("allowQrJoin")]
    public bool AllowQrJoin { get; set; } = true;

    [JsonPropertyName("allow_qr_join")]
    public bool AllowQrJoinSnake
    {
        get => AllowQrJoin;
        set => AllowQrJoin = value;
    }

    /// <summary>
    /// Timestamps stay raw numbers, and nothing here converts them.
    /// </summary>
    [JsonPropertyName("createdAt")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long CreatedAt { get; set; }

    [JsonPropertyName("created_at")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long CreatedAtSnake
    {
        get => CreatedAt;
        set => CreatedAt = value;
    }

    [JsonPropertyName("updatedAt")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long UpdatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long UpdatedAtSnake
    {
        get => UpdatedAt;
        set => UpdatedAt = value;
    }

    /// <summary>
    /// Follows the same rule as GroupItem.EffectiveGroupId, and ApplyDetail reads this value.
    /// </summary>
    public long EffectiveGroupId => GroupId > 0 ? GroupId : Id;
    public string DisplayName => string.IsNullOrWhiteSpace(Name) ? $"群聊 {EffectiveGroupId}" : Name;
    public string Initial => string.IsNullOrWhiteSpace(DisplayName) ? "群" : DisplayName[..1];
    /// <summary>
    /// A blank notice becomes a fixed placeholder text.
    /// </summary>
    public string NoticeText => string.IsNullOrWhiteSpace(Notice) ? "暂无群公告" : Notice;
}

/// <summary>
/// Represents one group member. Role, MuteUntil and AvatarImage raise events for themselves and for
/// every flag and label derived from them.
/// </summary>
public sealed class GroupMemberItem : INotifyPropertyChanged
{
    private ImageSource? _avatarImage;
    private int _role;
    private long _muteUntil;

    public event PropertyChangedEventHandler? PropertyChanged;

    [JsonPropertyName("groupId")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long GroupId { get; set; }

    [JsonPropertyName("group_id")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long GroupIdSnake
    {
        get => GroupId;
        set => GroupId = value;
    }

    [JsonPropertyName("userId")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long UserId { get; set; }

    [JsonPropertyName("user_id")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long UserIdSnake
    {
        get => UserId;
        set => UserId = value;
    }

    /// <summary>
    /// Along with "userId" and "user_id", the keys "memberId" and "member_id" also fill UserId.
    /// </summary>
    [JsonPropertyName("memberId")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long MemberId
    {
        get => UserId;
        set => UserId = value;
    }

    [JsonPropertyName("member_id")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long MemberIdSnake
    {
        get => UserId;
        set => UserId = value;
    }

    [JsonPropertyName("nickname")]
    public string? Nickname { get; set; }

    [JsonPropertyName("remark")]
    public string? Remark { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("username")]
    public string? Username { get; set; }

    [JsonPropertyName("account")]
    public string? Account { get; set; }

    [JsonPropertyName("displayName")]
    public string? DisplayNameAlias { get; set; }

    [JsonPropertyName("display_name")]
    public string? DisplayNameSnake
    {
        get => DisplayNameAlias;
        set => DisplayNameAlias = value;
    }

    [JsonPropertyName("avatar")]
    public string? Avatar { get; set; }

    /// <summary>
    /// Raises an event for every property that reads Role. A new derived property must be added
    /// here, or its bindings go stale.
    /// </summary>
    [JsonPropertyName("role")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public int Role
    {
        get => _role;
        set
        {
            if (_role == value)
            {
                return;
            }

            _role = value;
            OnPropertyChanged(nameof(Role));
            OnPropertyChanged(nameof(RoleLabel));
            OnPropertyChanged(nameof(IsManager));
            OnPropertyChanged(nameof(CanPromoteToAdmin));
            OnPropertyChanged(nameof(CanDemoteAdmin));
            OnPropertyChanged(nameof(CanTransferOwner));
            OnPropertyChanged(nameof(CanMute));
            OnPropertyChanged(nameof(CanUnmute));
        }
    }

    /// <summary>
    /// Also raises RoleLabel, because the plain-member label shows the muted state.
    /// </summary>
    [JsonPropertyName("muteUntil")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long MuteUntil
    {
        get => _muteUntil;
        set
        {
            if (_muteUntil == value)
            {
                return;
            }

            _muteUntil = value;
            OnPropertyChanged(nameof(MuteUntil));
            OnPropertyChanged(nameof(RoleLabel));
            OnPropertyChanged(nameof(MuteLabel));
            OnPropertyChanged(nameof(IsMuted));
            OnPropertyChanged(nameof(CanMute));
            OnPropertyChanged(nameof(CanUnmute));
        }
    }

    [JsonPropertyName("mute_until")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long MuteUntilSnake
    {
        get => MuteUntil;
        set => MuteUntil = value;
    }

    [JsonPropertyName("joinedAt")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long JoinedAt { get; set; }

    [JsonPropertyName("joined_at")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long JoinedAtSnake
    {
        get => JoinedAt;
        set => JoinedAt = value;
    }

    /// <summary>
    /// A third key, "createTime", fills JoinedAt.
    /// </summary>
    [JsonPropertyName("createTime")]
    [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long CreateTime
    {
        get => JoinedAt;
        set => JoinedAt = value;
    }

    /// <summary>
    /// Checks Nickname, Remark, Name, DisplayNameAlias, Username and Account in that order. For
    /// example, UserId 15 with every name blank gives the numbered label with 15. A negative UserId
    /// ends in a fixed text instead. UserId 0 passes null, so the result is FirstNonEmpty's
    /// fallback.
    /// </summary>
    [JsonIgnore]
    public string DisplayName
    {
        get
        {
            if (UserId < 0)
            {
                return FirstNonEmpty(Nickname, Remark, Name, DisplayNameAlias, Username, Account, "\u5168\u4f53\u6210\u5458");
            }

            return FirstNonEmpty(Nickname, Remark, Name, DisplayNameAlias, Username, Account,
                UserId == 0 ? null : $"成员 {UserId}");
        }
    }

    [JsonIgnore]
    public ImageSource? AvatarImage
    {
        get => _avatarImage;
        set
        {
            if (!Equals(_avatarImage, value))
            {
                _avatarImage = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// UserId 0 still gives "user:0", while any negative UserId shares "group:all".
    /// </summary>
    [JsonIgnore]
    public string AvatarColorKey => UserId >= 0 ? $"user:{UserId}" : "group:all";

    /// <summary>
    /// A negative UserId returns a fixed character whatever the names are.
    /// </summary>
    [JsonIgnore]
    public string Initial
    {
        get
        {
            if (UserId >= 0)
            {
                return string.IsNullOrWhiteSpace(DisplayName) ? "群" : DisplayName[..1];
            }

            return "全";
        }
    }

    /// <summary>
    /// A negative UserId gets a fixed label before Role is read. Role 2 gets the owner label and 1
    /// the admin label. Only other roles show the muted suffix, so a muted owner or admin shows no
    /// mute mark.
    /// </summary>
    [JsonIgnore]
    public string RoleLabel => UserId < 0 ? "所有人" : Role switch
    {
        2 => "群主",
        1 => "管理员",
        _ => IsMuted ? "成员 · 已禁言" : "成员"
    };

    [JsonIgnore]
    public bool IsManager => Role is 1 or 2;

    /// <summary>
    /// UserId 15 gives "ID: 15", and zero or a negative UserId gives an empty string. AccountLabel
    /// then falls to FirstNonEmpty's fallback if Account and Username are blank.
    /// </summary>
    [JsonIgnore]
    public string IdLabel => UserId <= 0 ? "" : $"ID: {UserId}";

    [JsonIgnore]
    public string AccountLabel => FirstNonEmpty(Account, Username, IdLabel);

    [JsonIgnore]
    public string MuteLabel => IsMuted ? $"禁言至 {FormatUnixTime(MuteUntil)}" : "";

    /// <summary>
    /// Only Role 0 can be promoted and only Role 1 demoted, so roles outside 0 to 2 allow neither.
    /// </summary>
    [JsonIgnore]
    public bool CanPromoteToAdmin => Role == 0;

    [JsonIgnore]
    public bool CanDemoteAdmin => Role == 1;

    /// <summary>
    /// Excludes the current owner and any entry without a positive UserId.
    /// </summary>
    [JsonIgnore]
    public bool CanTransferOwner => Role != 2 && UserId > 0;

    /// <summary>
    /// Compares MuteUntil as milliseconds against the clock on every read. No event fires when that
    /// moment passes, so bindings refresh only when Role or MuteUntil raise theirs.
    /// </summary>
    [JsonIgnore]
    public bool IsMuted => MuteUntil > DateTimeOffset.Now.ToUnixTimeMilliseconds();

    /// <summary>
    /// Role 2 can never be muted or unmuted.
    /// </summary>
    [JsonIgnore]
    public bool CanMute => Role != 2 && !IsMuted;

    [JsonIgnore]
    public bool CanUnmute => Role != 2 && IsMuted;

    /// <summary>
    /// Works like FriendRequestItem.FirstNonEmpty but with a different fallback text.
    /// </summary>
    private static string FirstNonEmpty(params string?[] values)
    {
        foreach (var value in values)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
        }

        return "群成员";
    }

    /// <summary>
    /// Values of zero or below give an empty string. Values above 9999999999 are read as
    /// milliseconds and others as seconds, so both 1700000000 and 1700000000000 map to the same
    /// instant before the local-time formatting.
    /// </summary>
    private static string FormatUnixTime(long value)
    {
        if (value <= 0)
        {
            return "";
        }

        var timestamp = value > 9999999999 ? DateTimeOffset.FromUnixTimeMilliseconds(value) : DateTimeOffset.FromUnixTimeSeconds(value);
        return timestamp.ToLocalTime().ToString("MM-dd HH:mm");
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/// <summary>
/// Carries the result of a single upload: a success flag and the resulting URL.
/// </summary>
public sealed class UploadData
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("url")]
    public string? Url { get; set; }
}

/// <summary>
/// Holds values returned when a multipart upload starts. Nothing here validates them, so a missing
/// key leaves null or 0.
/// </summary>
public sealed class MultipartUploadInitData
{
    [JsonPropertyName("uploadId")]
    public string? UploadId { get; set; }

    [JsonPropertyName("objectName")]
    public string? ObjectName { get; set; }

    [JsonPropertyName("fileUrl")]
    public string? FileUrl { get; set; }

    [JsonPropertyName("maxSize")]
    public long MaxSize { get; set; }
}

/// <summary>
/// Pairs the number of one uploaded part with the ETag the server returned for it.
/// </summary>
public sealed class MultipartUploadPartData
{
    [JsonPropertyName("partNumber")]
    public int PartNumber { get; set; }

    [JsonPropertyName("etag")]
    public string? ETag { get; set; }
}
