/*
 * Defines the bindable surface of a chat message bubble and wires its named child elements to it.
 * Dependency properties hold the shown ChatMessage, a set of host-supplied commands, conversation
 * flags and layout values. Message, the three conversation flags and MentionMembers register
 * change callbacks, so setting them triggers more work beyond the bindings.
 * InitializeMessageBindings binds the child elements one way to this control itself, either to its
 * own properties or to paths beneath Message. Menu items and buttons receive the current Message
 * as their command parameter, so each command acts on the message this bubble is showing.
 */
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
using DraviNia.Services;
using System.Windows.Input;
using Windows.ApplicationModel.DataTransfer;

namespace DraviNia.Controls;

public sealed partial class MessageBubbleControl : UserControl
{
    // MARK: - Dependency Properties

    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(
            nameof(Message),
            typeof(ChatMessage),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null, OnMessageChanged));

    /// <summary>
    /// The message this bubble shows; setting it runs OnMessageChanged. Every binding path that
    /// starts with "Message." is read through this property, so assigning a new message makes all
    /// of those paths resolve again against it. With the default null, those paths resolve to no
    /// value.
    /// </summary>
    public ChatMessage? Message
    {
        // The cast is to a nullable type because the registered default is null.
        get => (ChatMessage?)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    /// <summary>
    /// Like the other command properties below, it defaults to null and is only read through the
    /// bindings set up in InitializeMessageBindings.
    /// </summary>
    public static readonly DependencyProperty ReplyMessageCommandProperty =
        DependencyProperty.Register(
            nameof(ReplyMessageCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    /// <summary>
    /// ReplyMenuItem binds to this command with Message as its parameter. No visibility binding is
    /// set for that item here.
    /// </summary>
    public ICommand? ReplyMessageCommand
    {
        get => (ICommand?)GetValue(ReplyMessageCommandProperty);
        set => SetValue(ReplyMessageCommandProperty, value);
    }

    /// <summary>
    /// ForwardMenuItem runs this command and is hidden when Message.CanForward is false.
    /// </summary>
    public static readonly DependencyProperty ForwardMessageCommandProperty =
        DependencyProperty.Register(
            nameof(ForwardMessageCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    /// <summary>
    /// The command receives the current Message as its parameter through BindMenuItem.
    /// </summary>
    public ICommand? ForwardMessageCommand
    {
        get => (ICommand?)GetValue(ForwardMessageCommandProperty);
        set => SetValue(ForwardMessageCommandProperty, value);
    }

    /// <summary>
    /// CopyImageMenuItem runs this command and shows only when Message.CanCopyImage is true.
    /// </summary>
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

    /// <summary>
    /// OpenAttachmentMenuItem runs this command. Its visibility follows
    /// Message.CanUseAttachmentMenu, the same flag used by the redownload and show-in-folder items.
    /// </summary>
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

    /// <summary>
    /// SaveAttachmentMenuItem runs this command and follows its own flag,
    /// Message.CanSaveAttachment, not the shared attachment-menu flag.
    /// </summary>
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

    /// <summary>
    /// Two separate buttons bind to this one command, AttachmentRetryButton and ImageRetryButton.
    /// Both pass Message, so a retry from either targets the same message.
    /// </summary>
    public static readonly DependencyProperty RetryCommandProperty =
        DependencyProperty.Register(
            nameof(RetryCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    /// <summary>
    /// Changing this value rebinds both retry buttons at once.
    /// </summary>
    public ICommand? RetryCommand
    {
        get => (ICommand?)GetValue(RetryCommandProperty);
        set => SetValue(RetryCommandProperty, value);
    }

    /// <summary>
    /// RedownloadAttachmentMenuItem runs this command, gated by Message.CanUseAttachmentMenu.
    /// </summary>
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

    /// <summary>
    /// ShowAttachmentInFolderMenuItem runs this command, gated by Message.CanUseAttachmentMenu.
    /// </summary>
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

    /// <summary>
    /// RecallMenuItem runs this command and shows only when Message.CanRecall is true.
    /// </summary>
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

    /// <summary>
    /// DeleteMenuItem runs this command. No visibility binding is set for it here, so the bindings
    /// never hide it.
    /// </summary>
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

    /// <summary>
    /// SelectMenuItem runs this command to start selection. It is hidden when Message.CanSelect is
    /// false.
    /// </summary>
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

    /// <summary>
    /// This command is bound to SelectionToggleButton, not to a menu item, and it receives Message
    /// as its parameter.
    /// </summary>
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

    public static readonly DependencyProperty CopyMessageCommandProperty =
        DependencyProperty.Register(
            nameof(CopyMessageCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? CopyMessageCommand
    {
        get => (ICommand?)GetValue(CopyMessageCommandProperty);
        set => SetValue(CopyMessageCommandProperty, value);
    }

    public static readonly DependencyProperty CopyAttachmentCommandProperty =
        DependencyProperty.Register(
            nameof(CopyAttachmentCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? CopyAttachmentCommand
    {
        get => (ICommand?)GetValue(CopyAttachmentCommandProperty);
        set => SetValue(CopyAttachmentCommandProperty, value);
    }

    public static readonly DependencyProperty StartAudioCallCommandProperty =
        DependencyProperty.Register(
            nameof(StartAudioCallCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? StartAudioCallCommand
    {
        get => (ICommand?)GetValue(StartAudioCallCommandProperty);
        set => SetValue(StartAudioCallCommandProperty, value);
    }

    public static readonly DependencyProperty StartVideoCallCommandProperty =
        DependencyProperty.Register(
            nameof(StartVideoCallCommand),
            typeof(ICommand),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null));

    public ICommand? StartVideoCallCommand
    {
        get => (ICommand?)GetValue(StartVideoCallCommandProperty);
        set => SetValue(StartVideoCallCommandProperty, value);
    }

    // MARK: - Conversation Dependency Properties

    public static readonly DependencyProperty IsGroupConversationProperty =
        DependencyProperty.Register(
            nameof(IsGroupConversation),
            typeof(bool),
            typeof(MessageBubbleControl),
            new PropertyMetadata(false, OnHostPropertyChanged));

    /// <summary>
    /// Defaults to false. A change runs OnHostPropertyChanged, the same callback used by
    /// IsGuestConversation and IsSelectionMode, so any of these three flags leads into one handler.
    /// </summary>
    public bool IsGroupConversation
    {
        get => (bool)GetValue(IsGroupConversationProperty);
        set => SetValue(IsGroupConversationProperty, value);
    }

    public static readonly DependencyProperty IsGuestConversationProperty =
        DependencyProperty.Register(
            nameof(IsGuestConversation),
            typeof(bool),
            typeof(MessageBubbleControl),
            new PropertyMetadata(false, OnHostPropertyChanged));

    /// <summary>
    /// Defaults to false and shares OnHostPropertyChanged with the other two conversation flags.
    /// </summary>
    public bool IsGuestConversation
    {
        get => (bool)GetValue(IsGuestConversationProperty);
        set => SetValue(IsGuestConversationProperty, value);
    }

    public static readonly DependencyProperty IsSelectionModeProperty =
        DependencyProperty.Register(
            nameof(IsSelectionMode),
            typeof(bool),
            typeof(MessageBubbleControl),
            new PropertyMetadata(false, OnHostPropertyChanged));

    /// <summary>
    /// Defaults to false and shares OnHostPropertyChanged with the other two conversation flags.
    /// </summary>
    public bool IsSelectionMode
    {
        get => (bool)GetValue(IsSelectionModeProperty);
        set => SetValue(IsSelectionModeProperty, value);
    }

    public static readonly DependencyProperty MentionMembersProperty =
        DependencyProperty.Register(
            nameof(MentionMembers),
            typeof(IReadOnlyList<GroupMemberItem>),
            typeof(MessageBubbleControl),
            new PropertyMetadata(null, OnMentionMembersChanged));

    /// <summary>
    /// Has its own callback, OnMentionMembersChanged, unlike the boolean flags. The value defaults
    /// to null, not to an empty list.
    /// </summary>
    public IReadOnlyList<GroupMemberItem>? MentionMembers
    {
        get => (IReadOnlyList<GroupMemberItem>?)GetValue(MentionMembersProperty);
        set => SetValue(MentionMembersProperty, value);
    }

    // MARK: - Layout Dependency Properties

    public static readonly DependencyProperty InlineTextVisibilityProperty =
        DependencyProperty.Register(
            nameof(InlineTextVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Bound to MessageText's Visibility. It defaults to Visible, so the text block shows until
    /// something sets this to Collapsed.
    /// </summary>
    public Visibility InlineTextVisibility
    {
        get => (Visibility)GetValue(InlineTextVisibilityProperty);
        set => SetValue(InlineTextVisibilityProperty, value);
    }

    public static readonly DependencyProperty BubbleAlignmentProperty =
        DependencyProperty.Register(
            nameof(BubbleAlignment),
            typeof(HorizontalAlignment),
            typeof(MessageBubbleControl),
            new PropertyMetadata(HorizontalAlignment.Left));

    /// <summary>
    /// One value drives HorizontalAlignment on five elements: BubbleRow, BubbleColumn, BurnChipRow,
    /// SenderNameTextBlock and BubbleContentStack. Changing it moves all of them together. The
    /// default is Left.
    /// </summary>
    public HorizontalAlignment BubbleAlignment
    {
        get => (HorizontalAlignment)GetValue(BubbleAlignmentProperty);
        set => SetValue(BubbleAlignmentProperty, value);
    }

    public static readonly DependencyProperty NormalMessageVisibilityProperty =
        DependencyProperty.Register(
            nameof(NormalMessageVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Visible));

    /// <summary>
    /// Defaults to Visible while SystemMessageVisibility defaults to Collapsed, so before any state
    /// is applied the normal bubble row shows and the system panel does not.
    /// </summary>
    public Visibility NormalMessageVisibility
    {
        get => (Visibility)GetValue(NormalMessageVisibilityProperty);
        set => SetValue(NormalMessageVisibilityProperty, value);
    }

    public static readonly DependencyProperty SystemMessageVisibilityProperty =
        DependencyProperty.Register(
            nameof(SystemMessageVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Bound to SystemMessagePanel's Visibility and defaults to Collapsed.
    /// </summary>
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

    /// <summary>
    /// Defaults to the empty string. Its display is controlled separately by SenderNameVisibility,
    /// so text can be set while the name stays hidden.
    /// </summary>
    public string SenderNameText
    {
        get => (string)GetValue(SenderNameTextProperty);
        set => SetValue(SenderNameTextProperty, value);
    }

    public static readonly DependencyProperty SenderNameVisibilityProperty =
        DependencyProperty.Register(
            nameof(SenderNameVisibility),
            typeof(Visibility),
            typeof(MessageBubbleControl),
            new PropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Defaults to Collapsed, so the sender name stays hidden until set.
    /// </summary>
    public Visibility SenderNameVisibility
    {
        get => (Visibility)GetValue(SenderNameVisibilityProperty);
        set => SetValue(SenderNameVisibilityProperty, value);
    }

    public static readonly DependencyProperty CallBubbleActionTipProperty =
        DependencyProperty.Register(
            nameof(CallBubbleActionTip),
            typeof(string),
            typeof(MessageBubbleControl),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// Defaults to the empty string, so the getter's string cast returns empty text rather than
    /// null.
    /// </summary>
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

    /// <summary>
    /// Defaults to Collapsed, so the call bubble stays hidden unless set.
    /// </summary>
    public Visibility CallBubbleVisibility
    {
        get => (Visibility)GetValue(CallBubbleVisibilityProperty);
        set => SetValue(CallBubbleVisibilityProperty, value);
    }

    // MARK: - Bindings

    private void InitializeMessageBindings()
    {
        // The converter is looked up once and reused for every bool-to-Visibility binding below.
        // If it cannot be found, the lookup returns null and those bindings run with no converter.
        var boolToVisibility = LookupConverter("BoolToVisibilityConverter");

        // TimeSeparator takes its visibility straight from the message rather than from a
        // control-level property.
        BindToControl(TimeSeparator, UIElement.VisibilityProperty, "Message.TimeSeparatorVisibility");

        // The toggle button's command and its parameter are bound separately. Replacing either
        // Message or the command updates the button.
        BindToControl(SelectionToggleButton, ButtonBase.CommandProperty, nameof(ToggleMessageSelectionCommand));
        BindToControl(SelectionToggleButton, ButtonBase.CommandParameterProperty, nameof(Message));

        // SystemMessagePanel uses a control-level visibility property rather than a Message path.
        BindToControl(SystemMessagePanel, UIElement.VisibilityProperty, nameof(SystemMessageVisibility));

        // Both avatars get the same sender fields, and only their Visibility properties decide
        // which one shows. IncomingVisibility and MineVisibility follow the message's IsMine, so
        // only the intended side appears.
        BindSenderAvatar(IncomingAvatar);
        // This binding, together with MineAvatar's binding below, decides which of the two avatars
        // appears.
        BindToControl(IncomingAvatar, UIElement.VisibilityProperty, nameof(IncomingVisibility));
        // IncomingGuestAvatar gets only a visibility binding here. Unlike the other two avatars,
        // it does not receive the sender fields.
        BindToControl(IncomingGuestAvatar, UIElement.VisibilityProperty, nameof(IncomingGuestAvatarVisibility));

        // The normal bubble row and SystemMessagePanel follow separate properties;
        // ApplyMessageState sets both, so exactly one of them shows.
        BindToControl(BubbleRow, UIElement.VisibilityProperty, nameof(NormalMessageVisibility));
        // BubbleRow uses BubbleRowMaxWidth, a separate property from the BubbleMaxWidth used for
        // the bubble itself and the sender name.
        BindToControl(BubbleRow, FrameworkElement.MaxWidthProperty, nameof(BubbleRowMaxWidth));
        BindToControl(BubbleRow, FrameworkElement.MarginProperty, nameof(BubbleOuterMargin));
        BindToControl(BubbleRow, FrameworkElement.HorizontalAlignmentProperty, nameof(BubbleAlignment));

        // MineAvatar gets the same four sender paths as IncomingAvatar.
        BindSenderAvatar(MineAvatar);
        BindToControl(MineAvatar, UIElement.VisibilityProperty, nameof(MineVisibility));

        BindToControl(BubbleColumn, FrameworkElement.HorizontalAlignmentProperty, nameof(BubbleAlignment));
        // The own-message and incoming burn chips each have their own visibility property, so each
        // side can be shown independently.
        BindToControl(MineBurnChip, UIElement.VisibilityProperty, nameof(MineBurnChipVisibility));
        BindToControl(BurnChipRow, FrameworkElement.HorizontalAlignmentProperty, nameof(BubbleAlignment));
        BindToControl(IncomingBurnChip, UIElement.VisibilityProperty, nameof(IncomingBurnChipVisibility));
        // BurnChipLabel and InlineBurnLabel both read Message.BurnLabel, so the two labels always
        // show the same text.
        BindToControl(BurnChipLabel, TextBlock.TextProperty, "Message.BurnLabel");
        BindToControl(InlineBurnLabel, TextBlock.TextProperty, "Message.BurnLabel");

        BindToControl(SenderNameTextBlock, TextBlock.TextProperty, nameof(SenderNameText));
        // The sender name is capped by BubbleMaxWidth, the same limit as Bubble, so the name is
        // never wider than the bubble.
        BindToControl(SenderNameTextBlock, FrameworkElement.MaxWidthProperty, nameof(BubbleMaxWidth));
        BindToControl(SenderNameTextBlock, UIElement.VisibilityProperty, nameof(SenderNameVisibility));
        BindToControl(SenderNameTextBlock, FrameworkElement.HorizontalAlignmentProperty, nameof(BubbleAlignment));

        BindToControl(BubbleContentStack, FrameworkElement.HorizontalAlignmentProperty, nameof(BubbleAlignment));

        // The failure notice shares BubbleMaxWidth with the bubble. Its text is bound twice, once
        // as content and once as a tooltip, so the full text can also be read on hover.
        BindToControl(UploadFailureNotice, FrameworkElement.MaxWidthProperty, nameof(BubbleMaxWidth));
        BindToControl(UploadFailureNotice, UIElement.VisibilityProperty, nameof(AttachmentFailureNoticeVisibility));
        BindToControl(AttachmentFailureText, TextBlock.TextProperty, "Message.UploadFailureText");
        BindToControl(AttachmentFailureText, ToolTipService.ToolTipProperty, "Message.UploadFailureText");
        // The retry button passes Message as its parameter, so RetryCommand knows which upload
        // failed.
        BindToControl(AttachmentRetryButton, ButtonBase.CommandProperty, nameof(RetryCommand));
        BindToControl(AttachmentRetryButton, ButtonBase.CommandParameterProperty, nameof(Message));

        // Every visual of Bubble comes from control-level properties: width, padding, background,
        // border brush, border thickness and corner radius.
        BindToControl(Bubble, FrameworkElement.MaxWidthProperty, nameof(BubbleMaxWidth));
        BindToControl(Bubble, Border.PaddingProperty, nameof(BubblePadding));
        BindToControl(Bubble, Border.BackgroundProperty, nameof(BubbleBackground));
        BindToControl(Bubble, Border.BorderBrushProperty, nameof(BubbleBorderBrush));
        BindToControl(Bubble, Border.BorderThicknessProperty, nameof(BubbleBorderThickness));
        BindToControl(Bubble, Border.CornerRadiusProperty, nameof(BubbleCornerRadius));

        // ReplyMenuItem gets only its command and parameter, with no visibility binding.
        BindMenuItem(ReplyMenuItem, nameof(ReplyMessageCommand));

        BindMenuItem(ForwardMenuItem, nameof(ForwardMessageCommand));
        BindToControl(ForwardMenuItem, UIElement.VisibilityProperty, "Message.CanForward", boolToVisibility);

        // CopyTextMenuItem gets only a visibility binding here, driven by Message.CanCopyText.
        BindToControl(CopyTextMenuItem, UIElement.VisibilityProperty, "Message.CanCopyText", boolToVisibility);

        BindMenuItem(CopyImageMenuItem, nameof(CopyImageCommand));
        BindToControl(CopyImageMenuItem, UIElement.VisibilityProperty, "Message.CanCopyImage", boolToVisibility);

        BindMenuItem(OpenAttachmentMenuItem, nameof(OpenAttachmentCommand));
        // Open, redownload and show-in-folder all follow Message.CanUseAttachmentMenu, so they
        // appear and disappear together.
        BindToControl(OpenAttachmentMenuItem, UIElement.VisibilityProperty, "Message.CanUseAttachmentMenu", boolToVisibility);

        BindMenuItem(SaveAttachmentMenuItem, nameof(SaveAttachmentCommand));
        BindToControl(SaveAttachmentMenuItem, UIElement.VisibilityProperty, "Message.CanSaveAttachment", boolToVisibility);

        BindMenuItem(RedownloadAttachmentMenuItem, nameof(RedownloadAttachmentCommand));
        BindToControl(RedownloadAttachmentMenuItem, UIElement.VisibilityProperty, "Message.CanUseAttachmentMenu", boolToVisibility);

        BindMenuItem(ShowAttachmentInFolderMenuItem, nameof(ShowAttachmentInFolderCommand));
        BindToControl(ShowAttachmentInFolderMenuItem, UIElement.VisibilityProperty, "Message.CanUseAttachmentMenu", boolToVisibility);

        BindMenuItem(RecallMenuItem, nameof(RecallMessageCommand));
        BindToControl(RecallMenuItem, UIElement.VisibilityProperty, "Message.CanRecall", boolToVisibility);

        // Delete gets no visibility binding, so the bindings never hide it.
        BindMenuItem(DeleteMenuItem, nameof(DeleteMessageCommand));

        BindMenuItem(SelectMenuItem, nameof(EnterMessageSelectionCommand));
        BindToControl(SelectMenuItem, UIElement.VisibilityProperty, "Message.CanSelect", boolToVisibility);

        // ReplyQuote shares TextMaxWidth with MessageText and LongTextContainer. Its accessible
        // name is the reply preview, and it shows only when Message.HasReply is true.
        BindToControl(ReplyQuote, FrameworkElement.MaxWidthProperty, nameof(TextMaxWidth));
        BindToControl(ReplyQuote, AutomationProperties.NameProperty, "Message.ReplyPreview");
        BindToControl(ReplyQuote, UIElement.VisibilityProperty, "Message.HasReply", boolToVisibility);

        BindToControl(MessageText, FrameworkElement.MaxWidthProperty, nameof(TextMaxWidth));
        // MaxLines folds long text to 12 lines until it is expanded (0 means no limit).
        // InlineTextVisibility decides whether this block shows at all.
        BindToControl(MessageText, TextBlock.MaxLinesProperty, nameof(MessageTextMaxLines));
        // This binding is separate from MaxLines, so hiding the text block and limiting its lines
        // are handled independently.
        BindToControl(MessageText, UIElement.VisibilityProperty, nameof(InlineTextVisibility));

        // LongTextContainer uses the same TextMaxWidth as MessageText, so the two are bounded to
        // the same width.
        BindToControl(LongTextContainer, FrameworkElement.MaxWidthProperty, nameof(TextMaxWidth));

        // On the image failure badge the failure text is shown only as a tooltip. The image retry
        // button binds to the same RetryCommand with Message as its parameter.
        BindToControl(ImageUploadFailureBadge, ToolTipService.ToolTipProperty, "Message.UploadFailureText");
        BindToControl(ImageRetryButton, ButtonBase.CommandProperty, nameof(RetryCommand));
        BindToControl(ImageRetryButton, ButtonBase.CommandParameterProperty, nameof(Message));
    }

    /// <summary>
    /// Binds an avatar's display name, initials, colour key and picture to the sender fields on
    /// Message. It is called for IncomingAvatar and MineAvatar so both always carry identical
    /// sender data.
    /// </summary>
    private void BindSenderAvatar(AvatarView avatar)
    {
        BindToControl(avatar, AvatarView.DisplayNameProperty, "Message.SenderLabel");
        BindToControl(avatar, AvatarView.InitialsProperty, "Message.SenderInitial");
        BindToControl(avatar, AvatarView.ColorKeyProperty, "Message.SenderAvatarColorKey");
        BindToControl(avatar, AvatarView.ProfilePictureProperty, "Message.SenderAvatarImage");
    }

    /// <summary>
    /// Binds a menu item's command to the named command property on this control and its parameter
    /// to Message. When the item runs, the command therefore receives the ChatMessage this bubble
    /// is currently showing.
    /// </summary>
    private void BindMenuItem(MenuFlyoutItem item, string commandPath)
    {
        BindToControl(item, MenuFlyoutItem.CommandProperty, commandPath);
        BindToControl(item, MenuFlyoutItem.CommandParameterProperty, nameof(Message));
    }

    /// <summary>
    /// Every binding uses this control as its Source rather than the DataContext, so the paths
    /// resolve against this control's own properties. The path may be dotted, as in
    /// "Message.BurnLabel". OneWay means the child elements never write back. The converter is
    /// optional and may be null.
    /// </summary>
    private void BindToControl(DependencyObject target, DependencyProperty property, string path, IValueConverter? converter = null)
    {
        BindingOperations.SetBinding(target, property, new Binding
        {
            Source = this,
            Path = new PropertyPath(path),
            Mode = BindingMode.OneWay,
            Converter = converter
        });
    }

    /// <summary>
    /// Searches this control's own Resources first and then the application's. If the local entry
    /// exists but is not an IValueConverter, the search still falls through to the application
    /// resources. Returns null when neither place holds a converter under the key.
    /// </summary>
    private IValueConverter? LookupConverter(string key)
    {
        if (Resources.TryGetValue(key, out var local) && local is IValueConverter converter)
        {
            return converter;
        }

        // A shared entry of the wrong type gives null through the "as" cast instead of throwing.
        return Application.Current.Resources.TryGetValue(key, out var shared) ? shared as IValueConverter : null;
    }
}
