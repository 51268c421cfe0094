/*
 * Handles dropped files and keeps the chat message list scrolled to the right place. File drops
 * take paths from the drag payload's storage items and fall back to clipboard file paths. The
 * scroll methods run after a render: one restores a saved position for the selected conversation,
 * and two keep the view pinned to the bottom until the layout stops changing. Each bottom-pinning
 * run owns a CancellationTokenSource kept in a field, and only the run whose source is still
 * stored there clears that field.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;

namespace DraviNia.Controls;

public sealed partial class ChatPanelControl
{
    private static async Task<string[]> GetDroppedFilePathsAsync(DataPackageView content)
    {
        if (content.Contains(StandardDataFormats.StorageItems))
        {
            try
            {
                var items = await content.GetStorageItemsAsync();
                // Keeps only StorageFile entries whose path is non-blank and exists on disk, so
                // folders and items without a real path are dropped.
                var paths = items.OfType<StorageFile>()
                    .Select(item => item.Path)
                    .Where(path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
                    .ToArray();
                if (paths.Length > 0)
                {
                    return paths;
                }
            }
            catch
            {
            }
        }

        // Reached when there are no storage items, no usable paths, or reading them threw (the
        // exception is swallowed).
        return GetClipboardFileDropPaths();
    }

    private void ScheduleRestoreSelectedScroll(bool followBottom = false)
    {
        // Captures the id before queuing so that a switch to another conversation during the
        // render can be detected; 0 means nothing is selected.
        var selectedConversationId = ViewModel.SelectedConversation?.ConvId ?? 0L;
        _ = DispatcherQueue.TryEnqueue(async () =>
        {
            await WaitForNextRenderAsync();
            // Restores only if this conversation is still pending a restore, still selected and
            // has messages; otherwise it just refreshes the scroll-to-bottom button.
            if (selectedConversationId != 0 &&
                _pendingScrollRestoreConversationId == selectedConversationId &&
                ViewModel.SelectedConversation?.ConvId == selectedConversationId &&
                ViewModel.FilteredMessages.Count > 0)
            {
                QueueRestoreConversationScroll(selectedConversationId);
            }
            else
            {
                UpdateScrollToBottomButton();
            }
        });
    }

    /// <summary>
    /// Takes ownership of cts and always disposes it. It scrolls to the bottom only if, once layout
    /// settles, the run is not cancelled, the same conversation is selected, follow-bottom is on
    /// and the user is not scrolling.
    /// </summary>
    private async Task ScheduleMaintainMessageBottomUntilLayoutStableAsync(CancellationTokenSource cts, long conversationId)
    {
        var cancellationToken = cts.Token;

        try
        {
            await WaitForMessageLayoutStableAsync(cancellationToken);
            if (!cancellationToken.IsCancellationRequested &&
                _viewModel?.SelectedConversation?.ConvId == conversationId &&
                _followMessageBottom &&
                !IsUserControllingMessageScroll())
            {
                await ForceScrollMessagesToBottomAsync(cancellationToken);
                UpdateScrollToBottomButton();
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // A newer run may have replaced the field, so only the run that still owns it clears
            // it and saves scroll state.
            if (_mediaLayoutScrollCts == cts)
            {
                _mediaLayoutScrollCts = null;
                if (!cancellationToken.IsCancellationRequested &&
                    _viewModel?.SelectedConversation?.ConvId == conversationId)
                {
                    SaveCurrentConversationScrollState(conversationId);
                    MaintainMessageBottomAfterLayout();
                }
            }
            cts.Dispose();
        }
    }

    private async Task MaintainMessageBottomUntilLayoutStableAsync(CancellationToken cancellationToken)
    {
        // Cancels any earlier loop so only one drives the scroll, and links to the caller's token
        // so either source can stop it.
        _scrollToBottomCts?.Cancel();
        var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        _scrollToBottomCts = cts;
        var token = cts.Token;
        var conversationId = _viewModel?.SelectedConversation?.ConvId;

        try
        {
            var stableRounds = 0;
            var previousScrollableHeight = -1d;
            var previousLayoutRevision = -1L;
            var remeasuredLayoutRevision = -1L;

            // Runs at most 90 render rounds and stops after 4 stable rounds in a row. Round 0 can
            // never count as stable because the previous height starts at -1.
            for (var round = 0; round < 90 && stableRounds < 4; round++)
            {
                token.ThrowIfCancellationRequested();
                if (conversationId is null || _viewModel?.SelectedConversation?.ConvId != conversationId)
                {
                    return;
                }

                await WaitForNextRenderAsync(token);
                token.ThrowIfCancellationRequested();

                MessageList.UpdateLayout();
                MessageScrollHost.UpdateLayout();

                var scrollableHeight = MessageScrollHost.ScrollableHeight;
                // At the bottom means within 2 pixels of the maximum offset and the last message's
                // bottom is visible.
                var atBottom = scrollableHeight - MessageScrollHost.VerticalOffset <= 2 && IsLastMessageBottomVisible();
                stableRounds = atBottom &&
                               Math.Abs(scrollableHeight - previousScrollableHeight) < 0.5 &&
                               previousLayoutRevision == _messageLayoutRevision
                    ? stableRounds + 1
                    : 0;

                if (!atBottom)
                {
                    // The offset is at the bottom but the last message is not fully shown, so its
                    // measured size is stale. It is remeasured once per layout revision and the
                    // height is read again.
                    if (scrollableHeight - MessageScrollHost.VerticalOffset <= 2 &&
                        remeasuredLayoutRevision != _messageLayoutRevision &&
                        _viewModel.FilteredMessages.Count > 0 &&
                        MessageList.TryGetElement(_viewModel.FilteredMessages.Count - 1) is FrameworkElement lastElement)
                    {
                        remeasuredLayoutRevision = _messageLayoutRevision;
                        lastElement.InvalidateMeasure();
                        MessageList.InvalidateMeasure();
                        MessageList.UpdateLayout();
                        MessageScrollHost.UpdateLayout();
                        scrollableHeight = MessageScrollHost.ScrollableHeight;
                    }

                    // Scrolls to the current bottom without this counting as a user scroll.
                    ChangeViewWithoutUserScroll(scrollableHeight);
                }

                previousScrollableHeight = scrollableHeight;
                previousLayoutRevision = _messageLayoutRevision;
            }

            UpdateNearBottomState();
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            if (_scrollToBottomCts == cts)
            {
                _scrollToBottomCts = null;
            }
            cts.Dispose();
        }
    }
}
