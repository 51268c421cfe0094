/*
 * Derives the visual values the bubble's bindings read (brushes, borders, corner radii, padding,
 * widths, visibility flags and status text) from the current Message, the theme and the control's
 * measured width. Each getter recomputes on every read, so the two download setters call
 * Bindings.Update to push changes to the view. Widths cascade: AvailableBubbleWidth feeds
 * BubbleMaxWidth, which feeds the media, text, reply, file and row limits, and those feed image
 * preview sizing. One repeated pattern match over six media kinds (image, video, sticker, file,
 * voice, call) switches off background, border, padding and inline meta for them.
 */
using System;
using System.Net.Http;
using DraviNia.Models;
using DraviNia.Services;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Windows.System;

namespace DraviNia.Controls;

public sealed partial class MessageBubbleControl : UserControl
{
    /// <summary>
    /// The order of checks matters. System messages come first, then a selected media bubble gets
    /// the accent tint, which would otherwise fall through to the transparent media brush. Outgoing
    /// text uses the palette picked by BubblePaletteId, and incoming text uses the shared incoming
    /// brush. Both are told whether the theme is dark.
    /// </summary>
    public Brush BubbleBackground
    {
        get
        {
            if (IsSystemMessage)
            {
                return ResourceBrush("SystemFillColorNeutralBackgroundBrush", ColorHelper.FromArgb(25, 0, 0, 0));
            }

            if (IsSelectedMediaBubble)
            {
                return ResourceBrush("AccentFillColorTertiaryBrush", ColorHelper.FromArgb(0x34, 0x25, 0x63, 0xeb));
            }

            if (Message?.IsMine == true)
            {
                var mediaTransparent = Message is { IsImage: true }
                    or { IsVideo: true }
                    or { IsSticker: true }
                    or { IsFile: true }
                    or { IsVoice: true }
                    or { IsCallMessage: true };
                return mediaTransparent
                    ? new SolidColorBrush(Colors.Transparent)
                    : ChatBubblePalette.Find(BubblePaletteId).CreateBrush(ActualTheme == ElementTheme.Dark);
            }

            // A null Message matches none of the media patterns, so it gets the incoming brush
            // rather than a transparent one.
            var incomingMediaTransparent = Message is { IsImage: true }
                or { IsVideo: true }
                or { IsSticker: true }
                or { IsFile: true }
                or { IsVoice: true }
                or { IsCallMessage: true };
            return incomingMediaTransparent
                ? new SolidColorBrush(Colors.Transparent)
                : ChatBubblePalette.CreateIncomingBrush(ActualTheme == ElementTheme.Dark);
        }
    }

    /// <summary>
    /// BubbleBackground is transparent for voice, so this brush supplies the voice surface.
    /// Outgoing uses the palette brush; incoming uses a fixed colour for each theme.
    /// </summary>
    public Brush VoiceBubbleBackground => Message?.IsMine == true
        ? ChatBubblePalette.Find(BubblePaletteId).CreateBrush(ActualTheme == ElementTheme.Dark)
        : new SolidColorBrush(ActualTheme == ElementTheme.Dark
            ? ColorHelper.FromArgb(255, 43, 52, 64)
            : ColorHelper.FromArgb(255, 241, 245, 249));

    public Brush CallBubbleBackground => Message?.IsMine == true
        ? ChatBubblePalette.Find(BubblePaletteId).CreateBrush(ActualTheme == ElementTheme.Dark)
        : ChatBubblePalette.CreateIncomingBrush(ActualTheme == ElementTheme.Dark);

    /// <summary>
    /// Example: with BubbleMaxWidth at 160 on a narrow layout, the call bubble is 160; otherwise it
    /// is 204.
    /// </summary>
    public double CallBubbleWidth => Math.Min(204, BubbleMaxWidth);

    public Brush BubbleBorderBrush
    {
        get
        {
            if (Message?.IsHighlighted == true || Message?.IsSelected == true)
            {
                return ResourceBrush("AccentFillColorDefaultBrush", Colors.DodgerBlue);
            }

            return ResourceBrush("CardStrokeColorDefaultBrush", Colors.LightGray);
        }
    }

    /// <summary>
    /// The is-pattern binds tighter than &amp;&amp;, so the whole or-chain is one operand. This is
    /// true only for a selected message of one of the six media kinds.
    /// </summary>
    private bool IsSelectedMediaBubble => Message?.IsSelected == true
        && Message is { IsImage: true }
            or { IsVideo: true }
            or { IsSticker: true }
            or { IsFile: true }
            or { IsVoice: true }
            or { IsCallMessage: true };

    public Thickness BubbleBorderThickness
    {
        get
        {
            // Highlight or selection forces a 2 px border even on media and system bubbles.
            // Otherwise those are borderless and text bubbles get 1 px. The brush for the same
            // states comes from BubbleBorderBrush.
            if (Message?.IsHighlighted == true || Message?.IsSelected == true)
            {
                return new Thickness(2);
            }

            return IsSystemMessage || Message is { IsImage: true }
                or { IsVideo: true }
                or { IsSticker: true }
                or { IsFile: true }
                or { IsVoice: true }
                or { IsCallMessage: true }
                ? new Thickness(0)
                : new Thickness(1);
        }
    }

    public CornerRadius BubbleCornerRadius
    {
        get
        {
            if (IsSystemMessage)
            {
                return new CornerRadius(10);
            }

            // CornerRadius runs top-left, top-right, bottom-right, bottom-left. The small 2 corner
            // therefore sits bottom-right for outgoing bubbles and bottom-left for incoming ones.
            return Message?.IsMine == true
                ? new CornerRadius(8, 8, 2, 8)
                : new CornerRadius(8, 8, 8, 2);
        }
    }

    public Thickness BubblePadding
    {
        get
        {
            if (IsSystemMessage)
            {
                return new Thickness(10, 4, 10, 4);
            }

            // With the accent background from BubbleBackground, this 2 px padding shows as a
            // tinted rim around selected media.
            if (IsSelectedMediaBubble)
            {
                return new Thickness(2);
            }

            // Each media kind ends in zero padding; only text-like bubbles get 12 horizontal and 8
            // vertical.
            return Message is { IsImage: true } or { IsVideo: true }
                ? new Thickness(0)
                : Message is { IsSticker: true }
                    ? new Thickness(0)
                    : Message is { IsFile: true }
                        ? new Thickness(0)
                        : Message?.IsVoice == true || Message?.IsCallMessage == true
                            ? new Thickness(0)
                        : new Thickness(12, 8, 12, 8);
        }
    }

    /// <summary>
    /// Example: before layout ActualWidth is 0, so 520 is used; 520 − 128 gives 392. In selection
    /// mode the reserve is 184, so a 250-wide control gives 66, raised to the 160 floor. A
    /// 1000-wide control gives 872, cut to 440.
    /// </summary>
    public double AvailableBubbleWidth
    {
        get
        {
            var layoutWidth = ActualWidth > 0 ? ActualWidth : 520;
            var metaReserve = 128 + (IsSelectionMode ? 56 : 0);
            return Math.Clamp(layoutWidth - metaReserve, 160, 440);
        }
    }

    public double BubbleMaxWidth
    {
        get
        {
            // Caps by kind, never above AvailableBubbleWidth: system 440, image/video 360, sticker
            // 150, voice 184. Files and text take the full available width.
            var width = IsSystemMessage
                ? Math.Min(440, AvailableBubbleWidth)
                : Message is { IsImage: true } or { IsVideo: true }
                    ? Math.Min(360, AvailableBubbleWidth)
                    : Message is { IsSticker: true }
                        ? Math.Min(150, AvailableBubbleWidth)
                        : Message?.IsVoice == true
                            ? Math.Min(184, AvailableBubbleWidth)
                            : AvailableBubbleWidth;
            // Burn messages lose 64 but keep at least 120. Example: an image at 360 becomes 296,
            // and a sticker at 150 becomes 120 rather than 86.
            return Message?.IsBurnMessage == true && !IsSystemMessage
                ? Math.Max(120, width - 64)
                : width;
        }
    }

    /// <summary>
    /// Non-system rows allow 82 beyond the bubble cap, bounded by the control width (520 before
    /// layout). System rows use the whole width.
    /// </summary>
    public double BubbleRowMaxWidth => IsSystemMessage
        ? ActualWidth > 0 ? ActualWidth : 520
        : Math.Min(ActualWidth > 0 ? ActualWidth : 520, BubbleMaxWidth + 82);

    public Thickness BubbleOuterMargin => new(0);

    /// <summary>
    /// Example: BubbleMaxWidth 160 gives text 132 and reply 120, because 160 − 70 = 90 is raised to
    /// the 120 floor.
    /// </summary>
    public double TextMaxWidth => Math.Max(120, BubbleMaxWidth - 28);

    public double ReplyMaxWidth => Math.Max(120, BubbleMaxWidth - 70);

    public Brush ReplyQuoteBackground => new SolidColorBrush(ActualTheme == ElementTheme.Dark
        ? ColorHelper.FromArgb(255, 36, 46, 59)
        : ColorHelper.FromArgb(255, 237, 243, 249));

    public Brush ReplyQuoteAccentBrush => new SolidColorBrush(ActualTheme == ElementTheme.Dark
        ? ColorHelper.FromArgb(255, 126, 187, 255)
        : ColorHelper.FromArgb(255, 36, 117, 206));

    /// <summary>
    /// Bounded to 190..420. Because of the 190 floor, media can be wider than BubbleMaxWidth when
    /// that drops below 190.
    /// </summary>
    public double MediaMaxWidth => Math.Min(420, Math.Max(190, BubbleMaxWidth));

    /// <summary>
    /// Only non-system messages with inline text are tested, and IsLongText judges DisplayContent.
    /// </summary>
    public bool IsLongTextMessage => Message is { HasInlineText: true } && !IsSystemMessage && IsLongText(Message.DisplayContent);

    /// <summary>
    /// Collapsed long text is limited to 12 lines. Short or expanded text returns 0.
    /// </summary>
    public int MessageTextMaxLines => IsLongTextMessage && !_isTextExpanded ? 12 : 0;

    public Visibility LongTextToggleVisibility => IsLongTextMessage ? Visibility.Visible : Visibility.Collapsed;

    public string LongTextToggleText => _isTextExpanded ? "收起" : "展开全文";

    /// <summary>
    /// Example: media width 360 gives 270; 420 would give 315, which is already the cap. Narrow
    /// media is held at 170.
    /// </summary>
    public double ImageMaxHeight => Math.Min(315, Math.Max(170, MediaMaxWidth * 0.75));

    /// <summary>
    /// Width and height each call CalculateImagePreviewSize separately, so the fit is computed
    /// twice per layout.
    /// </summary>
    public double ImagePreviewWidth => CalculateImagePreviewSize().Width;

    public double ImagePreviewHeight => CalculateImagePreviewSize().Height;

    /// <summary>
    /// Retry and Ignore from GetImageTapAction get their own hints; any other action gets the
    /// view-full-image hint.
    /// </summary>
    public string ImagePreviewToolTip => GetImageTapAction(Message) switch
    {
        ImageTapAction.Retry => "点击图片重试上传",
        ImageTapAction.Ignore => "图片正在发送，请稍候",
        _ => "查看大图"
    };

    /// <summary>
    /// Only retryable images show the image overlay. The notice below covers retryable messages
    /// that are not image, file or voice, so those three never show it.
    /// </summary>
    public Visibility ImageUploadFailureVisibility => Message is { IsImage: true, CanRetry: true }
        ? Visibility.Visible
        : Visibility.Collapsed;

    public Visibility AttachmentFailureNoticeVisibility => Message is { IsImage: false, IsFile: false, IsVoice: false, CanRetry: true }
        ? Visibility.Visible
        : Visibility.Collapsed;

    /// <summary>
    /// Example: media width 360 gives 226.8; 150 would give 94.5, raised to 110.
    /// </summary>
    public double VideoHeight => Math.Max(110, MediaMaxWidth * 0.63);

    public double VoiceBubbleWidth
    {
        get
        {
            // A missing duration counts as 1 second, and durations are clamped to 1..60. Width
            // grows 0.6 per second: 60 s gives 160. The width is capped by AvailableBubbleWidth,
            // not by the 184 voice cap in BubbleMaxWidth.
            var seconds = Math.Clamp(Message?.VoiceDuration ?? 1, 1, 60);
            return Math.Min(124 + seconds * 0.6, AvailableBubbleWidth);
        }
    }

    public double FileBubbleWidth => Math.Min(336, BubbleMaxWidth);

    public string FileDetailText
    {
        get
        {
            // Failure wins. While sending or downloading, the state text stands alone. At rest,
            // the size label is joined to the downloaded/not-downloaded state, and a blank size
            // label is omitted.
            if (IsAttachmentSendFailed)
            {
                return "点击重试发送";
            }

            if (IsAttachmentSending || IsAttachmentDownloading)
            {
                return AttachmentStateText;
            }

            return !string.IsNullOrWhiteSpace(Message?.AttachmentSizeLabel)
                ? $"{Message.AttachmentSizeLabel} · {AttachmentStateText}"
                : AttachmentStateText;
        }
    }

    public Brush FileActionForeground => IsAttachmentSendFailed ? AttachmentFailureForeground : ReplyQuoteAccentBrush;

    public Brush FileDetailForeground
    {
        get
        {
            if (IsAttachmentSendFailed)
            {
                return AttachmentFailureForeground;
            }

            if (IsAttachmentSending || IsAttachmentDownloading)
            {
                return ReplyQuoteAccentBrush;
            }

            return new SolidColorBrush(ActualTheme == ElementTheme.Dark
                ? ColorHelper.FromArgb(255, 185, 196, 210)
                : ColorHelper.FromArgb(255, 96, 110, 126));
        }
    }

    public Brush FileCardBackground => Message?.IsMine == true
        ? ChatBubblePalette.Find(BubblePaletteId).CreateBrush(ActualTheme == ElementTheme.Dark)
        : ChatBubblePalette.CreateIncomingBrush(ActualTheme == ElementTheme.Dark);

    public Brush FileIconBackground => Message?.IsMine == true
        ? ResourceBrush("AccentFillColorDefaultBrush", ColorHelper.FromArgb(255, 37, 99, 235))
        : ResourceBrush("SecondaryFileIconBackgroundBrush", ColorHelper.FromArgb(255, 71, 85, 105));

    public bool IsAttachmentDownloading
    {
        get => _isAttachmentDownloading;
        // The equality guard skips Bindings.Update, which re-evaluates every compiled binding on
        // the control, when nothing changed.
        private set
        {
            if (_isAttachmentDownloading == value)
            {
                return;
            }

            _isAttachmentDownloading = value;
            Bindings.Update();
        }
    }

    public double AttachmentDownloadProgress
    {
        get => _attachmentDownloadProgress;
        private set
        {
            // Progress is held to 0..1, and changes under 0.001 are ignored. Example: moving from
            // 0.4995 to 0.5 does not refresh.
            var clamped = Math.Clamp(value, 0, 1);
            if (Math.Abs(_attachmentDownloadProgress - clamped) < 0.001)
            {
                return;
            }

            _attachmentDownloadProgress = clamped;
            Bindings.Update();
        }
    }

    /// <summary>
    /// Zero progress shows the label without a percent. Example: 0.426 rounds to 43.
    /// </summary>
    public string AttachmentDownloadLabel => AttachmentDownloadProgress > 0
        ? $"正在下载 {Math.Round(AttachmentDownloadProgress * 100)}%"
        : "正在下载";

    public string AttachmentDownloadText => AttachmentDownloadProgress > 0
        ? $"正在下载 {Math.Round(AttachmentDownloadProgress * 100)}%"
        : "正在下载";

    public string AttachmentStateText
    {
        // Priority order: failure, the message's own upload text while uploading, sending,
        // downloading, then the downloaded flag.
        get
        {
            if (IsAttachmentSendFailed)
            {
                return "发送失败 · 点击重试";
            }

            if (Message?.IsUploadingAttachment == true)
            {
                return Message.UploadProgressText;
            }

            if (IsAttachmentSending)
            {
                return "正在发送…";
            }

            if (IsAttachmentDownloading)
            {
                return AttachmentDownloadText;
            }

            return Message?.IsAttachmentDownloaded == true ? "已下载" : "未下载";
        }
    }

    public Brush AttachmentStateForeground
    {
        get
        {
            if (IsAttachmentSendFailed)
            {
                return AttachmentFailureForeground;
            }

            // Active upload or download uses the accent text brush; every other non-failed state
            // is tertiary.
            return Message?.IsUploadingAttachment == true || IsAttachmentDownloading
                ? ResourceBrush("AccentTextFillColorPrimaryBrush", ColorHelper.FromArgb(255, 37, 99, 235))
                : ResourceBrush("TextFillColorTertiaryBrush", ColorHelper.FromArgb(255, 120, 120, 120));
        }
    }

    /// <summary>
    /// When an upload and a download overlap, both value and text report the upload.
    /// </summary>
    public double AttachmentProgressValue => Message?.IsUploadingAttachment == true
        ? Message.UploadProgress
        : AttachmentDownloadProgress;

    public string AttachmentProgressText => Message?.IsUploadingAttachment == true ? Message.UploadProgressText : AttachmentDownloadText;

    public Visibility AttachmentProgressVisibility => IsAttachmentDownloading || Message?.IsUploadingAttachment == true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Incoming bubbles show one of two avatar variants, chosen by IsGuestConversation. System
    /// messages show neither.
    /// </summary>
    public Visibility IncomingVisibility => Message?.IsMine == false && !IsSystemMessage && !IsGuestConversation
        ? Visibility.Visible
        : Visibility.Collapsed;

    public Visibility IncomingGuestAvatarVisibility => Message?.IsMine == false && !IsSystemMessage && IsGuestConversation
        ? Visibility.Visible
        : Visibility.Collapsed;

    /// <summary>
    /// Status shows only for outgoing messages whose ToUid is non-zero.
    /// </summary>
    public Visibility MineStatusVisibility => Message?.IsMine == true && Message?.ToUid != 0 && !IsSystemMessage
        ? Visibility.Visible
        : Visibility.Collapsed;

    public Visibility InlineMetaVisibility => IsSystemMessage
        || Message is { IsImage: true }
            or { IsVideo: true }
            or { IsSticker: true }
            or { IsVoice: true }
            or { IsFile: true }
            or { IsCallMessage: true }
        ? Visibility.Collapsed
        : Visibility.Visible;

    public Visibility MineVisibility => Message?.IsMine == true && !IsSystemMessage
        ? Visibility.Visible
        : Visibility.Collapsed;

    /// <summary>
    /// Unlike the mine and incoming variants below, this chip ignores IsSystemMessage.
    /// </summary>
    public Visibility BurnChipVisibility => Message?.IsBurnMessage == true
        ? Visibility.Visible
        : Visibility.Collapsed;

    public Visibility MineBurnChipVisibility => Message is { IsMine: true, IsBurnMessage: true } && !IsSystemMessage
        ? Visibility.Visible
        : Visibility.Collapsed;

    public Visibility IncomingBurnChipVisibility => Message is { IsMine: false, IsBurnMessage: true } && !IsSystemMessage
        ? Visibility.Visible
        : Visibility.Collapsed;

    /// <summary>
    /// Fits the image inside the media box while keeping its aspect, then clamps each side on its
    /// own to at least 150 wide and 120 high. Unknown pixel sizes (0 or missing) return the full
    /// box. Example: box 360×270 and image 4000×1000 give scale min(0.09, 0.27) = 0.09, so 360×90,
    /// and the height is raised to 120.
    /// </summary>
    private (double Width, double Height) CalculateImagePreviewSize()
    {
        var maxWidth = MediaMaxWidth;
        var maxHeight = ImageMaxHeight;
        var pixelWidth = Message?.AttachmentPixelWidth ?? 0;
        var pixelHeight = Message?.AttachmentPixelHeight ?? 0;
        if (pixelWidth <= 0 || pixelHeight <= 0)
        {
            return (maxWidth, maxHeight);
        }

        var scale = Math.Min(maxWidth / pixelWidth, maxHeight / pixelHeight);
        var width = Math.Clamp(pixelWidth * scale, Math.Min(150, maxWidth), maxWidth);
        var height = Math.Clamp(pixelHeight * scale, Math.Min(120, maxHeight), maxHeight);
        return (width, height);
    }
}
