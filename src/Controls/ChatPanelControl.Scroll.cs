/*
 * Keeps the chat message list's scroll position in step with the user and the data. It follows the
 * newest message, keeps the reading spot when older history is prepended, when the viewport
 * resizes or when a conversation is reopened, and loads older messages near the top. Each async
 * job owns a CancellationTokenSource held in a field; queuing a new one cancels the old, and only
 * the job still held in the field clears the shared flags. Flags such as
 * _isProgrammaticMessageScroll, _isRestoringConversationScroll and _isMessageViewportResizing let
 * ViewChanged tell code-driven offset changes from the user's. Positions are kept as anchor states
 * per conversation, and many steps wait one rendered frame so the list can measure its bubbles
 * first.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using DraviNia.Models;
using DraviNia.ViewModels;
using Windows.ApplicationModel.DataTransfer;

namespace DraviNia.Controls;
public sealed partial class ChatPanelControl
{
    private async Task LoadOlderMessagesFromScrollAsync()
    {
        // The flag stops overlapping loads, since every user offset change near the top calls this
        // again.
        if (_viewModel is null || _isLoadingOlderMessagesFromScroll) return;

        var conversationId = _viewModel.SelectedConversation?.ConvId;
        if (!conversationId.HasValue) return;

        _isLoadingOlderMessagesFromScroll = true;
        // _isPrependingOlderMessages keeps MessageList_SizeChanged from pulling the view to the
        // bottom while the inserted items grow the list.
        _isPrependingOlderMessages = true;
        try
        {
            // The anchor is captured before the insert, because rows added above it shift every
            // offset.
            var scrollState = CreateCurrentConversationScrollState();
            // ViewChanged bumps this version on each user offset change, so a changed value after
            // the await means the user moved on and the old spot must not be forced back.
            var interactionVersion = _messageScrollInteractionVersion;
            var loadedCount = await _viewModel.LoadOlderMessagesAsync();
            // Nothing is restored when no rows arrived or the conversation changed during the
            // await.
            if (loadedCount <= 0 || _viewModel.SelectedConversation?.ConvId != conversationId) return;

            if (interactionVersion == _messageScrollInteractionVersion && scrollState.AnchorMessageId != null)
            {
                QueueViewportRestore(conversationId.Value, scrollState);
            }

            // A user scroll in the next 250 ms will not start another top-of-list load while the
            // restored position settles.
            _suppressTopHistoryLoadUntil = DateTimeOffset.Now.AddMilliseconds(250);
            UpdateNearBottomState();
            UpdateScrollToBottomButton();
        }
        finally
        {
            // The finally clears both flags even when the load throws, so later scrolls can load
            // again.
            _isPrependingOlderMessages = false;
            _isLoadingOlderMessagesFromScroll = false;
        }
    }

    private async void ShowMessageSenderProfile(ChatMessage message)
    {
        // Guest conversations show no sender profile.
        if (ViewModel.SelectedConversation?.IsGuest ?? false) return;

        // For the user's own messages the current user's id is used, or 0 when no current user is
        // set.
        long userId = message.IsMine ? (ViewModel.CurrentUser?.UserId ?? 0L) : message.FromUid;
        await ShowFriendDetailByUserIdAsync(userId);
    }

    private async Task RestoreViewportAfterResizeAsync(long conversationId, ConversationScrollState resizeState, CancellationTokenSource cts)
    {
        var token = cts.Token;
        try
        {
            // The anchor or bottom is only meaningful once the resized list has stopped changing
            // height.
            await WaitForMessageLayoutStableAsync(token);
            if (token.IsCancellationRequested || _viewModel?.SelectedConversation?.ConvId != conversationId) return;

            MessageList.UpdateLayout();
            MessageScrollHost.UpdateLayout();

            // A view that was at the bottom before the resize is pinned to the new bottom;
            // otherwise the anchor message is put back at its old distance from the top.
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
            // A cancelled job has already been replaced in _viewportResizeCts, so only the latest
            // job clears the flag and saves; every job still disposes its own source.
            if (ReferenceEquals(_viewportResizeCts, cts))
            {
                _viewportResizeCts = null;
                _isMessageViewportResizing = false;
                if (!token.IsCancellationRequested && _viewModel?.SelectedConversation?.ConvId == conversationId)
                {
                    // At the bottom the live state is saved; otherwise the pre-resize state is
                    // committed as is, keeping the original anchor rather than one read from a
                    // possibly shifted view.
                    if (resizeState.WasAtBottom)
                        SaveCurrentConversationScrollState(conversationId);
                    else
                        CommitConversationScrollState(conversationId, resizeState);

                    MaintainMessageBottomAfterLayout();
                }
            }

            cts.Dispose();
        }
    }

    private async Task RestoreConversationScrollAsync(long conversationId, CancellationTokenSource cts)
    {
        var token = cts.Token;
        try
        {
            // One frame lets the list realize the newly selected conversation's items before any
            // offset is read.
            await WaitForNextRenderAsync(token);
            if (token.IsCancellationRequested
                || _viewModel?.SelectedConversation?.ConvId != conversationId
                || _viewModel.FilteredMessages.Count == 0) return;

            var savedState = _viewModel.ScrollPositions?.Get(conversationId);
            // With no saved state, or one saved at the bottom, the conversation opens on its
            // newest message.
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
                // After restoring a spot mid-history, the pending incoming count is reset.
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
                // The pending id is cleared only if no newer restore has taken it over.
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
        // Lookup by id first; if that message is gone, the one nearest in time is taken, and with
        // no timestamp the first message. Example: anchor time 1000 against messages at 900, 1100
        // and 1050 picks 1050.
        var anchor = messages.FirstOrDefault(message => message.MessageId == state.AnchorMessageId);
        if (anchor is null)
        {
            anchor = state.AnchorTimestamp > 0
                ? messages.OrderBy(message => Math.Abs(message.Timestamp - state.AnchorTimestamp)).FirstOrDefault()
                : messages.FirstOrDefault();
        }
        if (anchor is null) return;

        // The state now names the chosen message so TryRestoreAnchorPosition can find it, while
        // keeping the stored AnchorTop.
        state = state with { AnchorMessageId = anchor.MessageId };
        var anchorIndex = messages.IndexOf(anchor);

        if (MessageList.TryGetElement(anchorIndex) is null)
        {
            // An unrealized anchor gets a proportional first guess. Example: scrollable 9000,
            // viewport 1000, index 25 of 100 gives 10000 * 25 / 100 = 2500.
            var estimatedOffset = (MessageScrollHost.ScrollableHeight + MessageScrollHost.ViewportHeight) * anchorIndex / Math.Max(1, messages.Count);
            ChangeViewWithoutUserScroll(Math.Clamp(estimatedOffset, 0d, Math.Max(0d, MessageScrollHost.ScrollableHeight)));
        }

        // The loop then bisects the offset between these bounds until the anchor is realized.
        double lowerBound = 0;
        double upperBound = MessageScrollHost.ScrollableHeight;
        int stableFrames = 0;
        double lastScrollableHeight = -1;

        // It ends after at most 60 frames, or once three frames in a row restored the anchor with
        // the extent changing by under 0.5 px.
        for (int attempt = 0; attempt < 60 && stableFrames < 3; attempt++)
        {
            await WaitForNextRenderAsync(token);
            token.ThrowIfCancellationRequested();
            if (_viewModel.SelectedConversation?.ConvId != conversationId) return;

            MessageList.UpdateLayout();
            MessageScrollHost.UpdateLayout();

            if (MessageList.TryGetElement(anchorIndex) is null)
            {
                // Realized rows show which side of the anchor the view is on. Example: bounds 0
                // and 9000, view at 2500 showing rows 10 to 20 for anchor 40 sets lowerBound to
                // 2500, and the next jump is to 5750.
                var realizedIndices = Enumerable.Range(0, messages.Count)
                    .Where(index => MessageList.TryGetElement(index) is not null)
                    .ToArray();

                if (realizedIndices.Length != 0 && realizedIndices[^1] < anchorIndex)
                    lowerBound = MessageScrollHost.VerticalOffset;
                else if (realizedIndices.Length != 0 && realizedIndices[0] > anchorIndex)
                    upperBound = MessageScrollHost.VerticalOffset;

                // The extent can shrink as rows are measured, so the upper bound is capped to it.
                upperBound = Math.Min(upperBound, MessageScrollHost.ScrollableHeight);
                // A range narrowed to about 1 px without finding the anchor is reset to the whole
                // extent.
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
                // Any frame that fails to restore or sees the extent move restarts the stable
                // count.
                stableFrames = restored && Math.Abs(scrollableHeight - lastScrollableHeight) < 0.5 ? stableFrames + 1 : 0;
                lastScrollableHeight = scrollableHeight;
            }
        }
    }

    private async Task ScrollToBottomAfterCollectionChangeAsync(long conversationId)
    {
        // Nothing happens while the view is not following the bottom or the user is scrolling.
        if (!_followMessageBottom || IsUserControllingMessageScroll()) return;

        // Only the latest collection change scrolls; an earlier pending one is cancelled.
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
            // Only the job still held in the field clears it and saves the new bottom position.
            if (ReferenceEquals(_collectionScrollCts, cts))
            {
                _collectionScrollCts = null;
                if (!token.IsCancellationRequested && _viewModel?.SelectedConversation?.ConvId == conversationId)
                {
                    UpdateScrollToBottomButton();
                    SaveCurrentConversationScrollState(conversationId);
                    MaintainMessageBottomAfterLayout();
                }
            }

            cts.Dispose();
        }
    }

    /// <summary>
    /// After the user's own message the view stays pinned to the bottom for a short while, longer
    /// when the new bubble still has media or text to lay out.
    /// </summary>
    private static readonly TimeSpan OutgoingBottomStickDuration = TimeSpan.FromMilliseconds(1200);
    private static readonly TimeSpan MediaBottomStickDuration = TimeSpan.FromMilliseconds(3000);

    /// <summary>
    /// Within this distance of the end the view counts as "at the newest message".
    /// </summary>
    private const double NearBottomDistance = 48;
    /// <summary>
    /// Within this many pixels of the top, a user scroll starts loading older messages.
    /// </summary>
    private const double HistoryLoadDistance = 120;
    /// <summary>
    /// For this long after the last user offset change, automatic bottom scrolling stays off.
    /// </summary>
    private static readonly TimeSpan UserScrollHoldDuration = TimeSpan.FromMilliseconds(400);

    /// <summary>
    /// Whether list growth pulls the view down; the settlement timer clears it when the user stops
    /// away from the bottom, and BeginStickToBottom sets it again.
    /// </summary>
    private bool _followMessageBottom = true;
    private bool _isNearMessageBottom = true;

    private void MessageScrollHost_ViewChanged(object? sender, ScrollViewerViewChangedEventArgs e)
    {
        // Code-driven jumps set the flag, and the final, non-intermediate event clears it.
        if (_isProgrammaticMessageScroll)
        {
            if (!e.IsIntermediate) _isProgrammaticMessageScroll = false;
        }
        else if (!_isRestoringConversationScroll && !_isMessageViewportResizing && !IsStickingToBottom())
        {
            // Any other offset change is the user's: wheel, touch, scroll bar or keys.
            _userMessageScrollGesture = true;
            _lastUserMessageScrollAt = DateTimeOffset.Now;
            // The bump tells a running history load that the user moved during it.
            _messageScrollInteractionVersion++;
            CancelAutomaticBottomScroll();
            RestartUserScrollSettlementTimer();
            if (MessageScrollHost.VerticalOffset <= HistoryLoadDistance && DateTimeOffset.Now >= _suppressTopHistoryLoadUntil)
            {
                // Fire-and-forget; LoadOlderMessagesFromScrollAsync ignores calls while one load
                // is running.
                _ = LoadOlderMessagesFromScrollAsync();
            }
        }

        // The near-bottom state and button update after every change, code-driven ones included.
        UpdateNearBottomState();
        UpdateScrollToBottomButton();
    }

    private void RestartUserScrollSettlementTimer()
    {
        // The timer is created once and restarted on each user change, so it ticks 180 ms after
        // the last one. Example: changes at 0, 100 and 250 ms give one tick near 430 ms.
        if (_userScrollSettlementTimer is null)
        {
            _userScrollSettlementTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(180) };
            _userScrollSettlementTimer.Tick += (_, _) =>
            {
                _userScrollSettlementTimer.Stop();
                _userMessageScrollGesture = false;
                // Scrolling back to the end by hand resumes following new messages; stopping
                // anywhere else leaves the view where the user put it.
                _followMessageBottom = _isNearMessageBottom;
                SaveCurrentConversationScrollState();
            };
        }

        _userScrollSettlementTimer.Stop();
        _userScrollSettlementTimer.Start();
    }

    /// <summary>
    /// True during a gesture and for 400 ms after the last user offset change.
    /// </summary>
    private bool IsUserControllingMessageScroll() =>
        _userMessageScrollGesture || DateTimeOffset.Now - _lastUserMessageScrollAt < UserScrollHoldDuration;

    /// <summary>
    /// Tied to the active conversation, so switching conversations ends the stick at once.
    /// </summary>
    private bool IsStickingToBottom() =>
        DateTimeOffset.Now < _stickToBottomUntil && _stickToBottomConversationId == _activeConversationId;

    private void BeginStickToBottom(long conversationId, TimeSpan duration)
    {
        _stickToBottomConversationId = conversationId;
        _stickToBottomUntil = DateTimeOffset.Now + duration;
        _followMessageBottom = true;
        _userMessageScrollGesture = false;
        // MinValue makes IsUserControllingMessageScroll false right away, so bottom maintenance is
        // not held off.
        _lastUserMessageScrollAt = DateTimeOffset.MinValue;
    }

    /// <summary>
    /// Stops the bottom-following work that was started automatically; a restore or a locate is
    /// not touched.
    /// </summary>
    private void CancelAutomaticBottomScroll()
    {
        _scrollToBottomCts?.Cancel();
        _collectionScrollCts?.Cancel();
        _mediaLayoutScrollCts?.Cancel();
    }

    private void MessageList_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // A new or re-measured bubble changes the list height, which counts as a layout change.
        _messageLayoutRevision++;
        // The list is pulled to the bottom only in an open conversation that is following the
        // bottom and not being restored, resized or prepended to.
        if (_activeConversationId != 0 &&
            _followMessageBottom &&
            !_isRestoringConversationScroll &&
            !_isMessageViewportResizing &&
            !_isPrependingOlderMessages)
        {
            _ = ScrollToBottomAfterCollectionChangeAsync(_activeConversationId);
        }
    }

    private void MessageScrollHost_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The composer, reply bar or window changed the viewport: the reading position from before
        // the change is put back once the layout settles.
        if (e.PreviousSize.Height <= 0 || _activeConversationId == 0 || _isRestoringConversationScroll)
        {
            return;
        }

        // The last committed state is used because the live offset may already be shifted by the
        // resize.
        QueueViewportRestore(_activeConversationId, _stableConversationScrollState);
    }

    private void ScrollToBottomButton_Click(object sender, RoutedEventArgs e)
    {
        // The click cancels automatic work, pins the current last message as the bottom target,
        // and starts a 1200 ms stick before maintaining the bottom.
        if (_activeConversationId == 0) return;
        CancelAutomaticBottomScroll();
        _bottomScrollAnchor = _viewModel?.FilteredMessages.LastOrDefault();
        BeginStickToBottom(_activeConversationId, OutgoingBottomStickDuration);
        MaintainMessageBottomAfterLayout();
    }

    private void QueueRestoreConversationScroll(long conversationId)
    {
        _scrollRestoreCts?.Cancel();
        var cts = new CancellationTokenSource();
        _scrollRestoreCts = cts;
        // The flag is set before the job starts, so the offset changes it causes are not taken as
        // the user's and nothing is saved midway.
        _isRestoringConversationScroll = true;
        _pendingScrollRestoreConversationId = conversationId;
        _ = RestoreConversationScrollAsync(conversationId, cts);
    }

    private void QueueViewportRestore(long conversationId, ConversationScrollState state)
    {
        _viewportResizeCts?.Cancel();
        var cts = new CancellationTokenSource();
        _viewportResizeCts = cts;
        // Same pattern for resizes: one pending restore, with the flag blocking saves until it
        // ends.
        _isMessageViewportResizing = true;
        _ = RestoreViewportAfterResizeAsync(conversationId, state, cts);
    }

    private void QueueMediaLayoutBottomCorrection(long conversationId)
    {
        // Only one media bottom correction runs; a newer one cancels the older.
        _mediaLayoutScrollCts?.Cancel();
        var cts = new CancellationTokenSource();
        _mediaLayoutScrollCts = cts;
        _ = ScheduleMaintainMessageBottomUntilLayoutStableAsync(cts, conversationId);
    }

    /// <summary>
    /// Several reloads in one pass are checked once, after the list has taken them in.
    /// </summary>
    private void QueueMessageLayoutCheck()
    {
        // Repeated requests before the queued callback runs collapse into one check.
        if (_messageLayoutCheckQueued) return;
        _messageLayoutCheckQueued = true;
        DispatcherQueue.TryEnqueue(() =>
        {
            // The flag is cleared first, so a reload arriving during the check queues a new one.
            _messageLayoutCheckQueued = false;
            if (!_isRestoringConversationScroll) MaintainMessageBottomAfterLayout();
            UpdateNearBottomState();
            UpdateScrollToBottomButton();
        });
    }

    private void MaintainMessageBottomAfterLayout()
    {
        // Skipped when not following the bottom, while the user scrolls, or during a conversation
        // restore.
        if (!_followMessageBottom || IsUserControllingMessageScroll() || _isRestoringConversationScroll) return;
        _ = MaintainMessageBottomUntilLayoutStableAsync(CancellationToken.None);
    }

    private static bool IsLayoutSensitiveBubble(ChatMessage message) =>
        message.IsImage || message.IsVideo || message.IsSticker;

    private void ChangeViewWithoutUserScroll(double verticalOffset)
    {
        // Example: with a scrollable height of 500, a request for 620 becomes 500, and an offset
        // already at 499.8 does nothing.
        var target = Math.Clamp(verticalOffset, 0d, Math.Max(0d, MessageScrollHost.ScrollableHeight));
        // An offset already in place raises no ViewChanged, so the flag is set only when one follows.
        if (Math.Abs(MessageScrollHost.VerticalOffset - target) < 0.5) return;
        _isProgrammaticMessageScroll = true;
        // ChangeView jumps without animation; if it refuses, no ViewChanged will clear the flag,
        // so it is cleared here.
        if (!MessageScrollHost.ChangeView(null, target, null, true)) _isProgrammaticMessageScroll = false;
    }

    private async Task ForceScrollMessagesToBottomAsync(CancellationToken cancellationToken)
    {
        // Bubbles below the view are measured only once realized, so the end can move after the
        // first jump; a few frames are spent reaching the real bottom.
        for (var attempt = 0; attempt < 4; attempt++)
        {
            MessageList.UpdateLayout();
            MessageScrollHost.UpdateLayout();
            ChangeViewWithoutUserScroll(MessageScrollHost.ScrollableHeight);
            await WaitForNextRenderAsync(cancellationToken);
            // Stops once within 2 px of the end and the last bubble's bottom edge is in view.
            if (MessageScrollHost.ScrollableHeight - MessageScrollHost.VerticalOffset <= 2 && IsLastMessageBottomVisible()) break;
        }

        UpdateNearBottomState();
    }

    private async Task WaitForNextRenderAsync(CancellationToken cancellationToken = default)
    {
        // TrySetResult ignores later Rendering events, and the handler is removed even when the
        // wait is cancelled.
        var rendered = new TaskCompletionSource();
        void OnRendering(object? sender, object e) => rendered.TrySetResult();
        CompositionTarget.Rendering += OnRendering;
        try
        {
            await rendered.Task.WaitAsync(cancellationToken);
        }
        finally
        {
            CompositionTarget.Rendering -= OnRendering;
        }
    }

    /// <summary>
    /// Waits until two frames in a row show the same scroll extent and no new layout change, or at
    /// most 30 frames.
    /// </summary>
    private async Task WaitForMessageLayoutStableAsync(CancellationToken cancellationToken)
    {
        // Starting values of -1 keep the first frame from counting. Example: heights 800, 900,
        // 900, 900 with no revision change give counts 0, 0, 1, 2, ending after the fourth frame.
        var lastScrollableHeight = -1d;
        var lastLayoutRevision = -1L;
        var stableFrames = 0;
        for (var frame = 0; frame < 30 && stableFrames < 2; frame++)
        {
            await WaitForNextRenderAsync(cancellationToken);
            var scrollableHeight = MessageScrollHost.ScrollableHeight;
            stableFrames = Math.Abs(scrollableHeight - lastScrollableHeight) < 0.5 && lastLayoutRevision == _messageLayoutRevision
                ? stableFrames + 1
                : 0;
            lastScrollableHeight = scrollableHeight;
            lastLayoutRevision = _messageLayoutRevision;
        }
    }

    private bool IsLastMessageBottomVisible()
    {
        var count = _viewModel?.FilteredMessages.Count ?? 0;
        // An empty list counts as showing its last message; an unrealized last item does not.
        if (count == 0) return true;
        if (MessageList.TryGetElement(count - 1) is not FrameworkElement last) return false;
        var bottom = last.TransformToVisual(MessageScrollHost).TransformPoint(new Windows.Foundation.Point(0, last.ActualHeight)).Y;
        // A 2 px tolerance absorbs rounding in the transformed position.
        return bottom <= MessageScrollHost.ViewportHeight + 2;
    }

    private void UpdateNearBottomState()
    {
        // Example: scrollable 2000 and offset 1960 leaves 40 px, within 48, so near the bottom.
        _isNearMessageBottom = MessageScrollHost.ScrollableHeight - MessageScrollHost.VerticalOffset <= NearBottomDistance;
    }

    private void UpdateScrollToBottomButton()
    {
        // The button shows only when away from the bottom and there is at least one message.
        ScrollToBottomButton.Visibility = !_isNearMessageBottom && (_viewModel?.FilteredMessages.Count ?? 0) > 0
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>
    /// The anchor is the top-most message still in view, kept with its distance from the top of the
    /// view, so the same spot can be found again after the list changed.
    /// </summary>
    private ConversationScrollState CreateCurrentConversationScrollState()
    {
        var wasAtBottom = MessageScrollHost.ScrollableHeight - MessageScrollHost.VerticalOffset <= NearBottomDistance;
        var messages = _viewModel?.FilteredMessages;
        if (messages is not null)
        {
            for (var index = 0; index < messages.Count; index++)
            {
                // Unrealized rows are skipped, and so are rows whose bottom edge is at or above
                // the view's top.
                if (MessageList.TryGetElement(index) is not FrameworkElement element) continue;
                var top = element.TransformToVisual(MessageScrollHost).TransformPoint(new Windows.Foundation.Point(0, 0)).Y;
                if (top + element.ActualHeight <= 0) continue;
                return new ConversationScrollState(messages[index].MessageId, top, MessageScrollHost.VerticalOffset, wasAtBottom, messages[index].Timestamp);
            }
        }

        // With no suitable realized row, the state has an empty anchor id and keeps only the raw
        // offset and bottom flag.
        return new ConversationScrollState(string.Empty, 0, MessageScrollHost.VerticalOffset, wasAtBottom);
    }

    /// <summary>
    /// Zero means the active conversation. While a restore or a resize is still moving the view, the
    /// live position is not the user's, so nothing is saved.
    /// </summary>
    private void SaveCurrentConversationScrollState(long conversationId = 0)
    {
        if (conversationId == 0) conversationId = _activeConversationId;
        // Saves only for the active conversation, when no restore or resize is moving the view and
        // there are messages.
        if (conversationId == 0 || conversationId != _activeConversationId ||
            _isRestoringConversationScroll || _isMessageViewportResizing ||
            (_viewModel?.FilteredMessages.Count ?? 0) == 0)
        {
            return;
        }

        CommitConversationScrollState(conversationId, CreateCurrentConversationScrollState());
    }

    private void CommitConversationScrollState(long conversationId, ConversationScrollState state)
    {
        // This state is also what a later viewport resize restores.
        _stableConversationScrollState = state;
        _viewModel?.ScrollPositions?.Set(conversationId, state);
    }

    /// <summary>
    /// Moves the view so the realized anchor message sits where it sat when the state was taken.
    /// False while the anchor is not realized.
    /// </summary>
    private bool TryRestoreAnchorPosition(ConversationScrollState state)
    {
        var messages = _viewModel?.FilteredMessages;
        var anchor = messages?.FirstOrDefault(message => message.MessageId == state.AnchorMessageId);
        // A non-null anchor implies a non-null list, so the null-forgiving index lookup holds.
        if (anchor is null || MessageList.TryGetElement(messages!.IndexOf(anchor)) is not FrameworkElement element) return false;
        var top = element.TransformToVisual(MessageScrollHost).TransformPoint(new Windows.Foundation.Point(0, 0)).Y;
        // Example: AnchorTop 40, row now at 160, offset 1000 gives 1120, which brings the row back
        // to 40.
        ChangeViewWithoutUserScroll(MessageScrollHost.VerticalOffset + top - state.AnchorTop);
        return true;
    }
}
