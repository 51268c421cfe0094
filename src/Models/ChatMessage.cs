/*
 * Holds one chat message for data binding and derives what the view shows from a few raw inputs:
 * the message type, the Content text, and the PayloadJson and ReplyToJson strings. Field names in
 * those JSON strings vary, so lookups try many spellings and unwrap JSON that arrives
 * double-encoded inside a string. Most display properties are not stored; they are recomputed on
 * each read, usually by reparsing PayloadJson. For that reason each settable input raises
 * PropertyChanged for the derived properties that read it. NormalizeMessageType folds type aliases
 * into one vocabulary, and the type checks, labels and action flags all switch on that vocabulary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System.IO;
using System.Linq;
using System.Text.Json;
using DraviNia.Services;

namespace DraviNia.Models;

/// <summary>
/// Init-only members (ids, type, Content, ReplyToJson, IsMine, Timestamp) fix a message's identity
/// and kind. Only the settable properties below change after construction, and each one notifies
/// through SetField.
/// </summary>
public sealed class ChatMessage : INotifyPropertyChanged
{
    /// <summary>
    /// New instances start as "received"; only an explicit Status assignment changes that.
    /// </summary>
    private string _status = "received";
    private bool _isSelected;
    private bool _isHighlighted;
    private bool _showTimeSeparator;
    /// <summary>
    /// Countdown set from outside; IsBurning is true only while it is above zero.
    /// </summary>
    private int _burnRemaining;
    private string _senderName = "";
    private string _senderAvatarUrl = "";
    private ImageSource? _senderAvatarImage;
    /// <summary>
    /// Path of a local copy of the attachment; it counts only while the file exists (see
    /// ResolveLocalAttachmentPath).
    /// </summary>
    private string? _cachedAttachmentPath;
    /// <summary>
    /// Kept within 0..1 by the UploadProgress setter.
    /// </summary>
    private double _uploadProgress;
    private bool _isUploadingAttachment;
    private string _payloadJson = "";
    /// <summary>
    /// Null until ReplyPreviewParts first reads it, then holds the parsed pair so the reply JSON is
    /// parsed once per instance. The cache stays valid because ReplyToJson is init-only.
    /// </summary>
    private (string Sender, string Preview)? _replyPreviewParts;

    /// <summary>
    /// Accepts ReplyToJson either as a JSON object or as a JSON string whose text is that object. A
    /// malformed layer, including an empty inner string, throws JsonException and yields an empty
    /// sender and preview.
    /// </summary>
    private (string Sender, string Preview) ReadReplyPreviewParts()
    {
        if (string.IsNullOrWhiteSpace(ReplyToJson))
            return ("", "");

        try
        {
            using var document = JsonDocument.Parse(ReplyToJson);
            var root = document.RootElement;
            if (root.ValueKind == JsonValueKind.String)
            {
                using var inner = JsonDocument.Parse(root.GetString() ?? "");
                return BuildReplyPreviewParts(inner.RootElement);
            }

            return BuildReplyPreviewParts(root);
        }
        catch (JsonException)
        {
            return ("", "");
        }
    }

    /// <summary>
    /// Anything but an object gives an empty pair. The type is normalized, so an alias such as
    /// "photo" produces the same summary as "image".
    /// </summary>
    private static (string Sender, string Preview) BuildReplyPreviewParts(JsonElement root)
    {
        if (root.ValueKind != JsonValueKind.Object)
        {
            return ("", "");
        }

        var msgType = NormalizeMessageType(FirstNonEmpty(
            ReadString(root, "msg_type"),
            ReadString(root, "msgType"),
            ReadString(root, "type")));
        // Content falls back to a "content" key inside a "payload" string; TryReadJsonString also
        // searches nested objects for it.
        var replyContent = ReadString(root, "content")
            ?? TryReadJsonString(ReadString(root, "payload") ?? "", "content")
            ?? "";
        var replyFileName = FirstNonEmpty(ReadString(root, "fileName"), ReadString(root, "name"));
        // A file reply with no name key takes its name from the content, unless the content is an
        // absolute URI or JSON. A content of "[文件] report.pdf" loses its four-character prefix and
        // becomes "report.pdf".
        if (msgType == "file"
            && string.IsNullOrWhiteSpace(replyFileName)
            && !Uri.TryCreate(replyContent, UriKind.Absolute, out _)
            && !LooksLikeJsonObject(replyContent))
        {
            replyFileName = replyContent.StartsWith("[文件]", StringComparison.Ordinal)
                ? replyContent[4..].Trim()
                : replyContent;
        }

        // Media and call types get a fixed bracketed tag; text and unknown types show the content
        // itself.
        var replySummary = msgType switch
        {
            "image" => "[图片]",
            "file" => string.IsNullOrWhiteSpace(replyFileName) ? "[文件]" : "[文件] " + replyFileName,
            "video" => "[视频]",
            "voice" => "[语音]",
            "sticker" => "[贴纸]",
            "voicecall" => "[语音通话]",
            "videocall" => "[视频通话]",
            _ => replyContent,
        };
        // The "name" key is skipped for file replies because there it holds the file name, not the
        // author.
        var replyAuthor = (FirstNonEmpty(
                ReadString(root, "from_name"),
                ReadString(root, "fromName"),
                ReadString(root, "senderName"),
                ReadString(root, "nickname"),
                msgType == "file" ? null : ReadString(root, "name")) ?? "").Trim();
        // Splitting with a null separator array splits on any whitespace and drops empty entries,
        // so "a\n   b" becomes "a b" and the preview stays on one line.
        var preview = string.Join(" ", replySummary.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        return (replyAuthor, preview);
    }

    /// <summary>
    /// Unlike the preview path, a string root is unwrapped only when it starts with '{'. Any other
    /// non-object root makes TryGetProperty throw inside ReadReplyMessageId, and the bare catch
    /// turns that into an empty id.
    /// </summary>
    private string ResolveReplyMessageId()
    {
        if (string.IsNullOrWhiteSpace(ReplyToJson))
            return "";

        try
        {
            using var document = JsonDocument.Parse(ReplyToJson);
            var root = document.RootElement;
            if (root.ValueKind == JsonValueKind.String && LooksLikeJsonObject(root.GetString() ?? ""))
            {
                using var inner = JsonDocument.Parse(root.GetString() ?? "");
                return ReadReplyMessageId(inner.RootElement);
            }

            return ReadReplyMessageId(root);
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// Direct id keys are tried in the listed order, so msg_id wins over a plain id when both
    /// exist. Only when none is set does it look inside the wrapper properties, in the order given.
    /// It recurses into objects and into strings that hold JSON objects, and returns the first
    /// non-blank id found.
    /// </summary>
    private static string ReadReplyMessageId(JsonElement root)
    {
        var primary = FirstNonEmpty(
            ReadString(root, "msg_id"),
            ReadString(root, "msgId"),
            ReadString(root, "messageId"),
            ReadString(root, "message_id"),
            ReadString(root, "replyMsgId"),
            ReadString(root, "reply_msg_id"),
            ReadString(root, "replyMessageId"),
            ReadString(root, "targetMsgId"),
            ReadString(root, "target_msg_id"),
            ReadString(root, "clientMsgId"),
            ReadString(root, "client_msg_id"),
            ReadString(root, "id"));
        if (!string.IsNullOrWhiteSpace(primary))
            return primary;

        foreach (var property in new[] { "reply", "replyTo", "reply_to", "data", "message", "payload", "body" })
        {
            if (!root.TryGetProperty(property, out var nested))
                continue;

            if (nested.ValueKind == JsonValueKind.Object)
            {
                var nestedId = ReadReplyMessageId(nested);
                if (!string.IsNullOrWhiteSpace(nestedId))
                    return nestedId;
            }

            if (nested.ValueKind == JsonValueKind.String &&
                LooksLikeJsonObject(nested.GetString() ?? ""))
            {
                try
                {
                    using var inner = JsonDocument.Parse(nested.GetString() ?? "");
                    var nestedId = ReadReplyMessageId(inner.RootElement);
                    if (!string.IsNullOrWhiteSpace(nestedId))
                        return nestedId;
                }
                catch
                {
                    return "";
                }
            }
        }

        return "";
    }

    public long ConvId { get; init; }
    public string MessageId { get; init; } = "";
    public long FromUid { get; init; }
    public long ToUid { get; init; }
    /// <summary>
    /// Stored as given; comparisons throughout use NormalizedMessageType instead.
    /// </summary>
    public string MessageType { get; init; } = "text";
    /// <summary>
    /// The only settable source of attachment, size, dimension and text data. When the value
    /// actually changes, RaisePayloadStateChanged notifies the derived properties that read it.
    /// </summary>
    public string PayloadJson
    {
        get => _payloadJson;
        set
        {
            if (SetField(ref _payloadJson, value))
            {
                RaisePayloadStateChanged();
            }
        }
    }
    /// <summary>
    /// Raw body. For media types it may instead hold the attachment location, which
    /// ResolveAttachmentUrl falls back to when the payload has none.
    /// </summary>
    public string Content { get; init; } = "";
    /// <summary>
    /// A blank value means the message is not a reply; see HasReply.
    /// </summary>
    public string ReplyToJson { get; init; } = "";
    public string SenderName
    {
        get => _senderName;
        set
        {
            // The label, initial and color key all read SenderName through SenderLabel, so all
            // three are refreshed.
            if (SetField(ref _senderName, value))
            {
                OnPropertyChanged(nameof(SenderLabel));
                OnPropertyChanged(nameof(SenderInitial));
                OnPropertyChanged(nameof(SenderAvatarColorKey));
            }
        }
    }
    /// <summary>
    /// Unix milliseconds. TimeLabel, the separator text and the recall window all convert it that
    /// way.
    /// </summary>
    public long Timestamp { get; init; }
    public string Status
    {
        get => _status;
        set
        {
            // Status feeds the label, its brush, and the retry and recall flags, all computed on
            // read, so each is announced here.
            if (SetField(ref _status, value))
            {
                OnPropertyChanged(nameof(StatusLabel));
                OnPropertyChanged(nameof(StatusForeground));
                OnPropertyChanged(nameof(CanRetry));
                OnPropertyChanged(nameof(RetryVisibility));
                OnPropertyChanged(nameof(CanRecall));
                OnPropertyChanged(nameof(HasMessageActions));
            }
        }
    }
    public bool IsMine { get; init; }
    public bool IsSelected
    {
        get => _isSelected;
        set => SetField(ref _isSelected, value);
    }
    public bool IsHighlighted
    {
        get => _isHighlighted;
        set => SetField(ref _isHighlighted, value);
    }
    public bool ShowTimeSeparator
    {
        get => _showTimeSeparator;
        set
        {
            if (SetField(ref _showTimeSeparator, value))
            {
                OnPropertyChanged(nameof(TimeSeparatorVisibility));
            }
        }
    }
    public int BurnRemaining
    {
        get => _burnRemaining;
        set
        {
            // BurnLabel switches between the countdown and the configured length based on this
            // value, so both it and IsBurning are re-raised.
            if (SetField(ref _burnRemaining, value))
            {
                OnPropertyChanged(nameof(BurnLabel));
                OnPropertyChanged(nameof(IsBurning));
            }
        }
    }
    /// <summary>
    /// Own messages always read 我. Others fall back through SenderName, then the payload keys
    /// senderName, nickname and name, and finally 对方, so the label is never blank.
    /// </summary>
    public string SenderLabel => IsMine
        ? "我"
        : FirstNonEmpty(SenderName, TryReadPayloadString("senderName"), TryReadPayloadString("nickname"), TryReadPayloadString("name"), "对方");

    /// <summary>
    /// Takes the first UTF-16 character of the label.
    /// </summary>
    public string SenderInitial => string.IsNullOrWhiteSpace(SenderLabel)
        ? "聊"
        : SenderLabel[..1];

    /// <summary>
    /// Uses the uid when one is known, so FromUid 42 gives "user:42" and the key stays the same
    /// across name changes. Without a uid it keys by the label.
    /// </summary>
    public string SenderAvatarColorKey => FromUid > 0
        ? $"user:{FromUid}"
        : SenderLabel;

    public string SenderAvatarUrl
    {
        get => _senderAvatarUrl;
        set => SetField(ref _senderAvatarUrl, value);
    }

    public ImageSource? SenderAvatarImage
    {
        get => _senderAvatarImage;
        set => SetField(ref _senderAvatarImage, value);
    }

    /// <summary>
    /// Local clock time only, with no date; TimeSeparatorLabel gives the date-aware form.
    /// </summary>
    public string TimeLabel => DateTimeOffset.FromUnixTimeMilliseconds(Timestamp)
        .LocalDateTime.ToString("HH:mm");

    public string TimeSeparatorLabel => FormatMessageTimestamp(Timestamp);

    public Visibility TimeSeparatorVisibility => ShowTimeSeparator
        ? Visibility.Visible
        : Visibility.Collapsed;

    public string NormalizedMessageType => NormalizeMessageType(MessageType);

    /// <summary>
    /// A status outside the listed ones is shown as its raw value.
    /// </summary>
    public string StatusLabel => Status switch
    {
        "sending" => "发送中",
        "sent" => "未读",
        "received" => "已送达",
        "read" => "已读",
        "failed" => "发送失败",
        _ => Status,
    };

    /// <summary>
    /// sent and sending share one brush, failed has its own, and every other status uses a third.
    /// </summary>
    public Brush StatusForeground => Status switch
    {
        "sent" or "sending" => Utilities.ThemeBrushes.Get(
            "SystemFillColorCautionBrush",
            Microsoft.UI.ColorHelper.FromArgb(255, 180, 126, 0)),
        "failed" => Utilities.ThemeBrushes.Get(
            "SystemFillColorCriticalBrush",
            Microsoft.UI.ColorHelper.FromArgb(255, 220, 38, 38)),
        _ => Utilities.ThemeBrushes.Get(
            "TextFillColorTertiaryBrush",
            Microsoft.UI.ColorHelper.FromArgb(255, 120, 120, 120)),
    };

    /// <summary>
    /// Retry is offered only for own failed messages that carry a media or file attachment; a
    /// failed text message gets no retry from this flag.
    /// </summary>
    public bool CanRetry => IsMine
        && Status == "failed"
        && HasAttachment
        && NormalizedMessageType is "image" or "video" or "voice" or "file";

    private string _uploadError = "";
    public string UploadError
    {
        get => _uploadError;
        set
        {
            if (SetField(ref _uploadError, value))
                OnPropertyChanged(nameof(UploadFailureText));
        }
    }

    /// <summary>
    /// Falls back to a generic failure line when no upload error text was set.
    /// </summary>
    public string UploadFailureText => string.IsNullOrWhiteSpace(UploadError)
        ? "发送失败，可以重新发送。"
        : UploadError;

    public Visibility RetryVisibility => CanRetry ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Recomputed on every read from PayloadJson and Content; nothing is cached.
    /// </summary>
    public string AttachmentUrl => ResolveAttachmentUrl();

    /// <summary>
    /// Uses the attachment itself as the cover when the payload has no separate cover key.
    /// </summary>
    public string StickerCoverUrl => FirstNonEmpty(TryReadPayloadString("cover"), AttachmentUrl);

    public string StickerPackId => FirstNonEmpty(TryReadPayloadString("packId"), TryReadPayloadString("pack_id"));

    public string StickerId => FirstNonEmpty(TryReadPayloadString("stickerId"), TryReadPayloadString("sticker_id"));

    /// <summary>
    /// Each of these needs both the type and a non-blank attachment location, so a media message
    /// whose URL is missing is none of them.
    /// </summary>
    public bool IsImage => NormalizedMessageType == "image" && !string.IsNullOrWhiteSpace(AttachmentUrl);
    public bool IsVideo => NormalizedMessageType == "video" && !string.IsNullOrWhiteSpace(AttachmentUrl);
    public bool IsVoice => NormalizedMessageType == "voice" && !string.IsNullOrWhiteSpace(AttachmentUrl);
    public bool IsSticker => NormalizedMessageType == "sticker" && !string.IsNullOrWhiteSpace(AttachmentUrl);
    public bool IsFile => NormalizedMessageType == "file" && !string.IsNullOrWhiteSpace(AttachmentUrl);
    /// <summary>
    /// Takes the first positive value among the listed keys, so a 0 under "width" still lets "w"
    /// supply the size. A result of 0 means unknown.
    /// </summary>
    public int AttachmentPixelWidth => (int)Math.Max(0, FirstPositivePayloadLong("width", "w", "imageWidth", "image_width"));
    public int AttachmentPixelHeight => (int)Math.Max(0, FirstPositivePayloadLong("height", "h", "imageHeight", "image_height"));

    /// <summary>
    /// Either the text mentions a call or the normalized type is one of the call types.
    /// </summary>
    public bool IsCallMessage => IsCallContent(TextContent) ||
        NormalizedMessageType is "call" or "voicecall" or "videocall";

    /// <summary>
    /// Also matches recall notices by their text, so a recall line sent as plain text is still
    /// treated as a notice.
    /// </summary>
    public bool IsSystemNotice =>
        NormalizedMessageType is "system" or "system_global" or "recall" or "revoke" or "withdraw"
            || TextContent.Contains("撤回了一条消息", StringComparison.Ordinal)
            || DisplayContent.Contains("撤回了一条消息", StringComparison.Ordinal);

    public bool CanSelect => !IsSystemNotice;

    /// <summary>
    /// Video when the text mentions 视频 or the type is videocall; otherwise voice.
    /// </summary>
    public string CallTitle => TextContent.Contains("视频", StringComparison.Ordinal) ||
        NormalizedMessageType is "videocall"
            ? "视频通话"
            : "语音通话";

    public string CallIconGlyph => CallTitle == "视频通话" ? "\uE714" : "\uE720";

    /// <summary>
    /// Strips surrounding brackets and spaces, so "[语音通话]" shows as "语音通话".
    /// </summary>
    public string CallSubtitle => string.IsNullOrWhiteSpace(TextContent)
        ? "通话记录"
        : TextContent.Trim('[', ']', ' ');

    /// <summary>
    /// Media types never show inline text. Types outside the listed ones show it only when
    /// DisplayContent is non-blank, so a call record with blank Content hides the text block.
    /// </summary>
    public bool HasInlineText => NormalizedMessageType switch
    {
        "text" => true,
        "system" or "system_global" => true,
        "file" or "image" or "video" or "voice" or "sticker" => false,
        _ => !string.IsNullOrWhiteSpace(DisplayContent),
    };

    public Visibility InlineTextVisibility => HasInlineText ? Visibility.Visible : Visibility.Collapsed;
    public Visibility FileAttachmentVisibility => IsFile ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// First positive value among the burn keys; 0 means the message does not burn.
    /// </summary>
    public int BurnSeconds => (int)Math.Max(0, FirstPositivePayloadLong("burnSeconds", "burn_seconds", "burnTime", "burn_time"));
    public bool IsBurnMessage => BurnSeconds > 0;
    public bool IsBurning => BurnRemaining > 0;
    /// <summary>
    /// A live countdown wins: BurnRemaining 7 gives "7s". At 0 it shows the configured length, for
    /// example "30s", or nothing for a normal message.
    /// </summary>
    public string BurnLabel => IsBurning ? $"{BurnRemaining}s" : IsBurnMessage ? $"{BurnSeconds}s" : "";

    /// <summary>
    /// Read from the payload's duration key; negative values clamp to 0, which hides the label.
    /// </summary>
    public int VoiceDuration => (int)Math.Max(0, TryReadPayloadLong("duration"));
    /// <summary>
    /// For example, a duration of 12 gives 12".
    /// </summary>
    public string VoiceDurationLabel => VoiceDuration > 0
        ? VoiceDuration + "\""
        : "";
    /// <summary>
    /// Same media type list and URL check as the Is* flags, combined into one test.
    /// </summary>
    public bool HasAttachment
    {
        get
        {
            return NormalizedMessageType is "image" or "file" or "video" or "voice" or "sticker"
                && !string.IsNullOrWhiteSpace(AttachmentUrl);
        }
    }

    /// <summary>
    /// Voice notes and stickers get no attachment menu even when they have a URL.
    /// </summary>
    public bool CanUseAttachmentMenu => HasAttachment && !IsVoice && !IsSticker;

    public bool CanSaveAttachment => CanUseAttachmentMenu;

    public double UploadProgress
    {
        get => _uploadProgress;
        set
        {
            // Clamped before comparison, so setting 1.4 stores 1 and then setting 1.7 raises
            // nothing.
            var normalized = Math.Clamp(value, 0, 1);
            if (SetField(ref _uploadProgress, normalized))
            {
                OnPropertyChanged(nameof(UploadProgressText));
            }
        }
    }

    public bool IsUploadingAttachment
    {
        get => _isUploadingAttachment;
        set
        {
            if (SetField(ref _isUploadingAttachment, value))
            {
                OnPropertyChanged(nameof(UploadProgressVisibility));
                OnPropertyChanged(nameof(UploadProgressText));
            }
        }
    }

    public Visibility UploadProgressVisibility => IsUploadingAttachment ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// At 0 it shows no percentage; 0.456 shows 46% after rounding.
    /// </summary>
    public string UploadProgressText => UploadProgress > 0
        ? $"正在上传 {Math.Round(UploadProgress * 100)}%"
        : "正在上传";

    public string? CachedAttachmentPath
    {
        get => _cachedAttachmentPath;
        set
        {
            // LocalAttachmentPath prefers this value, so the path and the two flags derived from
            // it are re-raised.
            if (SetField(ref _cachedAttachmentPath, value))
            {
                OnPropertyChanged(nameof(LocalAttachmentPath));
                OnPropertyChanged(nameof(CanShowAttachmentInFolder));
                OnPropertyChanged(nameof(IsAttachmentDownloaded));
            }
        }
    }

    /// <summary>
    /// Checks the file system on each read.
    /// </summary>
    public string? LocalAttachmentPath => ResolveLocalAttachmentPath();

    public bool IsAttachmentDownloaded => !string.IsNullOrWhiteSpace(LocalAttachmentPath);

    public bool CanShowAttachmentInFolder => !string.IsNullOrWhiteSpace(LocalAttachmentPath);

    /// <summary>
    /// For text and system types this unwraps payload JSON; other types return Content unchanged.
    /// </summary>
    public string TextContent => ResolveTextContent();

    public bool CanCopyText => NormalizedMessageType == "text" && !string.IsNullOrWhiteSpace(TextContent);

    public bool CanCopyImage => IsImage;

    /// <summary>
    /// Text forwarding checks raw Content. Attachments can be forwarded except voice notes.
    /// </summary>
    public bool CanForward => (NormalizedMessageType == "text" && !string.IsNullOrWhiteSpace(Content))
        || (HasAttachment && !IsVoice);

    /// <summary>
    /// Allowed for own non-system messages in sent or received state within five minutes of
    /// Timestamp. The time check runs on each read; only Status changes raise this property's
    /// notification.
    /// </summary>
    public bool CanRecall => IsMine
        && NormalizedMessageType != "system"
        && Status is "sent" or "received"
        && IsWithinRecallWindow();

    /// <summary>
    /// True when at least one menu action applies, which lets the view hide an empty menu.
    /// </summary>
    public bool HasMessageActions => CanCopyText || CanCopyImage || HasAttachment || CanRecall;

    public bool HasReply => !string.IsNullOrWhiteSpace(ReplyToJson);

    public string ReplyMessageId => ResolveReplyMessageId();

    public string AttachmentFileName => BuildAttachmentFileName();

    /// <summary>
    /// Includes the leading dot, for example ".pdf", or is empty when the name has none.
    /// </summary>
    public string AttachmentExtension => Path.GetExtension(AttachmentFileName);

    /// <summary>
    /// Trimmed because FormatSize pads its result with two leading spaces.
    /// </summary>
    public string AttachmentSizeLabel => FormatSize(TryReadPayloadLong("size")).Trim();

    /// <summary>
    /// ".pdf" becomes "PDF"; no extension gives the generic 文件.
    /// </summary>
    public string AttachmentKindLabel => string.IsNullOrWhiteSpace(AttachmentExtension)
        ? "文件"
        : AttachmentExtension.TrimStart('.').ToUpperInvariant();

    /// <summary>
    /// Lower-cased first so ".PDF" matches; unlisted extensions share the fallback glyph.
    /// </summary>
    public string AttachmentIconGlyph => AttachmentExtension.ToLowerInvariant() switch
    {
        ".pdf" => "\uEA90",
        ".doc" or ".docx" => "\uE8A5",
        ".xls" or ".xlsx" or ".csv" => "\uE9D2",
        ".ppt" or ".pptx" => "\uE9CE",
        ".zip" or ".rar" or ".7z" => "\uF012",
        ".txt" or ".md" or ".json" or ".xml" => "\uF000",
        _ => "\uE8A5",
    };

    /// <summary>
    /// A one-line summary per type; text, system and unknown types show the resolved text.
    /// </summary>
    public string DisplayContent => NormalizedMessageType switch
    {
        "image" => "[图片]",
        "video" => BuildVideoContent(),
        "voice" => BuildVoiceContent(),
        "sticker" => "[贴纸]",
        "system" => TextContent,
        "system_global" => TextContent,
        "file" => BuildFileContent(),
        _ => TextContent,
    };

    /// <summary>
    /// Media types get fixed open labels, except video, which appends its name when one is present.
    /// Files and any other type fall through to the name-based file label.
    /// </summary>
    public string AttachmentLabel
    {
        get
        {
            if (NormalizedMessageType == "image")
            {
                return "打开图片";
            }

            if (NormalizedMessageType == "video")
            {
                var videoName = TryReadPayloadString("name");
                return string.IsNullOrWhiteSpace(videoName) ? "打开视频" : "打开视频：" + videoName;
            }

            if (NormalizedMessageType == "voice")
            {
                return "打开语音";
            }

            if (NormalizedMessageType == "sticker")
            {
                return "打开贴纸";
            }

            var name = TryReadPayloadString("name");
            return string.IsNullOrWhiteSpace(name) ? "打开文件" : "打开文件：" + name;
        }
    }

    /// <summary>
    /// Lazily filled on first use, then served from _replyPreviewParts.
    /// </summary>
    private (string Sender, string Preview) ReplyPreviewParts =>
        _replyPreviewParts ??= ReadReplyPreviewParts();

    /// <summary>
    /// A reply that parses but has no author still shows a placeholder sender.
    /// </summary>
    public string ReplySenderName => FirstNonEmpty(ReplyPreviewParts.Sender, "引用消息");

    public string ReplySummary => FirstNonEmpty(ReplyPreviewParts.Preview, "原消息");

    /// <summary>
    /// ("A", "hi") gives "A: hi"; with no sender only the preview is shown.
    /// </summary>
    public string ReplyPreview => string.IsNullOrWhiteSpace(ReplyPreviewParts.Sender)
        ? ReplyPreviewParts.Preview
        : ReplyPreviewParts.Sender + ": " + ReplyPreviewParts.Preview;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Stores the value and notifies only when it differs, and returns whether it changed. Setters
    /// use that result to raise their dependent properties only on a real change. The property name
    /// comes from CallerMemberName, so it must be called from within the property's setter.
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
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// These properties are computed from PayloadJson, directly or through AttachmentUrl, and are
    /// not notified anywhere else. A new payload-derived property that is bound in the view must be
    /// added here, or the view keeps showing the old value after a payload change.
    /// </summary>
    private void RaisePayloadStateChanged()
    {
        OnPropertyChanged(nameof(AttachmentUrl));
        OnPropertyChanged(nameof(StickerCoverUrl));
        OnPropertyChanged(nameof(IsImage));
        OnPropertyChanged(nameof(IsVideo));
        OnPropertyChanged(nameof(IsVoice));
        OnPropertyChanged(nameof(IsSticker));
        OnPropertyChanged(nameof(IsFile));
        OnPropertyChanged(nameof(AttachmentPixelWidth));
        OnPropertyChanged(nameof(AttachmentPixelHeight));
        OnPropertyChanged(nameof(HasAttachment));
        OnPropertyChanged(nameof(CanRetry));
        OnPropertyChanged(nameof(RetryVisibility));
        OnPropertyChanged(nameof(CanUseAttachmentMenu));
        OnPropertyChanged(nameof(CanSaveAttachment));
        OnPropertyChanged(nameof(CanForward));
        OnPropertyChanged(nameof(LocalAttachmentPath));
        OnPropertyChanged(nameof(IsAttachmentDownloaded));
        OnPropertyChanged(nameof(CanShowAttachmentInFolder));
        OnPropertyChanged(nameof(AttachmentFileName));
        OnPropertyChanged(nameof(AttachmentExtension));
        OnPropertyChanged(nameof(AttachmentKindLabel));
        OnPropertyChanged(nameof(AttachmentIconGlyph));
        OnPropertyChanged(nameof(AttachmentSizeLabel));
        OnPropertyChanged(nameof(TextContent));
        OnPropertyChanged(nameof(CanCopyImage));
        OnPropertyChanged(nameof(VoiceDuration));
        OnPropertyChanged(nameof(VoiceDurationLabel));
        OnPropertyChanged(nameof(DisplayContent));
        OnPropertyChanged(nameof(HasInlineText));
        OnPropertyChanged(nameof(InlineTextVisibility));
        OnPropertyChanged(nameof(FileAttachmentVisibility));
    }

    /// <summary>
    /// Reparsed on every read; the result is not cached.
    /// </summary>
    public IReadOnlyList<MessageMention> Mentions => ResolveMentions();

    /// <summary>
    /// Any parse or shape failure yields an empty list rather than a partial one.
    /// </summary>
    private IReadOnlyList<MessageMention> ResolveMentions()
    {
        if (string.IsNullOrWhiteSpace(PayloadJson))
            return Array.Empty<MessageMention>();

        try
        {
            using var document = JsonDocument.Parse(PayloadJson);
            var mentions = new List<MessageMention>();
            ReadMentionMetadata(document.RootElement, mentions, 0);
            return DeduplicateMentions(mentions);
        }
        catch
        {
            return Array.Empty<MessageMention>();
        }
    }

    /// <summary>
    /// Mentions may sit at the root or inside payload, data, content or extra wrappers, which may
    /// be JSON text rather than objects. The depth cap of 5 bounds the recursion through nested
    /// wrappers.
    /// </summary>
    private static void ReadMentionMetadata(
        JsonElement root,
        List<MessageMention> mentions,
        int depth)
    {
        if (depth > 5)
            return;

        if (root.ValueKind == JsonValueKind.String)
        {
            var raw = root.GetString()?.Trim();
            // Only text starting with '{' or '"' is parsed. A '"' start is a double-encoded JSON
            // string; parsing it yields a string element that is unwrapped again one level deeper.
            if (string.IsNullOrEmpty(raw) || (raw[0] != '{' && raw[0] != '"'))
                return;
            try
            {
                using var document = JsonDocument.Parse(raw);
                ReadMentionMetadata(document.RootElement, mentions, depth + 1);
            }
            catch (JsonException)
            {
            }
            return;
        }

        if (root.ValueKind != JsonValueKind.Object)
            return;

        ReadMentionArrays(root, mentions);
        ReadMentionAtList(root, mentions);

        foreach (var containerName in new[] { "payload", "data", "content", "extra" })
        {
            if (root.TryGetProperty(containerName, out var container))
                ReadMentionMetadata(container, mentions, depth + 1);
        }
    }

    /// <summary>
    /// Array items may be numbers, numeric strings or objects. Items whose id resolves to 0 are
    /// dropped.
    /// </summary>
    private static void ReadMentionArrays(
        JsonElement root,
        List<MessageMention> mentions)
    {
        foreach (var name in new[] { "mentions", "atUsers", "at_users", "mentionUsers", "mention_users" })
        {
            if (!root.TryGetProperty(name, out var value) ||
                value.ValueKind != JsonValueKind.Array)
            {
                continue;
            }

            foreach (var item in value.EnumerateArray())
            {
                var userId = ReadMentionUserId(item);
                if (userId != 0)
                    mentions.Add(new MessageMention(userId, ReadMentionDisplayName(item, userId)));
            }
        }
    }

    /// <summary>
    /// Uses the same item handling as ReadMentionArrays under a second set of key names.
    /// </summary>
    private static void ReadMentionAtList(
        JsonElement root,
        List<MessageMention> mentions)
    {
        foreach (var name in new[] { "atList", "at_list", "at", "atUids", "at_uids", "mentionIds" })
        {
            if (!root.TryGetProperty(name, out var value) ||
                value.ValueKind != JsonValueKind.Array)
            {
                continue;
            }

            foreach (var item in value.EnumerateArray())
            {
                var userId = ReadMentionUserId(item);
                if (userId != 0)
                    mentions.Add(new MessageMention(userId, ReadMentionDisplayName(item, userId)));
            }
        }

        // Only a JSON true counts; a string "true" does not. The whole-group entry uses id -1,
        // which DeduplicateMentions keeps because it is nonzero.
        if ((root.TryGetProperty("atAll", out var atAll) || root.TryGetProperty("at_all", out atAll)) &&
            atAll.ValueKind == JsonValueKind.True)
        {
            mentions.Add(new MessageMention(-1, "全体成员"));
        }
    }

    /// <summary>
    /// Returns 0 when no id can be read, and callers skip 0. A number that does not fit in a long
    /// fails TryGetInt64 and also ends as 0.
    /// </summary>
    private static long ReadMentionUserId(JsonElement item)
    {
        if (item.ValueKind == JsonValueKind.Number && item.TryGetInt64(out var direct))
            return direct;

        if (item.ValueKind == JsonValueKind.String &&
            long.TryParse(item.GetString(), out var parsed))
        {
            return parsed;
        }

        if (item.ValueKind != JsonValueKind.Object)
            return 0;

        foreach (var name in new[] { "userId", "user_id", "uid", "id", "memberId", "member_id" })
        {
            if (!item.TryGetProperty(name, out var value))
                continue;
            if (value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out var number))
                return number;
            if (value.ValueKind == JsonValueKind.String &&
                long.TryParse(value.GetString(), out var parsedNumber))
            {
                return parsedNumber;
            }
        }

        return 0;
    }

    /// <summary>
    /// Negative ids are the whole-group entry. Bare numbers and strings carry no name, so they get
    /// an empty one.
    /// </summary>
    private static string ReadMentionDisplayName(JsonElement item, long userId)
    {
        if (userId < 0)
            return "全体成员";
        if (item.ValueKind != JsonValueKind.Object)
            return "";

        foreach (var name in new[] { "displayName", "display_name", "nickname", "remark", "name", "username" })
        {
            if (item.TryGetProperty(name, out var value) &&
                value.ValueKind == JsonValueKind.String)
            {
                var text = value.GetString()?.Trim();
                if (!string.IsNullOrWhiteSpace(text))
                    return text;
            }
        }

        return "";
    }

    /// <summary>
    /// Groups by user id in order of first appearance and keeps the first non-blank name in each
    /// group, so [(5,""),(5,"x")] becomes [(5,"x")].
    /// </summary>
    private static IReadOnlyList<MessageMention> DeduplicateMentions(
        IEnumerable<MessageMention> mentions)
    {
        return mentions
            .Where(item => item.UserId != 0)
            .GroupBy(item => item.UserId)
            .Select(group =>
            {
                var displayName = group
                    .Select(item => item.DisplayName)
                    .FirstOrDefault(name => !string.IsNullOrWhiteSpace(name)) ?? "";
                return new MessageMention(group.Key, displayName);
            })
            .ToArray();
    }

    /// <summary>
    /// Payload keys are tried in the listed order, so "content" wins over "url" and thumbnail keys
    /// come last. The winning value is normalized into a usable URL.
    /// </summary>
    private string ResolveAttachmentUrl()
    {
        var fromPayload = FirstNonEmpty(
            TryReadPayloadString("content"),
            TryReadPayloadString("url"),
            TryReadPayloadString("src"),
            TryReadPayloadString("path"),
            TryReadPayloadString("fileUrl"),
            TryReadPayloadString("file_url"),
            TryReadPayloadString("mediaUrl"),
            TryReadPayloadString("media_url"),
            TryReadPayloadString("downloadUrl"),
            TryReadPayloadString("download_url"),
            TryReadPayloadString("originalUrl"),
            TryReadPayloadString("original_url"),
            TryReadPayloadString("thumbUrl"),
            TryReadPayloadString("thumb_url"));
        if (!string.IsNullOrWhiteSpace(fromPayload))
        {
            return NormalizeAttachmentUrl(fromPayload);
        }

        // Content is used only for media and file types, and only when it looks like a URL or a
        // media path.
        if (NormalizedMessageType is "image" or "video" or "voice" or "sticker" or "file" &&
            LooksLikeAttachmentValue(Content))
        {
            return NormalizeAttachmentUrl(Content);
        }

        return "";
    }

    /// <summary>
    /// Underscores and hyphens are removed before matching, so "Voice_Message" becomes
    /// "voicemessage" and then "voice".
    /// </summary>
    private static string NormalizeMessageType(string value)
    {
        var normalized = value.Trim()
            .Replace("_", "", StringComparison.Ordinal)
            .Replace("-", "", StringComparison.Ordinal)
            .ToLowerInvariant();

        return normalized switch
        {
            "img" or "photo" or "picture" => "image",
            "videomessage" => "video",
            "imagemessage" => "image",
            "audio" or "voicemessage" or "audiomessage" => "voice",
            "rtccall" or "callmessage" => "call",
            "voicecall" or "audiocall" => "voicecall",
            "videocall" => "videocall",
            "emoji" or "stickermessage" or "emoticon" => "sticker",
            "filemessage" or "attachment" => "file",
            "systemglobal" => "system_global",
            _ => value.Trim().ToLowerInvariant(),
        };
    }

    /// <summary>
    /// Matches on text because call records may arrive as plain text messages.
    /// </summary>
    private static bool IsCallContent(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        return value.Contains("语音通话", StringComparison.Ordinal)
            || value.Contains("视频通话", StringComparison.Ordinal)
            || value.Contains("[voice call]", StringComparison.OrdinalIgnoreCase)
            || value.Contains("[video call]", StringComparison.OrdinalIgnoreCase);
    }

    private static string NormalizeAttachmentUrl(string value)
    {
        var result = value.Trim().Trim('"');
        if (result.StartsWith("//", StringComparison.Ordinal))
        {
            return "https:" + result;
        }

        if (result.StartsWith("/", StringComparison.Ordinal))
        {
            return ServerConfig.ApiHost + result;
        }

        return result;
    }

    /// <summary>
    /// Accepts absolute file URIs and any scheme starting with "http", which includes https.
    /// Otherwise a listed media extension qualifies, and as a last step File.Exists checks the
    /// disk.
    /// </summary>
    private static bool LooksLikeAttachmentValue(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var candidate = value.Trim();
        if (Uri.TryCreate(candidate, UriKind.Absolute, out var uri) &&
            (uri.IsFile || uri.Scheme.StartsWith("http", StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }

        var extension = Path.GetExtension(candidate);
        return extension.Equals(".png", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".gif", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".webp", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".mp4", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".mov", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".m4a", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".mp3", StringComparison.OrdinalIgnoreCase)
            || File.Exists(candidate);
    }

    /// <summary>
    /// Checks only the first non-space character; it does not validate the JSON.
    /// </summary>
    private static bool LooksLikeJsonObject(string? value) =>
        !string.IsNullOrWhiteSpace(value) && value.TrimStart().StartsWith("{", StringComparison.Ordinal);

    /// <summary>
    /// Parses PayloadJson on each call. A blank payload or a parse failure gives null.
    /// </summary>
    private string? TryReadPayloadString(string propertyName)
    {
        if (string.IsNullOrWhiteSpace(PayloadJson))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(PayloadJson);
            return TryReadJsonString(document.RootElement, propertyName);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Strings that do not start with '{' are rejected before any parse is attempted.
    /// </summary>
    private static string? TryReadJsonString(string json, string propertyName)
    {
        if (!LooksLikeJsonObject(json))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(json);
            return TryReadJsonString(document.RootElement, propertyName);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A bare string root that looks like an attachment is returned whatever property was asked
    /// for. A string holding a JSON object is parsed and searched in turn.
    /// </summary>
    private static string? TryReadJsonString(JsonElement element, string propertyName)
    {
        if (element.ValueKind == JsonValueKind.String)
        {
            var value = element.GetString();
            if (LooksLikeAttachmentValue(value))
            {
                return value;
            }

            if (!string.IsNullOrWhiteSpace(value) && value.TrimStart().StartsWith("{", StringComparison.Ordinal))
            {
                try
                {
                    using var document = JsonDocument.Parse(value);
                    return TryReadJsonString(document.RootElement, propertyName);
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        if (element.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        // A direct hit wins. Numbers come back as their JSON text, and an object under the same
        // name is searched again, so {"content":{"content":"hi"}} gives "hi".
        if (element.TryGetProperty(propertyName, out var property))
        {
            return property.ValueKind switch
            {
                JsonValueKind.String => property.GetString(),
                JsonValueKind.Number => property.ToString(),
                JsonValueKind.Object => TryReadJsonString(property, propertyName),
                _ => null,
            };
        }

        // With no direct hit, object children are searched depth-first in document order, and the
        // first non-blank value is returned.
        foreach (var child in element.EnumerateObject())
        {
            if (child.Value.ValueKind == JsonValueKind.Object)
            {
                var value = TryReadJsonString(child.Value, propertyName);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
            }
        }

        return null;
    }

    private string? TryReadReplyString(string propertyName)
    {
        if (string.IsNullOrWhiteSpace(ReplyToJson))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(ReplyToJson);
            return ReadString(document.RootElement, propertyName);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Like TryReadPayloadString, this reparses the payload on each call; failure gives 0.
    /// </summary>
    private long TryReadPayloadLong(string propertyName)
    {
        if (string.IsNullOrWhiteSpace(PayloadJson))
        {
            return 0;
        }

        try
        {
            using var document = JsonDocument.Parse(PayloadJson);
            return TryReadJsonLong(document.RootElement, propertyName);
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Numbers and numeric strings are accepted. Strings holding JSON objects are parsed and
    /// searched.
    /// </summary>
    private static long TryReadJsonLong(JsonElement element, string propertyName)
    {
        if (element.ValueKind == JsonValueKind.String)
        {
            var value = element.GetString();
            if (!string.IsNullOrWhiteSpace(value) && value.TrimStart().StartsWith("{", StringComparison.Ordinal))
            {
                try
                {
                    using var document = JsonDocument.Parse(value);
                    return TryReadJsonLong(document.RootElement, propertyName);
                }
                catch
                {
                    return 0;
                }
            }
            return 0;
        }

        if (element.ValueKind != JsonValueKind.Object)
        {
            return 0;
        }

        if (element.TryGetProperty(propertyName, out var property))
        {
            return property.ValueKind switch
            {
                JsonValueKind.Number => property.TryGetInt64(out var number) ? number : 0,
                JsonValueKind.String => long.TryParse(property.GetString(), out var parsed) ? parsed : 0,
                JsonValueKind.Object => TryReadJsonLong(property, propertyName),
                _ => 0,
            };
        }

        foreach (var child in element.EnumerateObject())
        {
            // Unlike the string search, this one also descends into string children, and it skips
            // results of 0 or less.
            if ((child.Value.ValueKind == JsonValueKind.Object ||
                 child.Value.ValueKind == JsonValueKind.String) &&
                TryReadJsonLong(child.Value, propertyName) is var value &&
                value > 0)
            {
                return value;
            }
        }

        return 0;
    }

    /// <summary>
    /// Keys are tried in order, and each try reparses the payload.
    /// </summary>
    private long FirstPositivePayloadLong(params string[] propertyNames)
    {
        foreach (var propertyName in propertyNames)
        {
            var value = TryReadPayloadLong(propertyName);
            if (value > 0)
            {
                return value;
            }
        }

        return 0;
    }

    /// <summary>
    /// Reads only the top level and returns numbers as their text, for example 123 as "123". The
    /// element must be an object, because TryGetProperty throws otherwise; callers check ValueKind
    /// first or run inside a catch.
    /// </summary>
    private static string? ReadString(JsonElement element, string propertyName)
    {
        if (!element.TryGetProperty(propertyName, out var property))
        {
            return null;
        }

        return property.ValueKind switch
        {
            JsonValueKind.String => property.GetString(),
            JsonValueKind.Number => property.ToString(),
            _ => null,
        };
    }

    /// <summary>
    /// Returns the first value that is not blank, untrimmed, or "" when all are blank.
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

        return "";
    }

    private string BuildFileContent()
    {
        var name = TryReadPayloadString("name");
        var size = TryReadPayloadLong("size");
        // With name "a.pdf" and size 2048 the result is "[文件] a.pdf  2.0 KB". A missing size adds
        // nothing.
        return string.IsNullOrWhiteSpace(name) ? "[文件]" : "[文件] " + name + FormatSize(size);
    }

    private string BuildVideoContent()
    {
        var name = TryReadPayloadString("name");
        var size = TryReadPayloadLong("size");
        return string.IsNullOrWhiteSpace(name) ? "[视频]" : "[视频] " + name + FormatSize(size);
    }

    private string BuildVoiceContent()
    {
        return VoiceDuration > 0
            ? $"[语音] {VoiceDuration}\""
            : "[语音]";
    }

    /// <summary>
    /// The payload name is used first. Next comes a URL's last path segment, but only if it has a
    /// dot. Last resort is a name built from type and timestamp.
    /// </summary>
    private string BuildAttachmentFileName()
    {
        var name = TryReadPayloadString("name");
        if (!string.IsNullOrWhiteSpace(name))
        {
            return SanitizeFileName(name);
        }

        if (AttachmentUrl is not null && Uri.TryCreate(AttachmentUrl, UriKind.Absolute, out var uri))
        {
            var segments = uri.Segments;
            if (segments.Length > 0)
            {
                // The segment is unescaped, so "My%20Doc.pdf" becomes "My Doc.pdf" before
                // sanitizing.
                var lastSegment = Uri.UnescapeDataString(segments[^1]);
                if (!string.IsNullOrWhiteSpace(lastSegment) && lastSegment.Contains('.'))
                {
                    return SanitizeFileName(lastSegment);
                }
            }
        }

        var extension = NormalizedMessageType switch
        {
            "image" => ".png",
            "video" => ".mp4",
            "voice" => ".m4a",
            "sticker" => ".webp",
            _ => ".bin",
        };

        // For example, an image with Timestamp 123 gets "image_123.png".
        return $"{NormalizedMessageType}_{Timestamp}{extension}";
    }

    /// <summary>
    /// A cached path counts only while its file still exists. A remote URL gives null, so
    /// IsAttachmentDownloaded and CanShowAttachmentInFolder reflect the disk at read time. Only an
    /// own message's URL may be a local path (the file being sent); a received one never is.
    /// </summary>
    private string? ResolveLocalAttachmentPath()
    {
        // A cached local copy takes priority over the message's own URL.
        if (!string.IsNullOrWhiteSpace(CachedAttachmentPath) && File.Exists(CachedAttachmentPath))
        {
            return CachedAttachmentPath;
        }

        var attachmentPath = AttachmentUrl;
        if (!IsMine || string.IsNullOrWhiteSpace(attachmentPath))
        {
            return null;
        }

        // File URIs resolve to their local path; http and other absolute URIs give null.
        if (Uri.TryCreate(attachmentPath, UriKind.Absolute, out var uri))
        {
            return uri.IsFile && File.Exists(uri.LocalPath) ? uri.LocalPath : null;
        }

        return File.Exists(attachmentPath) ? attachmentPath : null;
    }

    /// <summary>
    /// Characters that are invalid in file names on the current platform become '_'. A result that
    /// is blank after trimming falls back to attachment.bin.
    /// </summary>
    private static string SanitizeFileName(string fileName)
    {
        var invalidChars = Path.GetInvalidFileNameChars();
        var safeName = new string(fileName.Select(ch => invalidChars.Contains(ch) ? '_' : ch).ToArray()).Trim();
        return string.IsNullOrWhiteSpace(safeName) ? "attachment.bin" : safeName;
    }

    /// <summary>
    /// The two leading spaces separate the size from a preceding name. 512 gives "  512 B", 1536
    /// gives "  1.5 KB", and 3145728 gives "  3.0 MB".
    /// </summary>
    private static string FormatSize(long size)
    {
        if (size <= 0)
        {
            return "";
        }

        if (size < 1024)
        {
            return $"  {size} B";
        }

        if (size < 1024 * 1024)
        {
            return $"  {size / 1024.0:F1} KB";
        }

        return $"  {size / 1024.0 / 1024.0:F1} MB";
    }

    /// <summary>
    /// Converts Unix milliseconds to local time. Today shows only the time, yesterday adds 昨天,
    /// other days this year add month and day, and older dates add the year. 0 or less gives an
    /// empty label.
    /// </summary>
    private static string FormatMessageTimestamp(long timestamp)
    {
        if (timestamp <= 0)
        {
            return "";
        }

        var localTime = DateTimeOffset.FromUnixTimeMilliseconds(timestamp).LocalDateTime;
        var today = DateTime.Today;
        if (localTime.Date == today)
        {
            return localTime.ToString("HH:mm");
        }

        if (localTime.Date == today.AddDays(-1))
        {
            return $"昨天 {localTime:HH:mm}";
        }

        if (localTime.Year == today.Year)
        {
            return localTime.ToString("M月d日 HH:mm");
        }

        return localTime.ToString("yyyy年M月d日 HH:mm");
    }

    /// <summary>
    /// The window is five minutes, inclusive, measured from Timestamp against the current clock. An
    /// unset timestamp never qualifies.
    /// </summary>
    private bool IsWithinRecallWindow()
    {
        if (Timestamp <= 0)
        {
            return false;
        }

        var sentAt = DateTimeOffset.FromUnixTimeMilliseconds(Timestamp);
        return DateTimeOffset.Now - sentAt <= TimeSpan.FromMinutes(5);
    }

    private string ResolveTextContent()
    {
        // Media and other types return Content unchanged; only text and system messages are
        // unwrapped.
        if (NormalizedMessageType is not ("text" or "system" or "system_global"))
        {
            return Content;
        }

        var payloadContent = TryReadPayloadString("content");
        // A payload content that is itself JSON text is skipped here, so Content gets a chance
        // instead.
        if (!string.IsNullOrWhiteSpace(payloadContent) && !LooksLikeJsonObject(payloadContent))
        {
            return payloadContent;
        }

        // Handles Content that carries JSON: "{\"content\":\"hi\"}" gives "hi". Otherwise Content
        // is returned as it is.
        var jsonContent = TryReadJsonString(Content, "content");
        if (!string.IsNullOrWhiteSpace(jsonContent))
        {
            return jsonContent;
        }

        return Content;
    }
}
