using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.Models;
using DraviNia.ViewModels;
using Windows.ApplicationModel.DataTransfer;

namespace DraviNia.Controls;
public sealed partial class ChatPanelControl
{
    private async Task LoadOlderMessagesFromScrollAsync()
    {
        if (_viewModel is null || _isLoadingOlderMessagesFromScroll) return;

        var conversationId = _viewModel.SelectedConversation?.ConvId;
        if (!conversationId.HasValue) return;

        // Both flags are cleared in finally so a failed load never leaves scrolling blocked.
        _isLoadingOlderMessagesFromScroll = true;
        _isPrependingOlderMessages = true;
        try
        {
            var scrollState = CreateCurrentConversationScrollState();
            var interactionVersion = _messageScrollInteractionVersion;
            var loadedCount = await _viewModel.LoadOlderMessagesAsync();
            // Stop if nothing was loaded or the user switched conversations while the load ran.
            if (loadedCount <= 0 || _viewModel.SelectedConversation?.ConvId != conversationId) return;

            // Restore the old position only if the user did not scroll during the load. Otherwise
            // their own scroll would be overridden.
            if (interactionVersion == _messageScrollInteractionVersion && scrollState.AnchorMessageId != null)
            {
                QueueViewportRestore(conversationId.Value, scrollState);
            }

            // Briefly block further top-triggered loads, because prepending can leave the viewport
            // at the top again and would chain loads.
            _suppressTopHistoryLoadUntil = DateTimeOffset.Now.AddMilliseconds(250);
            UpdateNearBottomState();
            UpdateScrollToBottomButton();
        }
        finally
        {
            _isPrependingOlderMessages = false;
            _isLoadingOlderMessagesFromScroll = false;
        }
    }

    private async void ShowMessageSenderProfile(ChatMessage message)
    {
        if (ViewModel.SelectedConversation?.IsGuest ?? false) return;

        // Own messages resolve to the current user's id, or 0 when there is no current user.
        long userId = message.IsMine ? (ViewModel.CurrentUser?.UserId ?? 0L) : message.FromUid;
        await ShowFriendDetailByUserIdAsync(userId);
    }

    private async Task<bool> TryPasteClipboardTextAsync()
    {
        try
        {
            var content = Clipboard.GetContent();
            // Only plain text is handled. Other formats and any clipboard exception report false,
            // so the caller can fall back.
            if (!content.Contains(StandardDataFormats.Text)) return false;

            var text = await content.GetTextAsync();
            if (!string.IsNullOrEmpty(text))
            {
                InsertComposerText(text);
                return true;
            }
        }
        catch { }

        return false;
    }

    private async Task RestoreViewportAfterResizeAsync(long conversationId, ConversationScrollState resizeState, CancellationTokenSource cts)
    {
        var token = cts.Token;
        try
        {
            await WaitForMessageLayoutStableAsync(token);
            if (token.IsCancellationRequested || _viewModel?.SelectedConversation?.ConvId != conversationId) return;

            MessageList.UpdateLayout();
            MessageScrollHost.UpdateLayout();

            if (resizeState.WasAtBottom)
            {
                _bottomScrollAnchor = _viewModel.FilteredMessages.LastOrDefault();
                BeginStickToBottom(conversationId, OutgoingBottomStickDuration);
                await ForceScrollMessagesToBottomAsync(token);
            }
            else
            {
                await RestoreMessageAnchorAsync(conversationId, resizeState, token);
                _isNearMessageBottom = false;
                UpdateScrollToBottomButton();
            }
        }
        catch (OperationCanceledException) { }
        finally
        {
            // Only the run that still owns the shared token source clears the resize state. A
            // newer resize has already replaced it and must keep its flags.
            if (ReferenceEquals(_viewportResizeCts, cts))
            {
                _viewportResizeCts = null;
                _isMessageViewportResizing = false;
                if (!token.IsCancellationRequested && _viewModel?.SelectedConversation?.ConvId == conversationId)
                {
                    // At the bottom, save the live position. Otherwise commit the anchor-based
                    // state that was restored, not the one measured during the resize.
                    if (resizeState.WasAtBottom)
                        SaveCurrentConversationScrollState(conversationId);
                    else
                        CommitRestoredScrollState(conversationId, resizeState);

                    MaintainMessageBottomAfterLayout();
                }
            }

            // Each run disposes its own token source whether or not it still owns the field.
            cts.Dispose();
        }
    }

    private async Task RestoreConversationScrollAsync(long conversationId, CancellationTokenSource cts)
    {
        var token = cts.Token;
        try
        {
            await WaitForNextRenderAsync(token);
            if (token.IsCancellationRequested
                || _viewModel?.SelectedConversation?.ConvId != conversationId
                || _viewModel.FilteredMessages.Count == 0) return;

            // When no state was saved or the user was at the bottom, open at the newest message.
            var savedState = _viewModel.ScrollPositions?.Get(conversationId);
            if (savedState is null || savedState.WasAtBottom)
            {
                _bottomScrollAnchor = _viewModel.FilteredMessages.LastOrDefault();
                BeginStickToBottom(conversationId, OutgoingBottomStickDuration);
                await ForceScrollMessagesToBottomAsync(token);
            }
            else
            {
                await RestoreMessageAnchorAsync(conversationId, savedState, token);
                _isNearMessageBottom = false;
                // Messages that arrived while away are dropped from the unread count because the
                // user is placed back at the old reading spot.
                _pendingIncomingMessages = 0;
                UpdateScrollToBottomButton();
            }
        }
        catch (OperationCanceledException) { }
        finally
        {
            if (ReferenceEquals(_scrollRestoreCts, cts))
            {
                _scrollRestoreCts = null;
                _isRestoringConversationScroll = false;
                // Clear the pending id only if it still refers to this conversation, not to one
                // queued later.
                if (_pendingScrollRestoreConversationId == conversationId)
                    _pendingScrollRestoreConversationId = 0;

                if (!token.IsCancellationRequested && _viewModel?.SelectedConversation?.ConvId == conversationId)
                    SaveCurrentConversationScrollState(conversationId);
            }

            cts.Dispose();
        }
    }

    private async Task RestoreMessageAnchorAsync(long conversationId, ConversationScrollState state, CancellationToken token)
    {
        await WaitForMessageLayoutStableAsync(token);
        if (_viewModel?.SelectedConversation?.ConvId != conversationId) return;

        var messages = _viewModel.FilteredMessages;
        var anchor = messages.FirstOrDefault(message => message.MessageId == state.AnchorMessageId);
        if (anchor is null)
        {
            // If the anchor message is gone, fall back to the message nearest in time, or to the
            // first message when no timestamp was saved.
            anchor = state.AnchorTimestamp > 0
                ? messages.OrderBy(message => Math.Abs(message.Timestamp - state.AnchorTimestamp)).FirstOrDefault()
                : messages.FirstOrDefault();
        }
        if (anchor is null) return;

        // Record the anchor actually found so later position checks use a message that exists.
        state = state with { AnchorMessageId = anchor.MessageId };
        var anchorIndex = messages.IndexOf(anchor);

        if (MessageList.TryGetElement(anchorIndex) is null)
        {
            // Jump close to the anchor by assuming rows of similar height: offset scales with the
            // anchor's share of the list, e.g. index 50 of 200 with 4000 total height gives 1000.
            // Count is floored at 1 so an empty list never divides by zero.
            var estimatedOffset = (MessageScrollHost.ScrollableHeight + MessageScrollHost.ViewportHeight) * anchorIndex / Math.Max(1, messages.Count);
            ChangeViewWithoutUserScroll(Math.Clamp(estimatedOffset, 0d, Math.Max(0d, MessageScrollHost.ScrollableHeight)));
        }

        double lowerBound = 0;
        double upperBound = MessageScrollHost.ScrollableHeight;
        int stableFrames = 0;
        double lastScrollableHeight = -1;

        for (int attempt = 0; attempt < 60 && stableFrames < 3; attempt++)
        {
            await WaitForNextRenderAsync(token);
            token.ThrowIfCancellationRequested();
            if (_viewModel.SelectedConversation?.ConvId != conversationId) return;

            MessageList.UpdateLayout();
            MessageScrollHost.UpdateLayout();

            // The anchor row is still not realized, so bisect the offset. Realized rows that all
            // sit above the anchor raise the lower bound, and rows that all sit below it lower the
            // upper bound.
            if (MessageList.TryGetElement(anchorIndex) is null)
            {
                var realizedIndices = Enumerable.Range(0, messages.Count)
                    .Where(index => MessageList.TryGetElement(index) is not null)
                    .ToArray();

                if (realizedIndices.Length != 0 && realizedIndices[^1] < anchorIndex)
                    lowerBound = MessageScrollHost.VerticalOffset;
                else if (realizedIndices.Length != 0 && realizedIndices[0] > anchorIndex)
                    upperBound = MessageScrollHost.VerticalOffset;

                upperBound = Math.Min(upperBound, MessageScrollHost.ScrollableHeight);
                // A collapsed window means the bounds no longer hold after the content height
                // changed, so the search restarts over the full scroll range.
                if (upperBound <= lowerBound + 1)
                {
                    lowerBound = 0;
                    upperBound = MessageScrollHost.ScrollableHeight;
                }

                ChangeViewWithoutUserScroll(Math.Clamp((lowerBound + upperBound) / 2, 0d, Math.Max(0d, MessageScrollHost.ScrollableHeight)));
                stableFrames = 0;
            }
            else
            {
                var restored = TryRestoreAnchorPosition(state);
                var scrollableHeight = MessageScrollHost.ScrollableHeight;
                // The restore only counts as settled after three frames in a row where the anchor
                // was placed and the scrollable height moved by less than half a pixel. Sixty
                // attempts cap the loop when layout keeps changing.
                stableFrames = restored && Math.Abs(scrollableHeight - lastScrollableHeight) < 0.5 ? stableFrames + 1 : 0;
                lastScrollableHeight = scrollableHeight;
            }
        }
    }

    private async Task ScrollToBottomAfterCollectionChangeAsync(long conversationId)
    {
        if (!_followMessageBottom || IsUserControllingMessageScroll()) return;

        // Cancel any earlier bottom scroll, so only the latest collection change drives the
        // scroll.
        _collectionScrollCts?.Cancel();
        var cts = new CancellationTokenSource();
        _collectionScrollCts = cts;
        var token = cts.Token;

        try
        {
            await WaitForNextRenderAsync(token);
            if (_viewModel?.SelectedConversation?.ConvId != conversationId) return;

            await ForceScrollMessagesToBottomAsync(token);
        }
        catch (OperationCanceledException) { }
        finally
        {
            if (ReferenceEquals(_collectionScrollCts, cts))
            {
                _collectionScrollCts = null;
                if (!token.IsCancellationRequested && _viewModel?.SelectedConversation?.ConvId == conversationId)
                {
                    UpdateScrollToBottomButton();
                    SaveCurrentConversationScrollState(0);
                    MaintainMessageBottomAfterLayout();
                }
            }

            cts.Dispose();
        }
    }
}
