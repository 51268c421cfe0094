using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using DraviNia.Models;
using DraviNia.Localization;
using DraviNia.Services;
using System.Windows.Input;
using Windows.ApplicationModel.DataTransfer;
using AppUserSettings = global::DraviNia.Settings.UserSettings;

namespace DraviNia.Controls;

public sealed partial class MessageBubbleControl : UserControl
{
    // MARK: - Dependency Properties

    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(
            nameof(Message),
            typeof(ChatMessage),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    /// <summary>
    /// The message shown by this bubble, null by default. Every "Message.*" binding path resolves
    /// through it, and every command parameter passes it on as is.
    /// </summary>
    public ChatMessage? Message
    {
        get => (ChatMessage?)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public static readonly DependencyProperty ReplyMessageCommandProperty =
        DependencyProperty.Register(
            nameof(ReplyMessageCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    /// <summary>
    /// This command and the other command properties below default to null and are set by the host.
    /// InitializeMessageBindings binds each one to a button or menu item, with Message as the
    /// parameter.
    /// </summary>
    public ICommand? ReplyMessageCommand
    {
        get => (ICommand?)GetValue(ReplyMessageCommandProperty);
        set => SetValue(ReplyMessageCommandProperty, value);
    }

    public static readonly DependencyProperty ForwardMessageCommandProperty =
        DependencyProperty.Register(
            nameof(ForwardMessageCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? ForwardMessageCommand
    {
        get => (ICommand?)GetValue(ForwardMessageCommandProperty);
        set => SetValue(ForwardMessageCommandProperty, value);
    }

    public static readonly DependencyProperty CopyImageCommandProperty =
        DependencyProperty.Register(
            nameof(CopyImageCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? CopyImageCommand
    {
        get => (ICommand?)GetValue(CopyImageCommandProperty);
        set => SetValue(CopyImageCommandProperty, value);
    }

    public static readonly DependencyProperty OpenAttachmentCommandProperty =
        DependencyProperty.Register(
            nameof(OpenAttachmentCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? OpenAttachmentCommand
    {
        get => (ICommand?)GetValue(OpenAttachmentCommandProperty);
        set => SetValue(OpenAttachmentCommandProperty, value);
    }

    public static readonly DependencyProperty SaveAttachmentCommandProperty =
        DependencyProperty.Register(
            nameof(SaveAttachmentCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? SaveAttachmentCommand
    {
        get => (ICommand?)GetValue(SaveAttachmentCommandProperty);
        set => SetValue(SaveAttachmentCommandProperty, value);
    }

    public static readonly DependencyProperty RetryCommandProperty =
        DependencyProperty.Register(
            nameof(RetryCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? RetryCommand
    {
        get => (ICommand?)GetValue(RetryCommandProperty);
        set => SetValue(RetryCommandProperty, value);
    }

    public static readonly DependencyProperty RedownloadAttachmentCommandProperty =
        DependencyProperty.Register(
            nameof(RedownloadAttachmentCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? RedownloadAttachmentCommand
    {
        get => (ICommand?)GetValue(RedownloadAttachmentCommandProperty);
        set => SetValue(RedownloadAttachmentCommandProperty, value);
    }

    public static readonly DependencyProperty ShowAttachmentInFolderCommandProperty =
        DependencyProperty.Register(
            nameof(ShowAttachmentInFolderCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? ShowAttachmentInFolderCommand
    {
        get => (ICommand?)GetValue(ShowAttachmentInFolderCommandProperty);
        set => SetValue(ShowAttachmentInFolderCommandProperty, value);
    }

    public static readonly DependencyProperty RecallMessageCommandProperty =
        DependencyProperty.Register(
            nameof(RecallMessageCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? RecallMessageCommand
    {
        get => (ICommand?)GetValue(RecallMessageCommandProperty);
        set => SetValue(RecallMessageCommandProperty, value);
    }

    public static readonly DependencyProperty DeleteMessageCommandProperty =
        DependencyProperty.Register(
            nameof(DeleteMessageCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? DeleteMessageCommand
    {
        get => (ICommand?)GetValue(DeleteMessageCommandProperty);
        set => SetValue(DeleteMessageCommandProperty, value);
    }

    public static readonly DependencyProperty EnterMessageSelectionCommandProperty =
        DependencyProperty.Register(
            nameof(EnterMessageSelectionCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? EnterMessageSelectionCommand
    {
        get => (ICommand?)GetValue(EnterMessageSelectionCommandProperty);
        set => SetValue(EnterMessageSelectionCommandProperty, value);
    }

    public static readonly DependencyProperty ToggleMessageSelectionCommandProperty =
        DependencyProperty.Register(
            nameof(ToggleMessageSelectionCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? ToggleMessageSelectionCommand
    {
        get => (ICommand?)GetValue(ToggleMessageSelectionCommandProperty);
        set => SetValue(ToggleMessageSelectionCommandProperty, value);
    }

    // MARK: - Layout Dependency Properties

    public static readonly DependencyProperty TextMaxWidthProperty =
        DependencyProperty.Register(
            nameof(TextMaxWidth),
            typeof(double),
            typeof(MessageBubbleControl),
            new PropertyMetadata(396.0));

    /// <summary>
    /// Default 396. This one value caps the message text, the reply quote and LongTextContainer
    /// together.
    /// </summary>
    public double TextMaxWidth
    {
        get => (double)GetValue(TextMaxWidthProperty);
        set => SetValue(TextMaxWidthProperty, value);
    }

    public static readonly DependencyProperty MessageTextMaxLinesProperty =
        DependencyProperty.Register(
            nameof(MessageTextMaxLines),
            typeof(int),
            typeof(MessageBubbleControl),
            new PropertyMetadata(120));

    /// <summary>
    /// Default 120 lines. It feeds the MaxLines of MessageTextBlock.
    /// </summary>
    public int MessageTextMaxLines
    {
        get => (int)GetValue(MessageTextMaxLinesProperty);
        set => SetValue(MessageTextMaxLinesProperty, value);
    }

    public static readonly DependencyProperty InlineTextVisibilityProperty =
        DependencyProperty.Register(
            nameof(InlineTextVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Visible));

    /// <summary>
    /// This defaults to Visible and LongTextToggleVisibility to Collapsed, so a fresh bubble shows
    /// its text inline with no toggle.
    /// </summary>
    public Visibility InlineTextVisibility
    {
        get => (Visibility)GetValue(InlineTextVisibilityProperty);
        set => SetValue(InlineTextVisibilityProperty, value);
    }

    public static readonly DependencyProperty LongTextToggleVisibilityProperty =
        DependencyProperty.Register(
            nameof(LongTextToggleVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility LongTextToggleVisibility
    {
        get => (Visibility)GetValue(LongTextToggleVisibilityProperty);
        set => SetValue(LongTextToggleVisibilityProperty, value);
    }

    public static readonly DependencyProperty BubbleRowMaxWidthProperty =
        DependencyProperty.Register(
            nameof(BubbleRowMaxWidth),
            typeof(double),
            typeof(MessageBubbleControl),
            new PropertyMetadata(468.0));

    /// <summary>
    /// Default 468. It caps the whole row. BubbleMaxWidth, default 360, separately caps the bubble
    /// inside it.
    /// </summary>
    public double BubbleRowMaxWidth
    {
        get => (double)GetValue(BubbleRowMaxWidthProperty);
        set => SetValue(BubbleRowMaxWidthProperty, value);
    }

    public static readonly DependencyProperty CallBubbleWidthProperty =
        DependencyProperty.Register(
            nameof(CallBubbleWidth),
            typeof(double),
            typeof(MessageBubbleControl),
            new PropertyMetadata(244.0));

    public double CallBubbleWidth
    {
        get => (double)GetValue(CallBubbleWidthProperty);
        set => SetValue(CallBubbleWidthProperty, value);
    }

    public static readonly DependencyProperty CallBubbleBackgroundProperty =
        DependencyProperty.Register(
            nameof(CallBubbleBackground),
            typeof(Brush),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public Brush? CallBubbleBackground
    {
        get => (Brush?)GetValue(CallBubbleBackgroundProperty);
        set => SetValue(CallBubbleBackgroundProperty, value);
    }

    public static readonly DependencyProperty BubbleOuterMarginProperty =
        DependencyProperty.Register(
            nameof(BubbleOuterMargin),
            typeof(Thickness),
            typeof(MessageBubbleControl),
            new PropertyMetadata(new Thickness(0)));

    public Thickness BubbleOuterMargin
    {
        get => (Thickness)GetValue(BubbleOuterMarginProperty);
        set => SetValue(BubbleOuterMarginProperty, value);
    }

    public static readonly DependencyProperty BubbleAlignmentProperty =
        DependencyProperty.Register(
            nameof(BubbleAlignment),
            typeof(HorizontalAlignment),
            typeof(MessageBubbleControl),
            new PropertyMetadata(HorizontalAlignment.Left));

    public HorizontalAlignment BubbleAlignment
    {
        get => (HorizontalAlignment)GetValue(BubbleAlignmentProperty);
        set => SetValue(BubbleAlignmentProperty, value);
    }

    public static readonly DependencyProperty IncomingVisibilityProperty =
        DependencyProperty.Register(
            nameof(IncomingVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// The incoming avatar, the guest avatar and the own avatar all default to Collapsed. A fresh
    /// bubble shows no avatar until the host sets one of them.
    /// </summary>
    public Visibility IncomingVisibility
    {
        get => (Visibility)GetValue(IncomingVisibilityProperty);
        set => SetValue(IncomingVisibilityProperty, value);
    }

    public static readonly DependencyProperty IncomingGuestAvatarVisibilityProperty =
        DependencyProperty.Register(
            nameof(IncomingGuestAvatarVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility IncomingGuestAvatarVisibility
    {
        get => (Visibility)GetValue(IncomingGuestAvatarVisibilityProperty);
        set => SetValue(IncomingGuestAvatarVisibilityProperty, value);
    }

    public static readonly DependencyProperty MineVisibilityProperty =
        DependencyProperty.Register(
            nameof(MineVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility MineVisibility
    {
        get => (Visibility)GetValue(MineVisibilityProperty);
        set => SetValue(MineVisibilityProperty, value);
    }

    public static readonly DependencyProperty NormalMessageVisibilityProperty =
        DependencyProperty.Register(
            nameof(NormalMessageVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Visible));

    /// <summary>
    /// This defaults to Visible and SystemMessageVisibility to Collapsed, so a bubble starts as a
    /// normal message.
    /// </summary>
    public Visibility NormalMessageVisibility
    {
        get => (Visibility)GetValue(NormalMessageVisibilityProperty);
        set => SetValue(NormalMessageVisibilityProperty, value);
    }

    public static readonly DependencyProperty MineBurnChipVisibilityProperty =
        DependencyProperty.Register(
            nameof(MineBurnChipVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility MineBurnChipVisibility
    {
        get => (Visibility)GetValue(MineBurnChipVisibilityProperty);
        set => SetValue(MineBurnChipVisibilityProperty, value);
    }

    public static readonly DependencyProperty IncomingBurnChipVisibilityProperty =
        DependencyProperty.Register(
            nameof(IncomingBurnChipVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility IncomingBurnChipVisibility
    {
        get => (Visibility)GetValue(IncomingBurnChipVisibilityProperty);
        set => SetValue(IncomingBurnChipVisibilityProperty, value);
    }

    public static readonly DependencyProperty SystemMessageVisibilityProperty =
        DependencyProperty.Register(
            nameof(SystemMessageVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility SystemMessageVisibility
    {
        get => (Visibility)GetValue(SystemMessageVisibilityProperty);
        set => SetValue(SystemMessageVisibilityProperty, value);
    }

    public static readonly DependencyProperty SenderNameTextProperty =
        DependencyProperty.Register(
            nameof(SenderNameText),
            typeof(string),
            typeof(MessageBubbleControl),
            new PropertyMetadata(string.Empty));

    public string SenderNameText
    {
        get => (string)GetValue(SenderNameTextProperty);
        set => SetValue(SenderNameTextProperty, value);
    }

    public static readonly DependencyProperty BubbleMaxWidthProperty =
        DependencyProperty.Register(
            nameof(BubbleMaxWidth),
            typeof(double),
            typeof(MessageBubbleControl),
            new PropertyMetadata(360.0));

    /// <summary>
    /// Default 360. It is shared by the bubble border, the sender name and the attachment failure
    /// notice.
    /// </summary>
    public double BubbleMaxWidth
    {
        get => (double)GetValue(BubbleMaxWidthProperty);
        set => SetValue(BubbleMaxWidthProperty, value);
    }

    public static readonly DependencyProperty SenderNameVisibilityProperty =
        DependencyProperty.Register(
            nameof(SenderNameVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility SenderNameVisibility
    {
        get => (Visibility)GetValue(SenderNameVisibilityProperty);
        set => SetValue(SenderNameVisibilityProperty, value);
    }

    public static readonly DependencyProperty AttachmentFailureNoticeVisibilityProperty =
        DependencyProperty.Register(
            nameof(AttachmentFailureNoticeVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility AttachmentFailureNoticeVisibility
    {
        get => (Visibility)GetValue(AttachmentFailureNoticeVisibilityProperty);
        set => SetValue(AttachmentFailureNoticeVisibilityProperty, value);
    }

    public static readonly DependencyProperty BubblePaddingProperty =
        DependencyProperty.Register(
            nameof(BubblePadding),
            typeof(Thickness),
            typeof(MessageBubbleControl),
            new PropertyMetadata(new Thickness(12, 8, 12, 8)));

    /// <summary>
    /// Default 12 left and right, 8 top and bottom, inside the bubble border.
    /// </summary>
    public Thickness BubblePadding
    {
        get => (Thickness)GetValue(BubblePaddingProperty);
        set => SetValue(BubblePaddingProperty, value);
    }

    public static readonly DependencyProperty BubbleBackgroundProperty =
        DependencyProperty.Register(
            nameof(BubbleBackground),
            typeof(Brush),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public Brush? BubbleBackground
    {
        get => (Brush?)GetValue(BubbleBackgroundProperty);
        set => SetValue(BubbleBackgroundProperty, value);
    }

    public static readonly DependencyProperty BubbleBorderBrushProperty =
        DependencyProperty.Register(
            nameof(BubbleBorderBrush),
            typeof(Brush),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public Brush? BubbleBorderBrush
    {
        get => (Brush?)GetValue(BubbleBorderBrushProperty);
        set => SetValue(BubbleBorderBrushProperty, value);
    }

    public static readonly DependencyProperty BubbleBorderThicknessProperty =
        DependencyProperty.Register(
            nameof(BubbleBorderThickness),
            typeof(Thickness),
            typeof(MessageBubbleControl),
            new PropertyMetadata(new Thickness(1)));

    public Thickness BubbleBorderThickness
    {
        get => (Thickness)GetValue(BubbleBorderThicknessProperty);
        set => SetValue(BubbleBorderThicknessProperty, value);
    }

    public static readonly DependencyProperty BubbleCornerRadiusProperty =
        DependencyProperty.Register(
            nameof(BubbleCornerRadius),
            typeof(CornerRadius),
            typeof(MessageBubbleControl),
            new PropertyMetadata(new CornerRadius(18)));

    /// <summary>
    /// Default radius 18 on all four corners.
    /// </summary>
    public CornerRadius BubbleCornerRadius
    {
        get => (CornerRadius)GetValue(BubbleCornerRadiusProperty);
        set => SetValue(BubbleCornerRadiusProperty, value);
    }

    public static readonly DependencyProperty ImagePreviewWidthProperty =
        DependencyProperty.Register(
            nameof(ImagePreviewWidth),
            typeof(double),
            typeof(MessageBubbleControl),
            new PropertyMetadata(258.0));

    /// <summary>
    /// Default 258, the same as the MediaMaxWidth default. ImagePreviewHeight and VideoHeight both
    /// default to 180.
    /// </summary>
    public double ImagePreviewWidth
    {
        get => (double)GetValue(ImagePreviewWidthProperty);
        set => SetValue(ImagePreviewWidthProperty, value);
    }

    public static readonly DependencyProperty ImagePreviewHeightProperty =
        DependencyProperty.Register(
            nameof(ImagePreviewHeight),
            typeof(double),
            typeof(MessageBubbleControl),
            new PropertyMetadata(180.0));

    public double ImagePreviewHeight
    {
        get => (double)GetValue(ImagePreviewHeightProperty);
        set => SetValue(ImagePreviewHeightProperty, value);
    }

    public static readonly DependencyProperty MediaMaxWidthProperty =
        DependencyProperty.Register(
            nameof(MediaMaxWidth),
            typeof(double),
            typeof(MessageBubbleControl),
            new PropertyMetadata(258.0));

    public double MediaMaxWidth
    {
        get => (double)GetValue(MediaMaxWidthProperty);
        set => SetValue(MediaMaxWidthProperty, value);
    }

    public static readonly DependencyProperty VideoHeightProperty =
        DependencyProperty.Register(
            nameof(VideoHeight),
            typeof(double),
            typeof(MessageBubbleControl),
            new PropertyMetadata(180.0));

    public double VideoHeight
    {
        get => (double)GetValue(VideoHeightProperty);
        set => SetValue(VideoHeightProperty, value);
    }

    public static readonly DependencyProperty VoiceBubbleWidthProperty =
        DependencyProperty.Register(
            nameof(VoiceBubbleWidth),
            typeof(double),
            typeof(MessageBubbleControl),
            new PropertyMetadata(220.0));

    /// <summary>
    /// Voice and file bubbles both default to 220 wide. The call bubble defaults to 244.
    /// </summary>
    public double VoiceBubbleWidth
    {
        get => (double)GetValue(VoiceBubbleWidthProperty);
        set => SetValue(VoiceBubbleWidthProperty, value);
    }

    public static readonly DependencyProperty VoiceBubbleBackgroundProperty =
        DependencyProperty.Register(
            nameof(VoiceBubbleBackground),
            typeof(Brush),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public Brush? VoiceBubbleBackground
    {
        get => (Brush?)GetValue(VoiceBubbleBackgroundProperty);
        set => SetValue(VoiceBubbleBackgroundProperty, value);
    }

    public static readonly DependencyProperty FileBubbleWidthProperty =
        DependencyProperty.Register(
            nameof(FileBubbleWidth),
            typeof(double),
            typeof(MessageBubbleControl),
            new PropertyMetadata(220.0));

    public double FileBubbleWidth
    {
        get => (double)GetValue(FileBubbleWidthProperty);
        set => SetValue(FileBubbleWidthProperty, value);
    }

    public static readonly DependencyProperty FileCardBackgroundProperty =
        DependencyProperty.Register(
            nameof(FileCardBackground),
            typeof(Brush),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public Brush? FileCardBackground
    {
        get => (Brush?)GetValue(FileCardBackgroundProperty);
        set => SetValue(FileCardBackgroundProperty, value);
    }

    public static readonly DependencyProperty FileIconBackgroundProperty =
        DependencyProperty.Register(
            nameof(FileIconBackground),
            typeof(Brush),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public Brush? FileIconBackground
    {
        get => (Brush?)GetValue(FileIconBackgroundProperty);
        set => SetValue(FileIconBackgroundProperty, value);
    }

    public static readonly DependencyProperty FileActionForegroundProperty =
        DependencyProperty.Register(
            nameof(FileActionForeground),
            typeof(Brush),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public Brush? FileActionForeground
    {
        get => (Brush?)GetValue(FileActionForegroundProperty);
        set => SetValue(FileActionForegroundProperty, value);
    }

    public static readonly DependencyProperty AttachmentActionToolTipProperty =
        DependencyProperty.Register(
            nameof(AttachmentActionToolTip),
            typeof(string),
            typeof(MessageBubbleControl),
            new PropertyMetadata(string.Empty));

    public string AttachmentActionToolTip
    {
        get => (string)GetValue(AttachmentActionToolTipProperty);
        set => SetValue(AttachmentActionToolTipProperty, value);
    }

    public static readonly DependencyProperty InlineMetaVisibilityProperty =
        DependencyProperty.Register(
            nameof(InlineMetaVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility InlineMetaVisibility
    {
        get => (Visibility)GetValue(InlineMetaVisibilityProperty);
        set => SetValue(InlineMetaVisibilityProperty, value);
    }

    public static readonly DependencyProperty MineStatusVisibilityProperty =
        DependencyProperty.Register(
            nameof(MineStatusVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility MineStatusVisibility
    {
        get => (Visibility)GetValue(MineStatusVisibilityProperty);
        set => SetValue(MineStatusVisibilityProperty, value);
    }

    public static readonly DependencyProperty AttachmentActionGlyphProperty =
        DependencyProperty.Register(
            nameof(AttachmentActionGlyph),
            typeof(string),
            typeof(MessageBubbleControl),
            new PropertyMetadata(string.Empty));

    public string AttachmentActionGlyph
    {
        get => (string)GetValue(AttachmentActionGlyphProperty);
        set => SetValue(AttachmentActionGlyphProperty, value);
    }

    public static readonly DependencyProperty AttachmentProgressValueProperty =
        DependencyProperty.Register(
            nameof(AttachmentProgressValue),
            typeof(double),
            typeof(MessageBubbleControl),
            new PropertyMetadata(0.0));

    public double AttachmentProgressValue
    {
        get => (double)GetValue(AttachmentProgressValueProperty);
        set => SetValue(AttachmentProgressValueProperty, value);
    }

    public static readonly DependencyProperty AttachmentProgressVisibilityProperty =
        DependencyProperty.Register(
            nameof(AttachmentProgressVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility AttachmentProgressVisibility
    {
        get => (Visibility)GetValue(AttachmentProgressVisibilityProperty);
        set => SetValue(AttachmentProgressVisibilityProperty, value);
    }

    public static readonly DependencyProperty FileDetailForegroundProperty =
        DependencyProperty.Register(
            nameof(FileDetailForeground),
            typeof(Brush),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public Brush? FileDetailForeground
    {
        get => (Brush?)GetValue(FileDetailForegroundProperty);
        set => SetValue(FileDetailForegroundProperty, value);
    }

    public static readonly DependencyProperty FileDetailTextProperty =
        DependencyProperty.Register(
            nameof(FileDetailText),
            typeof(string),
            typeof(MessageBubbleControl),
            new PropertyMetadata(string.Empty));

    public string FileDetailText
    {
        get => (string)GetValue(FileDetailTextProperty);
        set => SetValue(FileDetailTextProperty, value);
    }

    public static readonly DependencyProperty VoiceActionToolTipProperty =
        DependencyProperty.Register(
            nameof(VoiceActionToolTip),
            typeof(string),
            typeof(MessageBubbleControl),
            new PropertyMetadata(string.Empty));

    public string VoiceActionToolTip
    {
        get => (string)GetValue(VoiceActionToolTipProperty);
        set => SetValue(VoiceActionToolTipProperty, value);
    }

    public static readonly DependencyProperty VoiceActionGlyphProperty =
        DependencyProperty.Register(
            nameof(VoiceActionGlyph),
            typeof(string),
            typeof(MessageBubbleControl),
            new PropertyMetadata(string.Empty));

    public string VoiceActionGlyph
    {
        get => (string)GetValue(VoiceActionGlyphProperty);
        set => SetValue(VoiceActionGlyphProperty, value);
    }

    public static readonly DependencyProperty AttachmentActionForegroundProperty =
        DependencyProperty.Register(
            nameof(AttachmentActionForeground),
            typeof(Brush),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public Brush? AttachmentActionForeground
    {
        get => (Brush?)GetValue(AttachmentActionForegroundProperty);
        set => SetValue(AttachmentActionForegroundProperty, value);
    }

    public static readonly DependencyProperty VoiceWaveVisibilityProperty =
        DependencyProperty.Register(
            nameof(VoiceWaveVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility VoiceWaveVisibility
    {
        get => (Visibility)GetValue(VoiceWaveVisibilityProperty);
        set => SetValue(VoiceWaveVisibilityProperty, value);
    }

    public static readonly DependencyProperty VoiceStateVisibilityProperty =
        DependencyProperty.Register(
            nameof(VoiceStateVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility VoiceStateVisibility
    {
        get => (Visibility)GetValue(VoiceStateVisibilityProperty);
        set => SetValue(VoiceStateVisibilityProperty, value);
    }

    public static readonly DependencyProperty AttachmentStateForegroundProperty =
        DependencyProperty.Register(
            nameof(AttachmentStateForeground),
            typeof(Brush),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public Brush? AttachmentStateForeground
    {
        get => (Brush?)GetValue(AttachmentStateForegroundProperty);
        set => SetValue(AttachmentStateForegroundProperty, value);
    }

    public static readonly DependencyProperty VoiceStateTextProperty =
        DependencyProperty.Register(
            nameof(VoiceStateText),
            typeof(string),
            typeof(MessageBubbleControl),
            new PropertyMetadata(string.Empty));

    public string VoiceStateText
    {
        get => (string)GetValue(VoiceStateTextProperty);
        set => SetValue(VoiceStateTextProperty, value);
    }

    public static readonly DependencyProperty ImagePreviewToolTipProperty =
        DependencyProperty.Register(
            nameof(ImagePreviewToolTip),
            typeof(string),
            typeof(MessageBubbleControl),
            new PropertyMetadata(string.Empty));

    public string ImagePreviewToolTip
    {
        get => (string)GetValue(ImagePreviewToolTipProperty);
        set => SetValue(ImagePreviewToolTipProperty, value);
    }

    public static readonly DependencyProperty ImageUploadFailureVisibilityProperty =
        DependencyProperty.Register(
            nameof(ImageUploadFailureVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility ImageUploadFailureVisibility
    {
        get => (Visibility)GetValue(ImageUploadFailureVisibilityProperty);
        set => SetValue(ImageUploadFailureVisibilityProperty, value);
    }

    public static readonly DependencyProperty CallBubbleActionTipProperty =
        DependencyProperty.Register(
            nameof(CallBubbleActionTip),
            typeof(string),
            typeof(MessageBubbleControl),
            new PropertyMetadata(string.Empty));

    public string CallBubbleActionTip
    {
        get => (string)GetValue(CallBubbleActionTipProperty);
        set => SetValue(CallBubbleActionTipProperty, value);
    }

    public static readonly DependencyProperty CallBubbleVisibilityProperty =
        DependencyProperty.Register(
            nameof(CallBubbleVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    public Visibility CallBubbleVisibility
    {
        get => (Visibility)GetValue(CallBubbleVisibilityProperty);
        set => SetValue(CallBubbleVisibilityProperty, value);
    }

    public static readonly DependencyProperty LongTextToggleTextProperty =
        DependencyProperty.Register(
            nameof(LongTextToggleText),
            typeof(string),
            typeof(MessageBubbleControl),
            new PropertyMetadata(string.Empty));

    public string LongTextToggleText
    {
        get => (string)GetValue(LongTextToggleTextProperty);
        set => SetValue(LongTextToggleTextProperty, value);
    }

    public static readonly DependencyProperty ReplyQuoteBackgroundProperty =
        DependencyProperty.Register(
            nameof(ReplyQuoteBackground),
            typeof(Brush),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public Brush? ReplyQuoteBackground
    {
        get => (Brush?)GetValue(ReplyQuoteBackgroundProperty);
        set => SetValue(ReplyQuoteBackgroundProperty, value);
    }

    public static readonly DependencyProperty ReplyQuoteAccentBrushProperty =
        DependencyProperty.Register(
            nameof(ReplyQuoteAccentBrush),
            typeof(Brush),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public Brush? ReplyQuoteAccentBrush
    {
        get => (Brush?)GetValue(ReplyQuoteAccentBrushProperty);
        set => SetValue(ReplyQuoteAccentBrushProperty, value);
    }

    public static readonly DependencyProperty ReplyMaxWidthProperty =
        DependencyProperty.Register(
            nameof(ReplyMaxWidth),
            typeof(double),
            typeof(MessageBubbleControl),
            new PropertyMetadata(300.0));

    public double ReplyMaxWidth
    {
        get => (double)GetValue(ReplyMaxWidthProperty);
        set => SetValue(ReplyMaxWidthProperty, value);
    }

    // MARK: - Bindings

    private void InitializeMessageBindings()
    {
        // Wires each named part to this control's own properties or to paths under Message. It
        // reads the x:Name fields and this control's Resources, so it has to run after
        // InitializeComponent has filled both; before that the fields are null. Calling it again
        // replaces each binding rather than adding a second one.
        var boolToVisibility = LookupConverter("BoolToVisibilityConverter");

        // A path that starts with "Message." is walked from the Message property, so it
        // re-resolves whenever a different ChatMessage is assigned to the bubble.
        BindToControl(TimeSeparator, UIElement.VisibilityProperty, "Message.TimeSeparatorVisibility");

        // The parameter is the ChatMessage, not the control, so the handler needs no reference
        // back to this bubble. It is null while Message is unset.
        BindToControl(SelectionToggleButton, ButtonBase.CommandProperty, nameof(ToggleMessageSelectionCommand));
        BindToControl(SelectionToggleButton, ButtonBase.CommandParameterProperty, nameof(Message));

        BindToControl(SystemMessagePanel, UIElement.VisibilityProperty, nameof(SystemMessageVisibility));

        // Both avatars get the same sender fields, and only their Visibility properties decide
        // which one shows. The host has to set IncomingVisibility and MineVisibility so that the
        // intended side appears.
        BindSenderAvatar(IncomingAvatar);
        BindToControl(IncomingAvatar, UIElement.VisibilityProperty, nameof(IncomingVisibility));
        BindToControl(IncomingGuestAvatar, UIElement.VisibilityProperty, nameof(IncomingGuestAvatarVisibility));

        // The normal bubble row and SystemMessagePanel follow separate properties, so the host
        // switches between them by setting both.
        BindToControl(BubbleRow, UIElement.VisibilityProperty, nameof(NormalMessageVisibility));
        BindToControl(BubbleRow, FrameworkElement.MaxWidthProperty, nameof(BubbleRowMaxWidth));
        BindToControl(BubbleRow, FrameworkElement.MarginProperty, nameof(BubbleOuterMargin));
        // BubbleAlignment also drives BubbleColumn, BurnChipRow, SenderNameTextBlock and
        // BubbleContentStack. One value moves the whole bubble to one side; binding any of these
        // parts to another value would split the layout.
        BindToControl(BubbleRow, FrameworkElement.HorizontalAlignmentProperty, nameof(BubbleAlignment));

        BindSenderAvatar(MineAvatar);
        BindToControl(MineAvatar, UIElement.VisibilityProperty, nameof(MineVisibility));

        BindToControl(BubbleColumn, FrameworkElement.HorizontalAlignmentProperty, nameof(BubbleAlignment));
        BindToControl(MineBurnChip, UIElement.VisibilityProperty, nameof(MineBurnChipVisibility));
        BindToControl(BurnChipRow, FrameworkElement.HorizontalAlignmentProperty, nameof(BubbleAlignment));
        BindToControl(IncomingBurnChip, UIElement.VisibilityProperty, nameof(IncomingBurnChipVisibility));
        // The chip label and the inline label read the same BurnLabel, so the two always show the
        // same text.
        BindToControl(BurnChipLabel, TextBlock.TextProperty, "Message.BurnLabel");
        BindToControl(InlineBurnLabel, TextBlock.TextProperty, "Message.BurnLabel");

        BindToControl(SenderNameTextBlock, TextBlock.TextProperty, nameof(SenderNameText));
        // The sender name is capped at the bubble's own width, so a long name never runs wider
        // than the bubble beneath it.
        BindToControl(SenderNameTextBlock, FrameworkElement.MaxWidthProperty, nameof(BubbleMaxWidth));
        BindToControl(SenderNameTextBlock, UIElement.VisibilityProperty, nameof(SenderNameVisibility));
        BindToControl(SenderNameTextBlock, FrameworkElement.HorizontalAlignmentProperty, nameof(BubbleAlignment));

        BindToControl(BubbleContentStack, FrameworkElement.HorizontalAlignmentProperty, nameof(BubbleAlignment));

        // The failure notice shares BubbleMaxWidth with the bubble border, so the notice lines up
        // with the bubble edge.
        BindToControl(AttachmentFailureNotice, FrameworkElement.MaxWidthProperty, nameof(BubbleMaxWidth));
        BindToControl(AttachmentFailureNotice, UIElement.VisibilityProperty, nameof(AttachmentFailureNoticeVisibility));
        // The text and its tooltip use the same path, so the tooltip repeats the full notice.
        BindToControl(AttachmentFailureText, TextBlock.TextProperty, "Message.UploadFailureText");
        BindToControl(AttachmentFailureText, ToolTipService.ToolTipProperty, "Message.UploadFailureText");
        // RetryCommand is bound here and again on ImageRetryButton. Both pass Message, so one
        // handler serves the notice button and the image badge button.
        BindToControl(AttachmentRetryButton, ButtonBase.CommandProperty, nameof(RetryCommand));
        BindToControl(AttachmentRetryButton, ButtonBase.CommandParameterProperty, nameof(Message));

        // MaxWidth covers the border and the padding as well as the content. With the defaults,
        // 360 wide, a 1 px border and 12 px side padding, the content gets at most 360 - 2*1 -
        // 2*12 = 334.
        BindToControl(BubbleBorder, FrameworkElement.MaxWidthProperty, nameof(BubbleMaxWidth));
        BindToControl(BubbleBorder, Border.PaddingProperty, nameof(BubblePadding));
        BindToControl(BubbleBorder, Border.BackgroundProperty, nameof(BubbleBackground));
        BindToControl(BubbleBorder, Border.BorderBrushProperty, nameof(BubbleBorderBrush));
        BindToControl(BubbleBorder, Border.BorderThicknessProperty, nameof(BubbleBorderThickness));
        BindToControl(BubbleBorder, Border.CornerRadiusProperty, nameof(BubbleCornerRadius));

        // Reply and Delete get no visibility binding in this method, so nothing here hides them.
        // Every other menu item below follows a Message.Can* flag.
        BindMenuItem(ReplyMenuItem, nameof(ReplyMessageCommand));

        BindMenuItem(ForwardMenuItem, nameof(ForwardMessageCommand));
        BindToControl(ForwardMenuItem, UIElement.VisibilityProperty, "Message.CanForward", boolToVisibility);

        BindToControl(CopyTextMenuItem, UIElement.VisibilityProperty, "Message.CanCopyText", boolToVisibility);

        BindMenuItem(CopyImageMenuItem, nameof(CopyImageCommand));
        BindToControl(CopyImageMenuItem, UIElement.VisibilityProperty, "Message.CanCopyImage", boolToVisibility);

        BindMenuItem(OpenAttachmentMenuItem, nameof(OpenAttachmentCommand));
        // Open, Redownload and Show-in-folder all follow CanUseAttachmentMenu, so they appear and
        // disappear together. Save follows its own CanSaveAttachment flag and can differ from the
        // other three.
        BindToControl(OpenAttachmentMenuItem, UIElement.VisibilityProperty, "Message.CanUseAttachmentMenu", boolToVisibility);

        BindMenuItem(SaveAttachmentMenuItem, nameof(SaveAttachmentCommand));
        BindToControl(SaveAttachmentMenuItem, UIElement.VisibilityProperty, "Message.CanSaveAttachment", boolToVisibility);

        BindMenuItem(RedownloadAttachmentMenuItem, nameof(RedownloadAttachmentCommand));
        BindToControl(RedownloadAttachmentMenuItem, UIElement.VisibilityProperty, "Message.CanUseAttachmentMenu", boolToVisibility);

        BindMenuItem(ShowAttachmentInFolderMenuItem, nameof(ShowAttachmentInFolderCommand));
        BindToControl(ShowAttachmentInFolderMenuItem, UIElement.VisibilityProperty, "Message.CanUseAttachmentMenu", boolToVisibility);

        BindMenuItem(RecallMenuItem, nameof(RecallMessageCommand));
        BindToControl(RecallMenuItem, UIElement.VisibilityProperty, "Message.CanRecall", boolToVisibility);

        BindMenuItem(DeleteMenuItem, nameof(DeleteMessageCommand));

        BindMenuItem(SelectMenuItem, nameof(EnterMessageSelectionCommand));
        BindToControl(SelectMenuItem, UIElement.VisibilityProperty, "Message.CanSelect", boolToVisibility);

        // TextMaxWidth is shared by the quote, the message text and LongTextContainer, so the
        // three stay capped at the same width.
        BindToControl(ReplyQuote, FrameworkElement.MaxWidthProperty, nameof(TextMaxWidth));
        // This gives the quote its accessible name from ReplyPreview. Screen readers can then
        // announce what the quote refers to, even though it is only a visual block.
        BindToControl(ReplyQuote, AutomationProperties.NameProperty, "Message.ReplyPreview");
        BindToControl(ReplyQuote, UIElement.VisibilityProperty, "Message.HasReply", boolToVisibility);

        BindToControl(MessageTextBlock, FrameworkElement.MaxWidthProperty, nameof(TextMaxWidth));
        // MaxLines comes from the host, with a default of 120. InlineTextVisibility decides
        // whether this block shows at all.
        BindToControl(MessageTextBlock, TextBlock.MaxLinesProperty, nameof(MessageTextMaxLines));
        BindToControl(MessageTextBlock, UIElement.VisibilityProperty, nameof(InlineTextVisibility));

        BindToControl(LongTextContainer, FrameworkElement.MaxWidthProperty, nameof(TextMaxWidth));

        BindToControl(ImageUploadFailureBadge, ToolTipService.ToolTipProperty, "Message.UploadFailureText");
        BindToControl(ImageRetryButton, ButtonBase.CommandProperty, nameof(RetryCommand));
        BindToControl(ImageRetryButton, ButtonBase.CommandParameterProperty, nameof(Message));
    }

    private void BindSenderAvatar(AvatarView avatar)
    {
        // One helper binds both avatars, so the incoming and the own avatar can never drift apart
        // in which sender fields they read.
        BindToControl(avatar, AvatarView.DisplayNameProperty, "Message.SenderLabel");
        BindToControl(avatar, AvatarView.InitialsProperty, "Message.SenderInitial");
        BindToControl(avatar, AvatarView.ColorKeyProperty, "Message.SenderAvatarColorKey");
        BindToControl(avatar, AvatarView.ProfilePictureProperty, "Message.SenderAvatarImage");
    }

    private void BindMenuItem(MenuFlyoutItem item, string commandPath)
    {
        // Every menu item passes Message as its parameter. Commands therefore receive the
        // ChatMessage being shown, or null while none is set. An item whose command property is
        // still null runs nothing when invoked.
        BindToControl(item, MenuFlyoutItem.CommandProperty, commandPath);
        BindToControl(item, MenuFlyoutItem.CommandParameterProperty, nameof(Message));
    }

    private void BindToControl(DependencyObject target, DependencyProperty property, string path, IValueConverter? converter = null)
    {
        // Source is this control, so the binding ignores whatever DataContext the target part
        // inherits. OneWay means the parts never write back into these properties. A null
        // converter passes the value through unchanged.
        BindingOperations.SetBinding(target, property, new Binding
        {
            Source = this,
            Path = new PropertyPath(path),
            Mode = BindingMode.OneWay,
            Converter = converter
        });
    }

    private IValueConverter? LookupConverter(string key)
    {
        // The control's own Resources are checked first, so a local entry under the same key
        // shadows the app-wide one. A local entry that is not an IValueConverter falls through to
        // the application resources.
        if (Resources.TryGetValue(key, out var local) && local is IValueConverter converter)
        {
            return converter;
        }

        // Returns null when neither dictionary holds a converter under this key.
        return Application.Current.Resources.TryGetValue(key, out var shared) ? shared as IValueConverter : null;
    }
}
