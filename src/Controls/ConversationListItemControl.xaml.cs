/*
 * Renders one conversation row and keeps it in step with its ConversationItem by re-running the
 * compiled bindings (Bindings.Update) in three cases: the Conversation property changes, the
 * control loads, or the item raises PropertyChanged for one of the listed properties. A single
 * field tracks the item whose event is subscribed. That subscription moves when the item is
 * replaced, is dropped on Unloaded and is restored on Loaded. Row width picks one of two layouts,
 * and every refresh path ends in UpdateBadges so the badge visibilities match the current layout
 * and item.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.Models;

namespace DraviNia.Controls;

public sealed partial class ConversationListItemControl : UserControl
{
    public static readonly DependencyProperty ConversationProperty =
        DependencyProperty.Register(nameof(Conversation), typeof(ConversationItem), typeof(ConversationListItemControl), new PropertyMetadata(null, OnConversationChanged));

    /// <summary>
    /// The only item whose PropertyChanged this control is subscribed to. Keeping it lets the
    /// handler be removed from the old item before a new one is attached.
    /// </summary>
    private ConversationItem? _observedConversation;
    /// <summary>
    /// Last applied layout mode. It starts false, so a first call with a width of 150 or more skips
    /// the wide branch, leaves element sizes as they are and only refreshes badges.
    /// </summary>
    private bool _isCompact;

    public ConversationListItemControl()
    {
        InitializeComponent();
        Loaded += ConversationListItemControl_Loaded;
        Unloaded += ConversationListItemControl_Unloaded;
    }

    public ConversationItem? Conversation
    {
        get => (ConversationItem?)GetValue(ConversationProperty);
        set => SetValue(ConversationProperty, value);
    }

    /// <summary>
    /// Re-subscribes to the new item, refreshes bindings and reapplies layout using ActualWidth.
    /// Before the first layout pass ActualWidth is 0, which is below 150, so the compact layout is
    /// applied until ItemRoot_SizeChanged reports the real width.
    /// </summary>
    private static void OnConversationChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        var control = (ConversationListItemControl)dependencyObject;
        control.ObserveConversation(args.NewValue as ConversationItem);
        control.Bindings.Update();
        control.UpdateCompactState(control.ActualWidth);
    }

    private void ObserveConversation(ConversationItem? conversation)
    {
        // A repeated assignment of the same item returns here, so the handler is never attached
        // twice.
        if (ReferenceEquals(_observedConversation, conversation))
        {
            return;
        }

        if (_observedConversation is not null)
        {
            _observedConversation.PropertyChanged -= Conversation_PropertyChanged;
        }

        _observedConversation = conversation;

        if (_observedConversation is not null)
        {
            _observedConversation.PropertyChanged += Conversation_PropertyChanged;
        }
    }

    private void Conversation_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these property names trigger a refresh. Any other name, and a null PropertyName
        // (which fails every constant pattern), is ignored.
        if (e.PropertyName is nameof(ConversationItem.IsMuted) or
            nameof(ConversationItem.Initial) or
            nameof(ConversationItem.Name) or
            nameof(ConversationItem.DisplayName) or
            nameof(ConversationItem.AvatarImage) or
            nameof(ConversationItem.LastMessage) or
            nameof(ConversationItem.PreviewText) or
            nameof(ConversationItem.KindLabel) or
            nameof(ConversationItem.UpdatedAt) or
            nameof(ConversationItem.KindBadgeVisibility) or
            nameof(ConversationItem.KindBadgeBackground) or
            nameof(ConversationItem.KindBadgeForeground) or
            nameof(ConversationItem.NormalAvatarVisibility) or
            nameof(ConversationItem.SpecialAvatarVisibility) or
            nameof(ConversationItem.SpecialAvatarBackground) or
            nameof(ConversationItem.SpecialAvatarForeground) or
            nameof(ConversationItem.GroupPreviewSenderLabel) or
            nameof(ConversationItem.SpecialAvatarText) or
            nameof(ConversationItem.IsLastMessageMine) or
            nameof(ConversationItem.LastMessageStatus) or
            nameof(ConversationItem.ListPreviewText) or
            nameof(ConversationItem.GroupPreviewSenderVisibility) or
            nameof(ConversationItem.LastMessageSenderName) or
            nameof(ConversationItem.UnreadBadgeBackground) or
            nameof(ConversationItem.UnreadBadgeForeground) or
            nameof(ConversationItem.UnreadBadgeVisibility) or
            nameof(ConversationItem.MuteIconVisibility) or
            nameof(ConversationItem.PinBadgeVisibility) or
            nameof(ConversationItem.UnreadBadgeValue) or
            nameof(ConversationItem.Unread) or
            nameof(ConversationItem.IsPinned))
        {
            Bindings.Update();
            UpdateCompactState(ActualWidth);
        }
    }

    private void ConversationListItemControl_Unloaded(object sender, RoutedEventArgs e)
    {
        // Detaching on unload removes this control's delegate from the item's event. Loaded
        // attaches it again, since the Conversation value itself is kept.
        ObserveConversation(null);
    }

    private void ConversationListItemControl_Loaded(object sender, RoutedEventArgs e)
    {
        ObserveConversation(Conversation);
        Bindings.Update();
        UpdateCompactState(ActualWidth);
    }

    private void ItemRoot_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateCompactState(e.NewSize.Width);
    }

    private void UpdateCompactState(double width)
    {
        // A width of 120 gives compact. A width of exactly 150 gives wide.
        var isCompact = width < 150;
        if (isCompact == _isCompact)
        {
            // The mode is unchanged, so the element sizes are left as they are, but the item may
            // have changed, so badges still refresh.
            UpdateBadges();
            return;
        }

        _isCompact = isCompact;

        if (isCompact)
        {
            ItemRoot.Padding = new Thickness(0);
            ItemRoot.MinHeight = 56;
            // The star avatar column and zero-width details column give the whole row to the
            // avatar. A NaN host width lets it stretch instead of staying at 48.
            AvatarColumn.Width = new GridLength(1, GridUnitType.Star);
            DetailsColumn.Width = new GridLength(0);
            AvatarHost.Width = double.NaN;
            AvatarHost.Height = 48;
            AvatarHost.HorizontalAlignment = HorizontalAlignment.Stretch;
            AvatarBadgeFrame.Width = 48;
            AvatarBadgeFrame.Height = 48;
            AvatarPicture.Width = 42;
            AvatarPicture.Height = 42;
            SpecialAvatar.Width = 42;
            SpecialAvatar.Height = 42;
            SpecialAvatar.CornerRadius = new CornerRadius(21);
            // This assignment is repeated by UpdateBadges, which runs at the end of this method
            // either way.
            CompactMuteBadge.Visibility = Conversation?.MuteIconVisibility
                ?? Visibility.Collapsed;
            DetailsStack.Visibility = Visibility.Collapsed;
        }
        else
        {
            ItemRoot.Padding = new Thickness(8);
            ItemRoot.MinHeight = 64;
            AvatarColumn.Width = new GridLength(56);
            DetailsColumn.Width = new GridLength(1, GridUnitType.Star);
            AvatarHost.Width = 48;
            AvatarHost.Height = 48;
            AvatarHost.HorizontalAlignment = HorizontalAlignment.Left;
            AvatarBadgeFrame.Width = 48;
            AvatarBadgeFrame.Height = 48;
            AvatarPicture.Width = 44;
            AvatarPicture.Height = 44;
            SpecialAvatar.Width = 44;
            SpecialAvatar.Height = 44;
            SpecialAvatar.CornerRadius = new CornerRadius(22);
            CompactMuteBadge.Visibility = Visibility.Collapsed;
            DetailsStack.Visibility = Visibility.Visible;
        }

        UpdateBadges();
    }

    private void UpdateBadges()
    {
        PinBadge.Visibility = Conversation?.PinBadgeVisibility ?? Visibility.Collapsed;
        // PinBadge follows the item in both modes, while the compact pin and mute markers show
        // only in compact mode.
        CompactPinMarker.Visibility = _isCompact
            ? Conversation?.PinBadgeVisibility ?? Visibility.Collapsed
            : Visibility.Collapsed;
        CompactMuteBadge.Visibility = _isCompact
            ? Conversation?.MuteIconVisibility ?? Visibility.Collapsed
            : Visibility.Collapsed;
        // With no Conversation, null > 0 evaluates to false, so the unread badge stays collapsed.
        CompactUnreadBadge.Visibility = _isCompact && Conversation?.Unread > 0
            ? Visibility.Visible
            : Visibility.Collapsed;
    }
}
