/*
 * Shows one chat message as a bubble and keeps it in step with the bound ChatMessage, whose
 * PropertyChanged it subscribes to whenever Message changes. Each relevant change recomputes the
 * state properties, media sources and the text inlines, then calls Bindings.Update. The text is
 * split into plain runs, mention runs, link hyperlinks and click-to-copy number hyperlinks. Taps
 * toggle selection when selection mode is on; otherwise file and voice cards capture an action on
 * press and act on release, images retry or ask the host for a preview, and call cards start a
 * call. Changes that can alter the height raise MediaLayoutChanged so the host can keep its scroll
 * position.
 */
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using DraviNia.Models;
using DraviNia.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;

namespace DraviNia.Controls
{
    public sealed partial class MessageBubbleControl : UserControl
    {
        /// <summary>
        /// The action and message captured on pointer press; on release HandleAttachmentSendAction
        /// compares the message by reference, so a bubble whose Message changed between press and
        /// release does not act on the new message.
        /// </summary>
        private AttachmentAction _attachmentPressedAction;
        private ChatMessage? _attachmentPressedMessage;
        private Point _lastMessageTextPointerPosition;
        private bool _hasMessageTextPointerPosition;
        private ChatMessage? _imagePressedMessage;
        private ImageTapAction _imagePressedAction;
        private bool _isReplyHovered;
        private DispatcherTimer? _replyHoverExitTimer;
        private int _stickerLoadVersion;
        private int _imageLoadVersion;
        private int _videoLoadVersion;
        /// <summary>
        /// Cleared to not downloading and zero on every Message change, so a recycled bubble never
        /// shows the progress of the message it showed before.
        /// </summary>
        private bool _isAttachmentDownloading;
        private double _attachmentDownloadProgress;
        private DispatcherTimer? _voiceAnimationTimer;
        private int _voiceAnimationFrame;
        /// <summary>
        /// Drives VoiceActionGlyph, VoiceStateText and VoiceActionToolTip; changed only by
        /// SetVoicePlaying and StopVoicePlayback.
        /// </summary>
        private bool _isVoicePlaying;
        private bool _isTextExpanded;
        /// <summary>
        /// The player is created on first play and then reused. _voiceSourceUri is what
        /// SetMediaPreview wants played; _voiceLoadedUri is what the player holds, so pausing and
        /// playing the same message does not reload it.
        /// </summary>
        private Windows.Media.Playback.MediaPlayer? _voicePlayer;
        private Uri? _voiceSourceUri;
        private Uri? _voiceLoadedUri;

        /// <summary>
        /// Registered with OnHostPropertyChanged, so setting a palette id reruns ApplyMessageState
        /// and ApplySelectionChrome and refreshes the bindings. The default is null.
        /// </summary>
        public static readonly DependencyProperty BubblePaletteIdProperty =
            DependencyProperty.Register(
                nameof(BubblePaletteId),
                typeof(string),
                typeof(MessageBubbleControl),
                new PropertyMetadata(null, OnHostPropertyChanged));

        public string? BubblePaletteId
        {
            get { return (string?)GetValue(BubblePaletteIdProperty); }
            set { SetValue(BubblePaletteIdProperty, value); }
        }

        /// <summary>
        /// Copies the current brush properties onto the named elements. It does nothing while
        /// Bubble is null, so it can run before the named elements exist.
        /// </summary>
        private void RefreshAppearanceBrushes()
        {
            if (Bubble is null) return;
            Bubble.Background = BubbleBackground;
            VoicePreviewFrame.Background = VoiceBubbleBackground;
            CallPreviewFrame.Background = CallBubbleBackground;
            ReplyQuote.Background = ReplyQuoteBackground;
            ReplyQuoteAccent.Background = ReplyQuoteAccentBrush;
            ReplySenderText.Foreground = ReplyQuoteAccentBrush;
            AttachmentCard.Background = FileCardBackground;
            VoicePlayIcon.Foreground = AttachmentActionForeground;
            AttachmentActionIcon.Foreground = FileActionForeground;
            AttachmentStateLabel.Foreground = FileDetailForeground;
            VoiceStateLabel.Foreground = AttachmentStateForeground;
        }

        /// <summary>
        /// Applies the brushes at once, then again once the dispatcher has run its pending work, so
        /// brushes that resolve only after the theme change settles are applied too.
        /// </summary>
        private void Bubble_ActualThemeChanged(FrameworkElement sender, object args)
        {
            RefreshAppearanceBrushes();
            DispatcherQueue.TryEnqueue(RefreshAppearanceBrushes);
        }

        /// <summary>
        /// Only for the user's own message with Status "failed" and no upload running. This cannot
        /// be true together with IsAttachmentSending, which needs an upload or the "sending"
        /// status.
        /// </summary>
        public bool IsAttachmentSendFailed =>
            Message is { IsMine: true, Status: "failed" } && !Message.IsUploadingAttachment;

        public bool IsAttachmentSending =>
            Message?.IsUploadingAttachment == true ||
            Message is { IsMine: true, Status: "sending" };

        /// <summary>
        /// Builds a new brush on each read, choosing the colour from ActualTheme, so it follows
        /// theme switches.
        /// </summary>
        public Brush AttachmentFailureForeground =>
            new SolidColorBrush(ActualTheme == ElementTheme.Dark
                ? Microsoft.UI.ColorHelper.FromArgb(255, 255, 153, 164)
                : Microsoft.UI.ColorHelper.FromArgb(255, 180, 35, 24));

        /// <summary>
        /// In the failed state this is the failure colour, which AttachmentActionForeground and the
        /// outline then share.
        /// </summary>
        public Brush AttachmentOutlineBrush =>
            IsAttachmentSendFailed
                ? AttachmentFailureForeground
                : ResourceBrush(
                    "ControlStrongStrokeColorDefaultBrush",
                    Microsoft.UI.ColorHelper.FromArgb(60, 120, 120, 120));

        /// <summary>
        /// Returns AttachmentOutlineBrush when the send failed, which at that point is the failure
        /// colour.
        /// </summary>
        public Brush AttachmentActionForeground =>
            IsAttachmentSendFailed
                ? AttachmentOutlineBrush
                : ResourceBrush(
                    "AccentTextFillColorPrimaryBrush",
                    Microsoft.UI.ColorHelper.FromArgb(255, 37, 99, 235));

        /// <summary>
        /// Checked in order: failed wins over sending, and the last glyph is the idle state.
        /// </summary>
        public string AttachmentActionGlyph =>
            IsAttachmentSendFailed ? "\uE72C"
                : IsAttachmentSending ? "\uE895"
                : "\uE896";

        /// <summary>
        /// Message is non-null in the first branch because IsAttachmentSendFailed requires it. The
        /// failure text gets a retry hint on a new line.
        /// </summary>
        public string AttachmentActionToolTip =>
            IsAttachmentSendFailed
                ? Message!.UploadFailureText + "\n点击重新发送"
                : IsAttachmentSending ? "正在发送，请稍候" : "打开文件";

        /// <summary>
        /// Same order as AttachmentActionGlyph, but the idle state splits on whether voice is
        /// playing.
        /// </summary>
        public string VoiceActionGlyph =>
            IsAttachmentSendFailed ? "\uE72C"
                : IsAttachmentSending ? "\uE895"
                : _isVoicePlaying ? "\uE769" : "\uE768";

        /// <summary>
        /// VoiceWaveVisibility below is the exact opposite: the state label replaces the wave while
        /// a send is failed or in flight.
        /// </summary>
        public Visibility VoiceStateVisibility =>
            IsAttachmentSendFailed || IsAttachmentSending
                ? Visibility.Visible
                : Visibility.Collapsed;

        public Visibility VoiceWaveVisibility =>
            IsAttachmentSendFailed || IsAttachmentSending
                ? Visibility.Collapsed
                : Visibility.Visible;

        /// <summary>
        /// The order matters: failure first, then upload percent, then plain sending, then play
        /// state. The percent uses Math.Round, which rounds halves to even: UploadProgress 0.426
        /// gives 43%, and 0.125 gives 12.5, shown as 12%.
        /// </summary>
        public string VoiceStateText
        {
            get
            {
                if (IsAttachmentSendFailed) return "点击重试";
                if (Message?.IsUploadingAttachment == true)
                    return $"{Math.Round(Message.UploadProgress * 100)}%";
                if (IsAttachmentSending) return "发送中";
                return _isVoicePlaying ? "正在播放" : "点击播放";
            }
        }

        /// <summary>
        /// In a failed or sending state the voice card uses the same tooltip as the file card.
        /// </summary>
        public string VoiceActionToolTip =>
            IsAttachmentSendFailed || IsAttachmentSending
                ? AttachmentActionToolTip
                : _isVoicePlaying ? "暂停语音" : "播放语音";

        /// <summary>
        /// Only file and voice messages ever act. In-flight sends are ignored, a retryable message
        /// gives Retry, and the user's own failed message that cannot retry is ignored. Any other
        /// file or voice message, including one received from others, gives Open.
        /// </summary>
        private static AttachmentAction GetAttachmentAction(ChatMessage? message)
        {
            if (message is null || (!message.IsFile && !message.IsVoice))
                return AttachmentAction.Ignore;
            if (message.IsUploadingAttachment ||
                (message.IsMine && message.Status == "sending"))
                return AttachmentAction.Ignore;
            if (message.CanRetry) return AttachmentAction.Retry;
            if (message.IsMine && message.Status == "failed")
                return AttachmentAction.Ignore;
            return AttachmentAction.Open;
        }

        /// <summary>
        /// Press side of the file and voice cards; the release side is HandleAttachmentSendAction.
        /// </summary>
        private void AttachmentAction_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            CaptureAttachmentAction();
        }

        private void CaptureAttachmentAction()
        {
            _attachmentPressedMessage = Message;
            _attachmentPressedAction = GetAttachmentAction(Message);
        }

        /// <summary>
        /// Works out which action to take on release. If no press was captured, the action is
        /// computed now. If one was captured for this same message, the captured action is used. If
        /// Message changed since the press, it is Ignore. The capture is cleared either way.
        /// Selection mode consumes the tap. A retry runs only if it is still Retry now and
        /// RetryCommand allows it. The result, used as Handled, is true when either the press-time
        /// or the current action is not Ignore.
        /// </summary>
        private bool HandleAttachmentSendAction()
        {
            var message = Message;
            var pressed = _attachmentPressedMessage is null
                ? GetAttachmentAction(message)
                : ReferenceEquals(message, _attachmentPressedMessage)
                    ? _attachmentPressedAction : AttachmentAction.Ignore;
            _attachmentPressedMessage = null;
            if (TryToggleSelectionInSelectionMode()) return true;
            if (pressed == AttachmentAction.Retry &&
                GetAttachmentAction(message) == AttachmentAction.Retry &&
                RetryCommand?.CanExecute(message) == true)
            {
                RetryCommand.Execute(message);
            }
            return pressed != AttachmentAction.Ignore ||
                GetAttachmentAction(message) != AttachmentAction.Ignore;
        }

        /// <summary>
        /// Both the context-request and right-tap paths mark the event handled, so the text block's
        /// own menu is not shown, and open the bubble's flyout.
        /// </summary>
        private void MessageText_ContextRequested(UIElement sender, ContextRequestedEventArgs args)
        {
            args.Handled = true;
            ShowCustomMessageMenu();
        }

        private void MessageText_RightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            e.Handled = true;
            ShowCustomMessageMenu();
        }

        private void ShowCustomMessageMenu()
        {
            // With no ContextFlyout set this does nothing.
            Bubble.ContextFlyout?.ShowAt(Bubble);
        }

        /// <summary>
        /// Copies the selected text, or the whole TextContent when nothing is selected. A selection
        /// of only whitespace also falls back to the whole text. Nothing is placed on the clipboard
        /// when both are blank.
        /// </summary>
        private void CopySelectedText_Click(object sender, RoutedEventArgs e)
        {
            var text = MessageText.SelectedText;
            if (string.IsNullOrWhiteSpace(text))
                text = Message?.TextContent ?? "";
            if (string.IsNullOrWhiteSpace(text)) return;
            var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
            package.SetText(text);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
        }

        /// <summary>
        /// Only long messages fold. Expanding or collapsing changes the height, so the bindings are
        /// refreshed and the host is told about the layout change.
        /// </summary>
        private void LongTextToggle_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLongTextMessage) return;

            _isTextExpanded = !_isTextExpanded;
            Bindings.Update();
            if (Message != null) NotifyMediaLayoutChanged(Message);
        }

        /// <summary>
        /// Only the listed names are handled; any other property change is ignored. Highlight,
        /// selection chrome and state are reapplied first. Previews are rebuilt only for payload or
        /// URL changes, and inlines only for text or payload changes. Bindings.Update runs even
        /// with no Message, and the measure and host notification follow only for names that
        /// IsLayoutProperty accepts.
        /// </summary>
        private void Message_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ChatMessage.SenderName):
                case nameof(ChatMessage.Status):
                case nameof(ChatMessage.StatusLabel):
                case nameof(ChatMessage.PayloadJson):
                case nameof(ChatMessage.TextContent):
                case nameof(ChatMessage.CanRetry):
                case nameof(ChatMessage.RetryVisibility):
                case nameof(ChatMessage.IsSelected):
                case nameof(ChatMessage.HasReply):
                case nameof(ChatMessage.ReplyPreview):
                case nameof(ChatMessage.IsHighlighted):
                case nameof(ChatMessage.BurnRemaining):
                case nameof(ChatMessage.IsBurnMessage):
                case nameof(ChatMessage.AttachmentUrl):
                case nameof(ChatMessage.BurnLabel):
                case nameof(ChatMessage.IsBurning):
                case nameof(ChatMessage.IsAttachmentDownloaded):
                case nameof(ChatMessage.CachedAttachmentPath):
                case nameof(ChatMessage.DisplayContent):
                case nameof(ChatMessage.UploadProgress):
                case nameof(ChatMessage.UploadProgressText):
                case nameof(ChatMessage.UploadFailureText):
                case nameof(ChatMessage.IsUploadingAttachment):
                case nameof(ChatMessage.UploadProgressVisibility):
                case nameof(ChatMessage.HasMessageActions):
                    if (Message != null)
                    {
                        ApplyHighlight(Message);
                        ApplySelectionChrome();
                        ApplyMessageState();
                        if (e.PropertyName is nameof(ChatMessage.PayloadJson)
                            or nameof(ChatMessage.AttachmentUrl))
                            SetMediaPreview(Message);
                        if (e.PropertyName is nameof(ChatMessage.TextContent)
                            or nameof(ChatMessage.DisplayContent)
                            or nameof(ChatMessage.PayloadJson))
                            UpdateMessageTextInlines();
                    }
                    Bindings.Update();
                    var message = Message;
                    if (message is not null && IsLayoutProperty(e.PropertyName))
                    {
                        InvalidateMeasure();
                        NotifyMediaLayoutChanged(message);
                    }
                    break;
            }
        }

        /// <summary>
        /// Names whose change can resize or replace the media part of the bubble.
        /// </summary>
        private static bool IsMediaLayoutProperty(string? propertyName)
        {
            switch (propertyName)
            {
                case nameof(ChatMessage.PayloadJson):
                case nameof(ChatMessage.AttachmentUrl):
                case nameof(ChatMessage.Status):
                case nameof(ChatMessage.IsFile):
                case nameof(ChatMessage.HasAttachment):
                case nameof(ChatMessage.IsUploadingAttachment):
                case nameof(ChatMessage.UploadProgressVisibility):
                case nameof(ChatMessage.AttachmentPixelHeight):
                case nameof(ChatMessage.AttachmentPixelWidth):
                case nameof(ChatMessage.IsImage):
                case nameof(ChatMessage.IsVideo):
                case nameof(ChatMessage.IsVoice):
                case nameof(ChatMessage.IsSticker):
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Media layout names plus the text, sender, reply and burn names that also change the
        /// bubble height.
        /// </summary>
        private static bool IsLayoutProperty(string? propertyName)
        {
            return IsMediaLayoutProperty(propertyName) || propertyName switch {
                nameof(ChatMessage.SenderName) or
                nameof(ChatMessage.StatusLabel) or
                nameof(ChatMessage.TextContent) or
                nameof(ChatMessage.DisplayContent) or
                nameof(ChatMessage.HasReply) or
                nameof(ChatMessage.ReplyPreview) or
                nameof(ChatMessage.BurnRemaining) or
                nameof(ChatMessage.IsBurnMessage) or
                nameof(ChatMessage.BurnLabel) or
                nameof(ChatMessage.IsBurning) => true,
                _ => false
            };
        }

        /// <summary>
        /// Counts lines, treating CRLF, a lone CR or a lone LF as one break. It also sums a
        /// weighted length in which characters above U+2E80 count as two, other characters as one,
        /// and line breaks as zero. Text is long when it has more than 12 lines or a weight over
        /// 560. For example, 300 characters above U+2E80 weigh 600 and are long, 300 ASCII letters
        /// weigh 300 and are not, and 12 line breaks make 13 lines and are long.
        /// </summary>
        private static bool IsLongText(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;
            var lines = 1;
            var weightedLength = 0;
            for (var index = 0; index < text.Length; index++)
            {
                var ch = text[index];
                if (ch == '\r' || ch == '\n')
                {
                    lines++;
                    if (ch == '\r' && index + 1 < text.Length && text[index + 1] == '\n')
                        index++;
                }
                else
                {
                    weightedLength += ch > 0x2E80 ? 2 : 1;
                }
            }
            return lines > 12 || weightedLength > 560;
        }

        /// <summary>
        /// Copies the current border brush and thickness properties onto Bubble.
        /// </summary>
        private void ApplyHighlight(ChatMessage message)
        {
            Bubble.BorderBrush = BubbleBorderBrush;
            Bubble.BorderThickness = BubbleBorderThickness;
        }

        /// <summary>
        /// Uses the application resource when the key exists and holds a Brush; otherwise it
        /// returns a new solid brush of the fallback colour.
        /// </summary>
        private static Brush ResourceBrush(string resourceKey, Windows.UI.Color fallback)
        {
            if (Microsoft.UI.Xaml.Application.Current.Resources.TryGetValue(resourceKey, out var value) &&
                value is Brush brush)
            {
                return brush;
            }
            return new SolidColorBrush(fallback);
        }

        /// <summary>
        /// Returns the lowest bottom edge, in relativeTo coordinates, among this control, Root and,
        /// when visible, the failure notice, which can extend past the other two.
        /// </summary>
        internal double GetContentBottom(UIElement relativeTo)
        {
            // Transforms the point at the element's left edge and full ActualHeight, so the result
            // is its bottom edge as seen from relativeTo.
            double Bottom(FrameworkElement element)
            {
                return element.TransformToVisual(relativeTo)
                    .TransformPoint(new Point(0, element.ActualHeight)).Y;
            }

            var bottom = Math.Max(Bottom(this), Bottom(Root));
            if (UploadFailureNotice.Visibility == Visibility.Visible)
                bottom = Math.Max(bottom, Bottom(UploadFailureNotice));
            return bottom;
        }

        private void UploadFailureNotice_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Ignores height changes under half a pixel, and any change while there is no message.
            if (Math.Abs(e.NewSize.Height - e.PreviousSize.Height) < 0.5 ||
                Message is not { } message)
                return;
            InvalidateMeasure();
            NotifyMediaLayoutChanged(message);
        }

        /// <summary>
        /// Mention runs depend on the member names, so a new member list rebuilds the inlines.
        /// </summary>
        private static void OnMentionMembersChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ((MessageBubbleControl)dependencyObject).UpdateMessageTextInlines();
        }

        private void UpdateMessageTextInlines()
        {
            MessageText.Inlines.Clear();
            var text = Message?.DisplayContent ?? "";
            if (string.IsNullOrEmpty(text)) return;
            var mentions = BuildMentionMatches(text);
            var mentionIndex = 0;
            var scanIndex = 0;
            while (scanIndex < text.Length)
            {
                // Skips mentions that start before scanIndex, which a link or number already
                // emitted has covered.
                while (mentionIndex < mentions.Count && mentions[mentionIndex].Index < scanIndex)
                    mentionIndex++;
                var linkMatch = LinkRegex.Match(text, scanIndex);
                var copyableNumberMatch = FindCopyableNumberMatch(text, scanIndex);
                var mentionMatch = mentionIndex < mentions.Count ? mentions[mentionIndex] : null;
                var hasLink = linkMatch.Success;
                var hasCopyableNumber = copyableNumberMatch.Success;
                var hasMention = mentionMatch != null;
                // With nothing special left, the loop ends and the remainder is added as one plain
                // run after it.
                if (!hasLink && !hasMention && !hasCopyableNumber) break;
                if (hasMention &&
                    (!hasLink || mentionMatch!.Index < linkMatch.Index) &&
                    (!hasCopyableNumber || mentionMatch!.Index < copyableNumberMatch.Index))
                {
                    AddPlainRun(text[scanIndex..mentionMatch!.Index]);
                    AddMentionRun(mentionMatch.Mention, mentionMatch.Text);
                    scanIndex = mentionMatch.Index + mentionMatch.Length;
                    mentionIndex++;
                    continue;
                }
                if (hasCopyableNumber &&
                    (!hasLink || copyableNumberMatch.Index < linkMatch.Index))
                {
                    AddPlainRun(text[scanIndex..copyableNumberMatch.Index]);
                    AddCopyableNumberRun(copyableNumberMatch.Value);
                    scanIndex = copyableNumberMatch.Index + copyableNumberMatch.Length;
                    continue;
                }
                // Trailing punctuation is emitted as plain text after the link, and scanIndex
                // moves past the whole match, so that text is not scanned twice.
                var target = TrimTrailingPunctuation(linkMatch.Value, out var trailing);
                if (target.Length == 0)
                {
                    AddPlainRun(text[scanIndex..(linkMatch.Index + linkMatch.Length)]);
                    scanIndex = linkMatch.Index + linkMatch.Length;
                    continue;
                }
                AddPlainRun(text[scanIndex..linkMatch.Index]);
                AddLinkRun(target);
                if (trailing.Length > 0) AddPlainRun(trailing);
                scanIndex = linkMatch.Index + linkMatch.Length;
            }
            // Adds the text after the last span; AddPlainRun skips it when empty.
            AddPlainRun(text[scanIndex..]);
        }

        /// <summary>
        /// Results of GetAttachmentAction, captured on press and checked on release.
        /// </summary>
        private enum AttachmentAction
        {
            Ignore,
            Retry,
            Open
        }

        /// <summary>
        /// Results of GetImageTapAction, used by MediaPreview_Tapped.
        /// </summary>
        private enum ImageTapAction
        {
            Ignore,
            Retry,
            Preview
        }

        private sealed record MentionMatch(int Index, int Length, MessageMention Mention, string Text);

        /// <summary>
        /// A link ends at whitespace or at full-width punctuation, so Chinese text right after it is
        /// not taken into the address.
        /// </summary>
        private static readonly Regex LinkRegex = new(
            @"(?:https?://|www\.)[^\s<>""，。！？；：、（）《》【】「」]+",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// Runs of five or more digits (account numbers, phone numbers, codes) that are not part of a
        /// longer number.
        /// </summary>
        private static readonly Regex CopyableNumberRegex = new(@"(?<!\d)\d{5,}(?!\d)", RegexOptions.CultureInvariant);

        /// <summary>
        /// Raised when the user taps an image, video or sticker; the host shows the preview.
        /// </summary>
        public event EventHandler<ChatMessage>? MediaPreviewRequested;

        /// <summary>
        /// Raised when the bubble may have changed height, so the host can keep its scroll position.
        /// </summary>
        public event EventHandler<ChatMessage>? MediaLayoutChanged;

        public bool IsSystemMessage => Message?.IsSystemNotice == true;

        /// <summary>
        /// Adds a 40-pixel column for the check box in selection mode; otherwise the column has
        /// zero width.
        /// </summary>
        public GridLength SelectionColumnWidth => new(IsSelectionMode ? 40 : 0);

        /// <summary>
        /// Moves the PropertyChanged subscription from the old message to the new one, so a
        /// recycled bubble stops reacting to the message it showed before. The resets come before
        /// the apply steps, and Bindings.Update comes last so the bindings read the new state.
        /// </summary>
        private static void OnMessageChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var control = (MessageBubbleControl)dependencyObject;
            if (args.OldValue is ChatMessage oldMessage)
                oldMessage.PropertyChanged -= control.Message_PropertyChanged;
            if (args.NewValue is ChatMessage newMessage)
                newMessage.PropertyChanged += control.Message_PropertyChanged;
            // A recycled bubble starts folded, with no pending press, download state or playing
            // voice from the message it showed before.
            control._isTextExpanded = false;
            control._attachmentPressedMessage = null;
            control._isAttachmentDownloading = false;
            control._attachmentDownloadProgress = 0;
            control.StopVoicePlayback();
            control.ApplyMessageState();
            if (control.Message is { } message)
            {
                control.ApplyHighlight(message);
                control.SetMediaPreview(message);
            }
            control.ApplySelectionChrome();
            control.UpdateMessageTextInlines();
            control.Bindings.Update();
        }

        /// <summary>
        /// Shared callback for host-set properties; it reapplies state and chrome, then refreshes
        /// the bindings.
        /// </summary>
        private static void OnHostPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var control = (MessageBubbleControl)dependencyObject;
            control.ApplyMessageState();
            control.ApplySelectionChrome();
            control.Bindings.Update();
        }

        /// <summary>
        /// Sets the state properties that follow from the message and the conversation flags. A
        /// system notice (including a recall notice) replaces the normal row; call records show as a
        /// call card instead of text.
        /// </summary>
        private void ApplyMessageState()
        {
            var message = Message;
            var isSystem = IsSystemMessage;
            SystemMessageVisibility = isSystem ? Visibility.Visible : Visibility.Collapsed;
            NormalMessageVisibility = isSystem ? Visibility.Collapsed : Visibility.Visible;
            BubbleAlignment = message?.IsMine == true ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            SenderNameText = message?.SenderLabel ?? "";
            // A null message gives false for IsMine == false, so the name shows only for other
            // people's messages in a group, and never for notices.
            SenderNameVisibility = IsGroupConversation && message?.IsMine == false && !isSystem
                ? Visibility.Visible
                : Visibility.Collapsed;
            InlineTextVisibility = message is { HasInlineText: true, IsCallMessage: false } && !isSystem
                ? Visibility.Visible
                : Visibility.Collapsed;
            CallBubbleVisibility = message?.IsCallMessage == true && !isSystem ? Visibility.Visible : Visibility.Collapsed;
            // Any CallTitle other than the exact video-call title, including null, gets the
            // audio-call tip.
            CallBubbleActionTip = message?.CallTitle == "视频通话" ? "点击发起视频通话" : "点击发起语音通话";
        }

        /// <summary>
        /// The check box shows only in selection mode and never for notices that cannot be
        /// selected; it mirrors the message's own selection flag.
        /// </summary>
        private void ApplySelectionChrome()
        {
            SelectionToggleButton.IsChecked = Message?.IsSelected == true;
            SelectionToggleButton.Visibility = IsSelectionMode && Message?.CanSelect == true
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private bool TryToggleSelectionInSelectionMode()
        {
            // Returns true whenever selection mode is on, even when the command cannot run, so
            // callers stop handling the tap there.
            if (!IsSelectionMode) return false;
            if (ToggleMessageSelectionCommand?.CanExecute(Message) == true)
                ToggleMessageSelectionCommand.Execute(Message);
            return true;
        }

        private void NotifyMediaLayoutChanged(ChatMessage message)
        {
            // Callers raise this after any change that may alter the bubble height; the handler
            // receives the current message.
            MediaLayoutChanged?.Invoke(this, message);
        }

        private void Root_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The widths are worked out from ActualWidth, so they are refreshed when the row width
            // changes; height changes alone do not affect them.
            if (Math.Abs(e.NewSize.Width - e.PreviousSize.Width) >= 0.5)
                Bindings.Update();
        }

        /// <summary>
        /// Previews load from the downloaded copy when there is one, else from the URL. A voice
        /// message keeps only the source to play.
        /// </summary>
        private void SetMediaPreview(ChatMessage message)
        {
            // Each source is set to null when the message is not of that kind, so a recycled
            // bubble does not keep media from the previous message.
            ImagePreview.Source = message.IsImage ? CreateBitmap(message.LocalAttachmentPath ?? message.AttachmentUrl) : null;
            StickerImage.Source = message.IsSticker ? CreateBitmap(message.StickerCoverUrl) : null;
            _voiceSourceUri = message.IsVoice ? CreateMediaUri(message.LocalAttachmentPath ?? message.AttachmentUrl) : null;
        }

        private static Uri? CreateMediaUri(string? value)
        {
            // Trims the value and accepts only absolute URIs, so null, blank or relative values
            // give null. An absolute Windows path such as C:\media\a.png parses as a file URI.
            return Uri.TryCreate(value?.Trim(), UriKind.Absolute, out var uri) ? uri : null;
        }

        public static BitmapImage? CreateBitmap(string? value)
        {
            // Returns null when the value is not an absolute URI, leaving the image empty.
            return CreateMediaUri(value) is { } uri ? new BitmapImage(uri) : null;
        }

        /// <summary>
        /// The third value previews: anything not uploading or retryable opens the large view.
        /// </summary>
        private static ImageTapAction GetImageTapAction(ChatMessage? message)
        {
            // Sending and uploading messages ignore taps, including those still marked sending on
            // the user's side.
            if (message is null || message.IsUploadingAttachment ||
                (message.IsMine && message.Status == "sending"))
                return ImageTapAction.Ignore;
            return message.CanRetry ? ImageTapAction.Retry : ImageTapAction.Preview;
        }

        private void MediaPreview_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The tap is always marked handled, so it never reaches the row behind the preview.
            e.Handled = true;
            if (TryToggleSelectionInSelectionMode() || Message is not { } message) return;
            // Only an image carries the upload state here; a video or sticker always previews.
            switch (message.IsImage ? GetImageTapAction(message) : ImageTapAction.Preview)
            {
                // When RetryCommand is missing or refuses, the Retry case does not match and the
                // tap does nothing.
                case ImageTapAction.Retry when RetryCommand?.CanExecute(message) == true:
                    RetryCommand.Execute(message);
                    break;
                case ImageTapAction.Preview:
                    MediaPreviewRequested?.Invoke(this, message);
                    break;
            }
        }

        /// <summary>
        /// The release side of the file and voice cards: retry goes through
        /// HandleAttachmentSendAction, and an open action opens the file or plays the voice.
        /// </summary>
        private void AttachmentCard_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Whether to open is decided before HandleAttachmentSendAction runs its selection
            // toggle or retry. In selection mode, open is false, so the tap only toggles
            // selection.
            var message = Message;
            var open = !IsSelectionMode && GetAttachmentAction(message) == AttachmentAction.Open;
            e.Handled = HandleAttachmentSendAction();
            if (!open || message is null) return;
            if (message.IsVoice)
                ToggleVoicePlayback();
            else
                OpenAttachment(message);
        }

        /// <summary>
        /// The view model reports the download progress of this message, which the file card shows
        /// until the file is ready.
        /// </summary>
        private void OpenAttachment(ChatMessage message)
        {
            // Progress<T> raises the callback through the synchronization context that was current
            // when it was created. The callback drops reports once this bubble shows another
            // message. A value below 1 means the download is still running.
            var request = new AttachmentOpenRequest(message, new Progress<double>(value =>
            {
                if (!ReferenceEquals(Message, message)) return;
                AttachmentDownloadProgress = value;
                IsAttachmentDownloading = value < 1;
            }));
            if (OpenAttachmentCommand?.CanExecute(request) == true)
                OpenAttachmentCommand.Execute(request);
        }

        /// <summary>
        /// Does nothing without a source. The player's end and failure events are passed through
        /// DispatcherQueue, so SetVoicePlaying and Bindings.Update run on the UI thread.
        /// </summary>
        private void ToggleVoicePlayback()
        {
            if (_voiceSourceUri is null) return;
            if (_voicePlayer is null)
            {
                _voicePlayer = new Windows.Media.Playback.MediaPlayer();
                _voicePlayer.MediaEnded += (_, _) => DispatcherQueue.TryEnqueue(() => SetVoicePlaying(false));
                _voicePlayer.MediaFailed += (_, _) => DispatcherQueue.TryEnqueue(() => SetVoicePlaying(false));
            }
            if (_isVoicePlaying)
            {
                _voicePlayer.Pause();
                SetVoicePlaying(false);
                return;
            }
            // The source is replaced only for another message, so pause and play resume in place.
            if (_voiceLoadedUri != _voiceSourceUri)
            {
                // The source is built from _voiceSourceUri, and _voiceLoadedUri records it so a
                // later play of the same message resumes instead of reloading.
                _voicePlayer.Source = Windows.Media.Core.MediaSource.CreateFromUri(_voiceSourceUri);
                _voiceLoadedUri = _voiceSourceUri;
            }
            _voicePlayer.Play();
            SetVoicePlaying(true);
        }

        /// <summary>
        /// The bindings are refreshed so the voice glyph, label and tooltip follow the new state.
        /// </summary>
        private void SetVoicePlaying(bool playing)
        {
            _isVoicePlaying = playing;
            Bindings.Update();
        }

        /// <summary>
        /// Pauses without refreshing the bindings; OnMessageChanged calls Bindings.Update after all
        /// its resets.
        /// </summary>
        private void StopVoicePlayback()
        {
            if (!_isVoicePlaying) return;
            _voicePlayer?.Pause();
            _isVoicePlaying = false;
        }

        private void CallBubble_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Selection mode consumes the tap before any call starts.
            if (TryToggleSelectionInSelectionMode() || Message is not { } message) return;
            // A call record calls the peer back with the same media.
            var command = message.CallTitle == "视频通话" ? StartVideoCallCommand : StartAudioCallCommand;
            if (command?.CanExecute(message) == true)
                command.Execute(message);
        }

        /// <summary>
        /// Finds "@name" for the message's own mentions and, in a group, for its members. At one
        /// position the longest name wins, and matches inside an earlier one are dropped.
        /// </summary>
        private List<MentionMatch> BuildMentionMatches(string text)
        {
            // Candidates are the message's own mentions followed by the mention members as
            // mentions. Blank names are skipped. Each token is searched by ordinal comparison, and
            // the search resumes after the previous hit, so one token never matches overlapping
            // itself.
            var candidates = (Message?.Mentions ?? []).Concat(
                (MentionMembers ?? []).Select(member => new MessageMention(member.UserId, member.DisplayName)));
            var found = new List<MentionMatch>();
            foreach (var mention in candidates)
            {
                if (string.IsNullOrWhiteSpace(mention.DisplayName)) continue;
                var token = "@" + mention.DisplayName;
                for (var index = text.IndexOf(token, StringComparison.Ordinal);
                     index >= 0;
                     index = text.IndexOf(token, index + token.Length, StringComparison.Ordinal))
                {
                    found.Add(new MentionMatch(index, token.Length, mention, token));
                }
            }
            var matches = new List<MentionMatch>();
            var end = 0;
            // Sorting by start, then longest first, keeps the longest name at each position and
            // drops any match that begins inside a kept one. For example, with the names Li and Li
            // Ming, in "@Li Ming hi" both match at 0; "@Li Ming" has length 8 and is kept, and
            // "@Li" is dropped because 0 < 8. A name listed twice gives identical matches, and
            // only the first is kept.
            foreach (var match in found.OrderBy(item => item.Index).ThenByDescending(item => item.Length))
            {
                if (match.Index < end) continue;
                matches.Add(match);
                end = match.Index + match.Length;
            }
            return matches;
        }

        private static Match FindCopyableNumberMatch(string text, int startIndex)
        {
            // Searches from startIndex, but the lookbehind still sees the digit before it, so a
            // digit run cut by startIndex does not match from its middle.
            return CopyableNumberRegex.Match(text, startIndex);
        }

        /// <summary>
        /// Closing punctuation at the end of a link belongs to the sentence: "https://a.cn/x)." gives
        /// "https://a.cn/x" and ")." as the trailing text.
        /// </summary>
        private static string TrimTrailingPunctuation(string value, out string trailing)
        {
            var end = value.Length;
            // Strips characters from the end while they are in the set. A value made only of those
            // characters comes back empty, with all of it as trailing.
            while (end > 0 && ".,;:!?'\")]}>".Contains(value[end - 1]))
                end--;
            trailing = value[end..];
            return value[..end];
        }

        private void AddPlainRun(string text)
        {
            // Empty slices between adjacent spans add no run.
            if (text.Length == 0) return;
            MessageText.Inlines.Add(new Run { Text = text });
        }

        private void AddLinkRun(string target)
        {
            // A bare "www." address opens over https.
            var address = target.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "https://" + target : target;
            // A target that does not form an absolute URI even after the https prefix stays plain
            // text, not a link.
            if (!Uri.TryCreate(address, UriKind.Absolute, out var uri))
            {
                AddPlainRun(target);
                return;
            }
            var link = new Hyperlink { NavigateUri = uri };
            link.Inlines.Add(new Run { Text = target });
            MessageText.Inlines.Add(link);
        }

        private void AddMentionRun(MessageMention mention, string text)
        {
            // A mention reads in the accent colour; a mention of everyone is bold as well.
            MessageText.Inlines.Add(new Run
            {
                Text = text,
                FontWeight = mention.IsAll ? Microsoft.UI.Text.FontWeights.Bold : Microsoft.UI.Text.FontWeights.SemiBold,
                Foreground = ResourceBrush("AccentTextFillColorPrimaryBrush", Microsoft.UI.ColorHelper.FromArgb(255, 37, 99, 235))
            });
        }

        private void AddCopyableNumberRun(string value)
        {
            // Clicking the number copies it, so it can be pasted without selecting it by hand.
            var link = new Hyperlink { UnderlineStyle = UnderlineStyle.None };
            link.Inlines.Add(new Run { Text = value });
            // The closure captures this run's value, so each number copies only its own digits.
            link.Click += (_, _) =>
            {
                var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
                package.SetText(value);
                Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
            };
            MessageText.Inlines.Add(link);
        }
    }
}
