/*
 * Wires the chat panel to its surroundings and turns message-list changes, conversation switches
 * and composer keys into scrolling, bubble updates and commands. On load it subscribes to app-lock
 * changes, the chat background, the filtered message collection and view model property changes;
 * on unload it undoes them, saves the reading position, cancels pending delayed work and releases
 * the recorder. Collection resets may queue a saved-position restore, replacements push new
 * messages into realized bubbles, and added own messages start a stick-to-bottom phase. Emoji and
 * sticker popups open on hover or click and close after a short delay unless the pointer returns.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.ViewModels;
using Windows.ApplicationModel.DataTransfer;
using Windows.Media.Capture;
using Windows.Storage;
using Windows.System;
using Windows.UI.Core;

namespace DraviNia.Controls;

public sealed partial class ChatPanelControl
{
    /// <summary>
    /// The microphone capture for voice messages; it is released when the control unloads.
    /// </summary>
    private readonly MediaCapture _audioRecorder = new();

    /// <summary>
    /// Each change first bumps the layout revision, then branches on the action: Reset and Replace
    /// are handled and return, Add is handled last, and Remove or Move change nothing beyond the
    /// revision.
    /// </summary>
    private void Messages_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        _messageLayoutRevision++;
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            // A restore is queued only when one is pending (non-zero id), it still targets the
            // selected conversation, and the reset list has messages; an empty reset leaves the
            // pending id for a later reset.
            if (_pendingScrollRestoreConversationId != 0 &&
                _viewModel?.SelectedConversation?.ConvId == _pendingScrollRestoreConversationId &&
                _viewModel.FilteredMessages.Count > 0)
            {
                QueueRestoreConversationScroll(_pendingScrollRestoreConversationId);
            }

            // The layout check runs on every reset, whether or not a restore was queued.
            QueueMessageLayoutCheck();
            return;
        }

        if (e.Action == NotifyCollectionChangedAction.Replace)
        {
            // A starting index of -1 carries no position, so nothing is pushed; otherwise, for
            // example, two items replaced at index 5 update elements 5 and 6 if realized.
            if (e.NewItems is not null && e.NewStartingIndex >= 0)
            {
                for (var i = 0; i < e.NewItems.Count; i++)
                {
                    // Positions that are not realized, or items that are not ChatMessage, are
                    // skipped; such bubbles pick up the item when they are prepared.
                    if (e.NewItems[i] is not ChatMessage message ||
                        MessageList.TryGetElement(e.NewStartingIndex + i) is not MessageBubbleControl bubble)
                    {
                        continue;
                    }

                    bubble.Message = message;
                }
            }

            // While the view follows the bottom, a replaced message may change height, so a bottom
            // correction is queued for the selected conversation.
            if (_followMessageBottom &&
                _viewModel?.SelectedConversation is { } replacedConversation)
            {
                QueueMediaLayoutBottomCorrection(replacedConversation.ConvId);
            }

            return;
        }

        if (e.Action != NotifyCollectionChangedAction.Add)
        {
            return;
        }

        if (e.NewItems is not null)
        {
            var ownMessages = e.NewItems.OfType<ChatMessage>().Where(message => message.IsMine).ToList();
            // While older messages are being prepended, an add never moves the scroll position,
            // even for own messages.
            if (_isPrependingOlderMessages)
            {
                return;
            }

            // A batch with at least one own message sticks to the bottom, anchored on its last own
            // message; MediaBottomStickDuration is used when any own message is layout sensitive
            // or has inline text, otherwise OutgoingBottomStickDuration.
            var shouldStick = ownMessages.Count > 0;
            var hasMedia = ownMessages.Any(IsLayoutSensitiveBubble) || ownMessages.Any(message => message.HasInlineText);
            if (shouldStick)
            {
                // Any automatic bottom scroll still pending is cancelled before the new anchor and
                // stick phase are set up.
                CancelAutomaticBottomScroll();
                _messageScrollInteractionVersion++;
                _bottomScrollAnchor = ownMessages[^1];
                BeginStickToBottom(
                    ownMessages[^1].ConvId,
                    hasMedia ? MediaBottomStickDuration : OutgoingBottomStickDuration);
            }
            else
            {
                // Incoming messages that arrive during a restore leave the restore state alone.
                if (_isRestoringConversationScroll)
                {
                    return;
                }

                // Otherwise an incoming message for the selected conversation drops its pending
                // restore, so a later reset will not jump to the saved position.
                if (_pendingScrollRestoreConversationId == _viewModel?.SelectedConversation?.ConvId)
                {
                    _pendingScrollRestoreConversationId = 0;
                }
            }
        }
    }

    private void ChatPanelControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Detaching before attaching keeps a single handler if Loaded fires more than once.
        AppLockService.Shared.Changed -= ChatPanel_AppLockChanged;
        AppLockService.Shared.Changed += ChatPanel_AppLockChanged;
        SubscribeChatBackground();
        Bindings.Update();
        SubscribeMessages();
        SubscribeViewModel();
        // Selection made before the subscriptions existed is caught here by replaying the property
        // change, so the conversation is activated once.
        if (_activeConversationId == 0 && _viewModel?.SelectedConversation is not null)
        {
            ViewModel_PropertyChanged(_viewModel, new PropertyChangedEventArgs(nameof(ShellViewModel.SelectedConversation)));
        }
    }

    private void ChatPanelControl_Unloaded(object sender, RoutedEventArgs e)
    {
        _userScrollSettlementTimer?.Stop();
        AppLockService.Shared.Changed -= ChatPanel_AppLockChanged;
        UnsubscribeChatBackground();
        _viewModel?.CloseInlinePanels();
        // The reading position is saved before the store is flushed, so the flush includes it.
        SaveCurrentConversationScrollState();
        _viewModel?.ScrollPositions?.Flush();
        // Each token source is cancelled, disposed and nulled, so later null-conditional calls on
        // these fields do nothing.
        _inlinePanelCloseCts?.Cancel();
        _inlinePanelCloseCts?.Dispose();
        _inlinePanelCloseCts = null;
        _voiceHintCts?.Cancel();
        _voiceHintCts?.Dispose();
        _voiceHintCts = null;
        StopVoiceRecordingTimer();
        _scrollToBottomCts?.Cancel();
        _scrollToBottomCts?.Dispose();
        _scrollToBottomCts = null;
        _collectionScrollCts?.Cancel();
        _collectionScrollCts?.Dispose();
        _collectionScrollCts = null;
        _mediaLayoutScrollCts?.Cancel();
        _mediaLayoutScrollCts?.Dispose();
        _mediaLayoutScrollCts = null;
        _scrollRestoreCts?.Cancel();
        _scrollRestoreCts?.Dispose();
        _scrollRestoreCts = null;
        _viewportResizeCts?.Cancel();
        _viewportResizeCts?.Dispose();
        _viewportResizeCts = null;
        _audioRecorder.Dispose();
        UnsubscribeMessages();
        UnsubscribeViewModel();
        Bindings.StopTracking();
        MessageList.ItemsSource = null;
        // Resetting the active id to 0 lets the next Loaded re-activate whichever conversation is
        // selected.
        _activeConversationId = 0;
        _pendingScrollRestoreConversationId = 0;
        _isRestoringConversationScroll = false;
        _isMessageViewportResizing = false;
    }

    private void SubscribeViewModel()
    {
        if (_viewModel is null) return;
        // Detach-then-attach keeps one handler however often this runs.
        _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        _viewModel.PropertyChanged += ViewModel_PropertyChanged;
    }

    private void UnsubscribeViewModel()
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Property names not listed here are ignored.
        switch (e.PropertyName)
        {
            case nameof(ShellViewModel.SelectedConversation):
                ActivateSelectedConversation();
                break;
            case nameof(ShellViewModel.FilteredMessages):
                // A new collection instance needs its own change subscription.
                SubscribeMessages();
                break;
            case nameof(ShellViewModel.IsMessageSelectionMode):
            case nameof(ShellViewModel.CurrentMentionMembers):
                UpdateRealizedBubbles();
                break;
        }
    }

    /// <summary>
    /// A newly selected conversation starts at the bottom until its saved reading position is
    /// restored, which happens once its messages are in the list.
    /// </summary>
    private void ActivateSelectedConversation()
    {
        // No selection maps to id 0; the action state is refreshed even when the conversation did
        // not change.
        var conversationId = _viewModel?.SelectedConversation?.ConvId ?? 0;
        UpdateConversationActionState();
        // Re-selecting the active conversation keeps its scroll state untouched.
        if (conversationId == _activeConversationId)
        {
            return;
        }

        if (IsMessageSearchPanelOpen) CloseHeaderMessageSearch();
        CancelAutomaticBottomScroll();
        _scrollRestoreCts?.Cancel();
        _activeConversationId = conversationId;
        // The stable scroll state is cleared and the view follows the bottom, so nothing from the
        // previous conversation carries over.
        _stableConversationScrollState = new(string.Empty, 0, 0, true);
        _followMessageBottom = true;
        _isNearMessageBottom = true;
        // MinValue ends any stick-to-bottom window left from the previous conversation.
        _stickToBottomUntil = DateTimeOffset.MinValue;
        // The pending id lets the Reset branch of Messages_CollectionChanged queue the restore
        // once this conversation's messages arrive.
        _pendingScrollRestoreConversationId = conversationId;
        UpdateRealizedBubbles();
        ScheduleRestoreSelectedScroll();
    }

    private void MessageList_ElementPrepared(ItemsRepeater sender, ItemsRepeaterElementPreparedEventArgs args)
    {
        if (args.Element is not MessageBubbleControl bubble)
        {
            return;
        }

        // Recycled bubbles are prepared again, so the handlers are detached first to stay single.
        bubble.MediaPreviewRequested -= MessageBubble_MediaPreviewRequested;
        bubble.MediaPreviewRequested += MessageBubble_MediaPreviewRequested;
        bubble.MediaLayoutChanged -= MessageBubble_MediaLayoutChanged;
        bubble.MediaLayoutChanged += MessageBubble_MediaLayoutChanged;
        // State is applied on every prepare, so a recycled bubble takes the current conversation's
        // flags and commands.
        ApplyBubbleHostState(bubble);
    }

    private void UpdateRealizedBubbles()
    {
        // Indices run over FilteredMessages; TryGetElement yields no bubble for unrealized
        // positions, which get their state when prepared.
        var count = _viewModel?.FilteredMessages.Count ?? 0;
        for (var index = 0; index < count; index++)
        {
            if (MessageList.TryGetElement(index) is MessageBubbleControl bubble)
            {
                ApplyBubbleHostState(bubble);
            }
        }
    }

    /// <summary>
    /// Hands each bubble the conversation facts and the commands of its menus. The bubble palette
    /// comes through its own binding to ChatBubblePaletteId.
    /// </summary>
    private void ApplyBubbleHostState(MessageBubbleControl bubble)
    {
        var viewModel = ViewModel;
        var conversation = viewModel.SelectedConversation;
        // Comparing with true treats a missing conversation as neither group nor guest.
        bubble.IsGroupConversation = conversation?.IsGroup == true;
        bubble.IsGuestConversation = conversation?.IsGuest == true;
        bubble.IsSelectionMode = viewModel.IsMessageSelectionMode;
        bubble.MentionMembers = viewModel.CurrentMentionMembers;
        bubble.ForwardMessageCommand = ForwardMessageCommand;
        bubble.ReplyMessageCommand = viewModel.ReplyMessageCommand;
        bubble.CopyMessageCommand = viewModel.CopyMessageCommand;
        bubble.CopyImageCommand = viewModel.CopyImageCommand;
        bubble.CopyAttachmentCommand = viewModel.CopyAttachmentCommand;
        bubble.OpenAttachmentCommand = viewModel.OpenAttachmentCommand;
        bubble.SaveAttachmentCommand = viewModel.SaveAttachmentCommand;
        bubble.RedownloadAttachmentCommand = viewModel.RedownloadAttachmentCommand;
        bubble.ShowAttachmentInFolderCommand = viewModel.ShowAttachmentInFolderCommand;
        bubble.RetryCommand = viewModel.RetryCommand;
        bubble.RecallMessageCommand = viewModel.RecallMessageCommand;
        bubble.DeleteMessageCommand = viewModel.DeleteMessageCommand;
        bubble.EnterMessageSelectionCommand = viewModel.EnterMessageSelectionCommand;
        bubble.ToggleMessageSelectionCommand = viewModel.ToggleMessageSelectionCommand;
        bubble.StartAudioCallCommand = viewModel.StartAudioCallCommand;
        bubble.StartVideoCallCommand = viewModel.StartVideoCallCommand;
    }

    private void StopVoiceRecordingTimer()
    {
        _voiceRecordingTimer?.Stop();
        _voiceRecordingTimer = null;
    }

    private void ChatPanel_AppLockChanged(object? sender, EventArgs args)
    {
        if (AppLockService.Shared.IsLocked)
        {
            _viewModel?.CloseInlinePanels();
        }
    }

    private async void ComposerBox_PreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Keys are checked in order: mention navigation, then paste, then modified Enter as a
        // newline, then plain Enter as send.
        if (ViewModel.HasMentionSuggestions)
        {
            switch (e.Key)
            {
                // Tab, Down and Up are marked handled even when the command cannot execute, so
                // focus and caret stay put while suggestions show.
                case VirtualKey.Tab:
                case VirtualKey.Down:
                    e.Handled = true;
                    if (ViewModel.SelectNextMentionCommand.CanExecute(null))
                        ViewModel.SelectNextMentionCommand.Execute(null);
                    return;
                case VirtualKey.Up:
                    e.Handled = true;
                    if (ViewModel.SelectPreviousMentionCommand.CanExecute(null))
                        ViewModel.SelectPreviousMentionCommand.Execute(null);
                    return;
                // Enter with Shift or Control skips this case and falls through to the newline
                // branch below; plain Enter inserts the selected suggestion or, failing that, the
                // first one.
                case VirtualKey.Enter when !IsShiftPressed() && !IsControlPressed():
                    e.Handled = true;
                    var selected =
                        ViewModel.SelectedMentionSuggestion ?? ViewModel.MentionSuggestions.FirstOrDefault();
                    if (selected is not null && ViewModel.InsertMentionCommand.CanExecute(selected))
                        ViewModel.InsertMentionCommand.Execute(selected);
                    return;
            }
        }

        // Ctrl+V and Shift+Insert are marked handled before the paste runs, so the text box's own
        // paste does not also insert.
        if ((e.Key == VirtualKey.V && IsControlPressed()) ||
            (e.Key == VirtualKey.Insert && IsShiftPressed()))
        {
            e.Handled = true;
            await HandleComposerPasteAsync();
            return;
        }

        if (e.Key == VirtualKey.Enter && (IsControlPressed() || IsShiftPressed()))
        {
            e.Handled = true;
            // The newline is inserted by hand so it replaces the selection and keeps the view
            // model text in step.
            InsertComposerText("\n");
            return;
        }

        if (e.Key != VirtualKey.Enter)
        {
            return;
        }

        // Plain Enter is always handled, so the box never gets a raw newline even when sending is
        // not possible.
        e.Handled = true;
        if (ViewModel.SendCommand.CanExecute(null))
        {
            ViewModel.SendCommand.Execute(null);
        }
    }

    /// <summary>The call banner brings the main window's call window to the front.</summary>
    private void CallBannerButton_Click(object sender, RoutedEventArgs e) => (App.MainWindow as MainWindow)?.ActivateCallWindow();

    private void EmojiButton_Click(object sender, RoutedEventArgs e)
    {
        OpenEmojiPanel();
    }

    private void StickerButton_Click(object sender, RoutedEventArgs e)
    {
        OpenStickerPanel();
    }

    private void EmojiSurface_PointerEntered(object sender, PointerRoutedEventArgs e)
    {
        // The hover flag is set before the close is cancelled and the panel opened, so a delayed
        // close that still checks sees the pointer inside.
        _isEmojiHovering = true;
        CancelInlinePanelClose();
        OpenEmojiPanel();
    }

    private void EmojiSurface_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        _isEmojiHovering = false;
        ScheduleInlinePanelClose();
    }

    private void StickerSurface_PointerEntered(object sender, PointerRoutedEventArgs e)
    {
        _isStickerHovering = true;
        CancelInlinePanelClose();
        OpenStickerPanel();
    }

    private void StickerSurface_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        _isStickerHovering = false;
        ScheduleInlinePanelClose();
    }

    private void OpenEmojiPanel()
    {
        // Opening one panel clears the other surface's hover flag, so a stale flag cannot hold off
        // a scheduled close.
        _isStickerHovering = false;
        UpdateInlinePanelPopupLayout();
        ViewModel.SetEmojiPanelOpen(true);
    }

    private void OpenStickerPanel()
    {
        _isEmojiHovering = false;
        UpdateInlinePanelPopupLayout();
        ViewModel.SetStickerPanelOpen(true);
    }

    private void UpdateInlinePanelPopupLayout()
    {
        // Before first layout the width is 0, so placement waits for a later call.
        if (ComposerSurface is null || ActualWidth <= 0)
        {
            return;
        }

        // Width is the control's width minus 32, kept within 120 to 420: 300 gives 268, 100 gives
        // 120, 600 gives 420.
        var width = Math.Clamp(ActualWidth - 32, 120, 420);
        const double minAvailableHeight = 60.0;
        var composerTop = ComposerSurface
            .TransformToVisual(this)
            .TransformPoint(new Windows.Foundation.Point(0, 0))
            .Y;
        // Space above the composer, less 12, is at least 60; for example a composer top at 150
        // gives 138, so the emoji list caps at 138 and the sticker list at 138.
        var available = Math.Max(minAvailableHeight, composerTop - 12);
        EmojiPopupSurface.Width = StickerPopupSurface.Width = width;
        EmojiPopupScroll.MaxHeight = Math.Min(220, available);
        StickerPopupScroll.MaxHeight = Math.Min(260, available);
        // Negative offsets lift each popup above its anchor by its maximum height plus 10, for
        // example -148 when the cap is 138.
        EmojiPopup.VerticalOffset = -EmojiPopupScroll.MaxHeight - 10;
        StickerPopup.VerticalOffset = -StickerPopupScroll.MaxHeight - 10;
    }

    /// <summary>
    /// The panels take their items through their bindings; an open popup is placed again for the
    /// new content.
    /// </summary>
    private void RenderEmojiPopup()
    {
        if (EmojiPopup.IsOpen) UpdateInlinePanelPopupLayout();
    }

    private void RenderStickerPopup()
    {
        if (StickerPopup.IsOpen) UpdateInlinePanelPopupLayout();
    }

    private void CancelInlinePanelClose()
    {
        _inlinePanelCloseCts?.Cancel();
        _inlinePanelCloseCts?.Dispose();
        _inlinePanelCloseCts = null;
    }

    private async void ScheduleInlinePanelClose()
    {
        // Each call cancels the previous pending close, so only the latest one can fire, 260 ms
        // after the pointer left.
        CancelInlinePanelClose();
        var cts = new CancellationTokenSource();
        _inlinePanelCloseCts = cts;
        try
        {
            await Task.Delay(260, cts.Token);
            // The panels close only if the pointer has not entered either surface during the
            // delay.
            if (!_isEmojiHovering && !_isStickerHovering)
            {
                ViewModel.CloseInlinePanels();
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // The field is cleared only when it still holds this source; a newer call may already
            // have replaced it.
            if (ReferenceEquals(_inlinePanelCloseCts, cts))
            {
                _inlinePanelCloseCts = null;
            }

            cts.Dispose();
        }
    }

    private void InsertComposerText(string text)
    {
        // The caret position and selection are clamped to the text: with "abc", start 1 and length
        // 5, the length becomes 2, giving "a\n" and the caret at 2.
        text = NormalizeComposerInsertedText(text);
        var start = Math.Max(0, ComposerBox.SelectionStart);
        var len = Math.Max(0, ComposerBox.SelectionLength);
        var current = ComposerBox.Text ?? "";
        if (start > current.Length) start = current.Length;
        if (start + len > current.Length) len = current.Length - start;
        ComposerBox.Text = current.Remove(start, len).Insert(start, text);
        ComposerBox.SelectionStart = start + text.Length;
        ComposerBox.SelectionLength = 0;
        // The view model text is written after the box, so both hold the same normalized value.
        ViewModel.ComposerText = ComposerBox.Text;
    }

    private static string NormalizeComposerInsertedText(string text)
    {
        // CRLF is replaced first so it becomes one newline rather than two; lone CR, U+2028,
        // U+2029 and U+0085 then each become a newline.
        return text
            .Replace("\r\n", "\n", StringComparison.Ordinal)
            .Replace('\r', '\n')
            .Replace('\u2028', '\n')
            .Replace('\u2029', '\n')
            .Replace('\u0085', '\n');
    }

    private void SubscribeMessages()
    {
        if (_viewModel is null) return;
        // The handler is attached to whichever FilteredMessages instance the view model holds now;
        // detaching first keeps it single on that instance.
        _viewModel.FilteredMessages.CollectionChanged -= Messages_CollectionChanged;
        _viewModel.FilteredMessages.CollectionChanged += Messages_CollectionChanged;
    }

    private void UnsubscribeMessages()
    {
        if (_viewModel is not null)
        {
            _viewModel.FilteredMessages.CollectionChanged -= Messages_CollectionChanged;
        }
    }

    private Task CloseConversationAsync()
    {
        // Closing is synchronous, so a completed task is returned.
        ViewModel.CloseSelectedConversation();
        return Task.CompletedTask;
    }

    private void Root_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Escape is left unhandled when the conversation cannot be closed, so it can still reach
        // other handlers.
        if (e.Key == VirtualKey.Escape && CloseConversationCommand.CanExecute(null))
        {
            CloseConversationCommand.Execute(null);
            e.Handled = true;
        }
    }

    private static bool IsShiftPressed()
    {
        var state = InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Shift);
        // Only the Down flag is tested, so a toggled lock state on the key does not count as
        // pressed.
        return state.HasFlag(CoreVirtualKeyStates.Down);
    }

    private static bool IsControlPressed()
    {
        var state = InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Control);
        return state.HasFlag(CoreVirtualKeyStates.Down);
    }
}
