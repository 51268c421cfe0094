/*
 * Chat panel code that ties the view to the shell view model. It keeps the wallpaper and bubble
 * palette in step with the shared chat background store. Composer pastes go through clipboard
 * files first, then a clipboard bitmap with a send confirmation, and finally plain text inserted
 * at the caret. The header search box steps through keyword matches in the loaded messages,
 * keeping its keyword, result list, index and cancellation source in fields shared with the close
 * path. Friend, group and guest actions open dialogs through ContentDialogQueue, and detail
 * dialogs hide themselves before running any follow-up action they raise.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using WinRT.Interop;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Storage.Pickers;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.System;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class ChatPanelControl : UserControl
{
    /// <summary>
    /// One shared store instance; SubscribeChatBackground and UnsubscribeChatBackground attach and
    /// detach this control's handler on it.
    /// </summary>
    private readonly ChatBackgroundStore _chatBackgroundStore = ChatBackgroundStore.Shared;
    /// <summary>
    /// Defaults to the first entry of ChatBubblePalette.All; ApplyChatBackground replaces it with
    /// the palette saved in the background settings.
    /// </summary>
    public static readonly DependencyProperty ChatBubblePaletteIdProperty = DependencyProperty.Register(
        nameof(ChatBubblePaletteId),
        typeof(string),
        typeof(ChatPanelControl),
        new PropertyMetadata(ChatBubblePalette.All[0].Id));

    /// <summary>
    /// Get-only commands, each assigned once in the constructor; the detail and clear commands get
    /// their enabled state refreshed by UpdateConversationActionState.
    /// </summary>
    public AsyncRelayCommand ConfirmPasteImageCommand { get; }
    public AsyncRelayCommand FriendDetailCommand { get; }
    public AsyncRelayCommand GroupDetailCommand { get; }
    public AsyncRelayCommand ConversationDetailCommand { get; }
    public AsyncRelayCommand ForwardMessageCommand { get; }
    public AsyncRelayCommand ForwardSelectedMessagesCommand { get; }
    public AsyncRelayCommand ConfirmDeleteSelectedMessagesCommand { get; }
    public AsyncRelayCommand ClearMessagesCommand { get; }
    public AsyncRelayCommand CloseConversationCommand { get; }

    /// <summary>
    /// Space kept around the message list inside its scroll host.
    /// </summary>
    public Thickness MessageScrollPadding { get; } = new(0, 8, 0, 16);

    /// <summary>
    /// The setter calls Bindings.Update because this property raises no change notification, so the
    /// compiled bindings would otherwise keep showing the old open or closed state.
    /// </summary>
    public bool IsMessageSearchPanelOpen
    {
        get => _isMessageSearchPanelOpen;
        private set
        {
            _isMessageSearchPanelOpen = value;
            Bindings.Update();
        }
    }

    /// <summary>
    /// "3/12" while stepping through matches, "无结果" when nothing matched, empty before a search.
    /// </summary>
    public string MessageSearchCounterText { get; private set; } = "";

    private bool _messageLayoutCheckQueued;
    private DispatcherTimer? _userScrollSettlementTimer;

    private const double VoiceCancelDistance = 56;
    private const double VoiceRecoverDistance = 36;

    private ShellViewModel? _viewModel;
    /// <summary>
    /// The getter falls back to AppServices.ShellVM on first read. The setter hooks PropertyChanged
    /// so emoji and sticker changes re-render their popups and a new selected conversation
    /// refreshes the command states.
    /// </summary>
    public ShellViewModel ViewModel
    {
        get => _viewModel ?? (_viewModel = AppServices.ShellVM);
        set
        {
            _viewModel = value;
            value.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(ShellViewModel.EmojiItems)) RenderEmojiPopup();
                else if (e.PropertyName == nameof(ShellViewModel.StickerPacks)) RenderStickerPopup();
                else if (e.PropertyName == nameof(ShellViewModel.SelectedConversation)) UpdateConversationActionState();
            };
        }
    }

    /// <summary>
    /// The private setter is used by ApplyChatBackground, which copies the store's palette id here.
    /// </summary>
    public string ChatBubblePaletteId
    {
        get => (string)GetValue(ChatBubblePaletteIdProperty);
        private set => SetValue(ChatBubblePaletteIdProperty, value);
    }

    public ChatPanelControl()
    {
        // The detail commands are enabled only for conversations that have such a page; the
        // methods they wrap check the same again.
        FriendDetailCommand = new AsyncRelayCommand(ShowFriendDetailAsync,
            () => ViewModel?.SelectedConversation is { IsGroup: false, IsGuest: false, IsSystemNotification: false });
        GroupDetailCommand = new AsyncRelayCommand(ShowGroupDetailAsync, () => ViewModel?.SelectedConversation?.IsGroup == true);
        ConversationDetailCommand = new AsyncRelayCommand(ShowConversationDetailAsync,
            () => ViewModel?.SelectedConversation is { IsGuest: false, IsSystemNotification: false });
        ForwardMessageCommand = new AsyncRelayCommand(ShowForwardMessageDialogAsync);
        ForwardSelectedMessagesCommand = new AsyncRelayCommand(ShowForwardSelectedMessagesDialogAsync);
        ConfirmDeleteSelectedMessagesCommand = new AsyncRelayCommand(ConfirmDeleteSelectedMessagesAsync);
        ClearMessagesCommand = new AsyncRelayCommand(ConfirmClearMessagesAsync, () => ViewModel?.SelectedConversation is not null);
        CloseConversationCommand = new AsyncRelayCommand(CloseConversationAsync);
        // CanPasteClipboardImage is also what TryHandleClipboardAttachmentPasteAsync asks through
        // CanExecute before it takes the image path.
        ConfirmPasteImageCommand = new AsyncRelayCommand(ConfirmPasteImageAsync, CanPasteClipboardImage);
        // MediaPreviewOverlay is a named element created by InitializeComponent, so its events can
        // only be hooked after this call.
        InitializeComponent();

        // The media overlay only raises requests; the actions themselves are the shell's, as for
        // the same actions in the chat-history search dialog.
        MediaPreviewOverlay.CopyImageRequested += async (_, message) =>
        {
            // The shell command is checked before running, so an overlay request for a message the
            // command rejects is ignored.
            if (ViewModel.CopyImageCommand.CanExecute(message))
            {
                await ViewModel.CopyImageCommand.ExecuteAsync(message);
            }
        };
        MediaPreviewOverlay.SaveMediaRequested += async (_, message) =>
        {
            if (ViewModel.SaveAttachmentCommand.CanExecute(message))
            {
                await ViewModel.SaveAttachmentCommand.ExecuteAsync(message);
            }
        };
        MediaPreviewOverlay.ShowInFolderRequested += async (_, message) =>
        {
            if (ViewModel.ShowAttachmentInFolderCommand.CanExecute(message))
            {
                await ViewModel.ShowAttachmentInFolderCommand.ExecuteAsync(message);
            }
        };
        // Locating goes through this control, because it owns the message list's scrolling.
        MediaPreviewOverlay.LocateMessageRequested += async (_, message) => await LocateMessageByIdAsync(message);
        // An image edited in the overlay is sent as a local file into the current conversation.
        MediaPreviewOverlay.SendEditedImageRequested += async (_, filePath) => await ViewModel.SendLocalFileAsync(filePath);
    }

    private CancellationTokenSource? _inlinePanelCloseCts;
    private bool _isEmojiHovering;
    private bool _isStickerHovering;

    private bool _isVoicePointerDown;
    private bool _isVoicePointerInside;
    private bool _isVoiceCancelArmed;
    private bool _isVoiceReleaseInProgress;
    private bool _isVoiceHintVisible;
    private DateTimeOffset _voiceRecordingStartedAt;
    private DispatcherTimer? _voiceRecordingTimer;
    private bool _isMessageSearchPanelOpen;
    private CancellationTokenSource? _messageSearchCts;
    private readonly List<ChatMessage> _messageSearchResults = [];
    private string _messageSearchKeyword = "";
    private int _messageSearchIndex;
    private CancellationTokenSource? _scrollToBottomCts;
    private CancellationTokenSource? _collectionScrollCts;
    private CancellationTokenSource? _mediaLayoutScrollCts;
    private CancellationTokenSource? _scrollRestoreCts;
    private CancellationTokenSource? _viewportResizeCts;
    private ChatMessage? _bottomScrollAnchor;
    private ConversationScrollState _stableConversationScrollState = new(string.Empty, 0, 0, true);
    private long _activeConversationId;
    private long _pendingScrollRestoreConversationId = -1;
    private bool _isRestoringConversationScroll;
    private bool _isMessageViewportResizing;
    private DateTimeOffset _lastUserMessageScrollAt = DateTimeOffset.MinValue;
    private DateTimeOffset _stickToBottomUntil = DateTimeOffset.MinValue;
    private long _stickToBottomConversationId;
    private bool _isProgrammaticMessageScroll;
    private bool _isPrependingOlderMessages;
    private bool _userMessageScrollGesture;
    private long _messageScrollInteractionVersion;
    private long _messageLayoutRevision;
    private int _pendingIncomingMessages;
    private bool _isLoadingOlderMessagesFromScroll;
    private bool _isHandlingComposerPaste;
    private DateTimeOffset _lastComposerPasteHandledAt = DateTimeOffset.MinValue;
    private DateTimeOffset _suppressTopHistoryLoadUntil = DateTimeOffset.MinValue;

    private Task? _voiceStartTask;
    private DateTimeOffset _voicePressedAt;
    private Point _voicePressedPoint;
    private UIElement? _voiceCaptureElement;
    private CancellationTokenSource? _voiceHintCts;

    /// <summary>
    /// Removing before adding leaves exactly one subscription even if this runs more than once; the
    /// background is applied at once so the view does not wait for the next change.
    /// </summary>
    private void SubscribeChatBackground()
    {
        _chatBackgroundStore.Changed -= ChatBackground_Changed;
        _chatBackgroundStore.Changed += ChatBackground_Changed;
        ApplyChatBackground();
    }

    private void UnsubscribeChatBackground()
    {
        _chatBackgroundStore.Changed -= ChatBackground_Changed;
    }

    /// <summary>
    /// The store may raise Changed off the UI thread, so the update is queued on this control's
    /// dispatcher and dropped if the control is no longer loaded by then.
    /// </summary>
    private void ChatBackground_Changed(object? sender, EventArgs e)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            if (IsLoaded) ApplyChatBackground();
        });
    }

    private void ApplyChatBackground()
    {
        ChatWallpaper.SetPreset(_chatBackgroundStore.PresetId, _chatBackgroundStore.Settings.PatternStrength);
        // Wallpaper preset, pattern strength and bubble palette are all read from the store each
        // time, so one call brings all three up to date.
        ChatBubblePaletteId = _chatBackgroundStore.Settings.BubblePaletteId;
    }

    /// <summary>
    /// Returns false when there is no text format, the text is blank, or any step throws; only a
    /// real insertion returns true.
    /// </summary>
    private async Task<bool> PasteClipboardTextAsync()
    {
        try
        {
            var content = Clipboard.GetContent();
            if (!content.Contains(StandardDataFormats.Text))
            {
                return false;
            }

            var text = await content.GetTextAsync();
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            var selectionStart = ComposerBox.SelectionStart;
            var selectionLength = ComposerBox.SelectionLength;
            // The selection is replaced by the clipboard text. For example, with text "abcdef",
            // selection start 2 and length 2, pasting "XY" gives "abXYef" with the caret at 4.
            ComposerBox.Text = ComposerBox.Text.Remove(selectionStart, selectionLength)
                .Insert(selectionStart, text);
            ComposerBox.SelectionStart = selectionStart + text.Length;
            ComposerBox.SelectionLength = 0;
            // Setting Text from code is copied to Draft here so the view model sees the pasted
            // text.
            ViewModel.Draft = ComposerBox.Text;
            return true;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[Pelnorio] Clipboard text paste skipped: {ex}");
            return false;
        }
    }

    private async void ComposerBox_Paste(object sender, TextControlPasteEventArgs e)
    {
        // Marking the event handled stops the TextBox's own paste, so only
        // HandleComposerPasteAsync decides what is inserted or sent.
        e.Handled = true;
        await HandleComposerPasteAsync();
    }

    private async Task HandleComposerPasteAsync()
    {
        // Clipboard formats can expand into multiple TextControl paste notifications.
        // Treat one Ctrl+V as one command, otherwise language/emoji/composite text
        // clipboard payloads can cause the same paste path to run repeatedly.
        var now = DateTimeOffset.Now;
        // A paste is dropped while another is running or within 600 ms of the last one. For
        // example, a second notification 200 ms after the first is ignored, while a real Ctrl+V
        // 700 ms after the previous paste finished goes through.
        if (_isHandlingComposerPaste || now - _lastComposerPasteHandledAt < TimeSpan.FromMilliseconds(600))
        {
            return;
        }

        _isHandlingComposerPaste = true;
        _lastComposerPasteHandledAt = now;
        try
        {
            // An attachment path that took the paste, even one the user cancelled, ends here so
            // the clipboard text is not also inserted.
            if (await TryHandleClipboardAttachmentPasteAsync())
            {
                return;
            }
            await PasteClipboardTextAsync();
        }
        catch (Exception ex)
        {
            ShowPasteError(ex);
        }
        finally
        {
            // The timestamp is set again on completion, so the 600 ms window counts from the end
            // of a paste that waited on a dialog, not from its start.
            _lastComposerPasteHandledAt = DateTimeOffset.Now;
            _isHandlingComposerPaste = false;
        }
    }

    /// <summary>
    /// Returns true whenever files or an image were found, including when the user declined or
    /// sending failed; false means the caller should paste text.
    /// </summary>
    private async Task<bool> TryHandleClipboardAttachmentPasteAsync()
    {
        // Clipboard images and native Explorer files must both follow the same "preview
        // before sending" path. If no attachment-like clipboard content exists, return false
        // so the caller can continue with normal text paste.
        if (await TryPasteClipboardFilesAsync())
        {
            return true;
        }

        // CanExecute is true only with an open conversation and a bitmap on the clipboard.
        if (ConfirmPasteImageCommand.CanExecute(null))
        {
            await ConfirmPasteImageAsync();
            return true;
        }

        return false;
    }

    private async Task<bool> TryPasteClipboardFilesAsync()
    {
        // This supports pasting files copied in File Explorer, including cut files when the
        // clipboard exposes them as StorageItems rather than a plain image. Only files that
        // already exist on disk are eligible; otherwise we let text/image fallback continue.
        if (ViewModel.SelectedConversation is null || !ViewModel.CanAttachFile)
        {
            return false;
        }

        DataPackageView content;
        try
        {
            // A clipboard that cannot be read counts as holding no files.
            content = Clipboard.GetContent();
        }
        catch
        {
            return false;
        }

        string[] filePaths;
        try
        {
            filePaths = await GetDroppedFilePathsAsync(content);
        }
        catch
        {
            return false;
        }

        if (filePaths.Length == 0)
        {
            return false;
        }

        // After file paths are found the paste is always reported as handled, even if the
        // confirmation throws or is declined, so file names are never pasted as text.
        bool confirmed;
        try
        {
            confirmed = await ConfirmSendDroppedFilesAsync(filePaths);
        }
        catch (Exception ex)
        {
            ShowPasteError(ex);
            return true;
        }

        if (!confirmed)
        {
            return true;
        }

        // Files are sent one at a time in clipboard order; a failure shows an error for that file
        // and the loop goes on with the next.
        foreach (var filePath in filePaths)
        {
            try
            {
                await ViewModel.SendLocalFileAsync(filePath);
            }
            catch (Exception ex)
            {
                ShowPasteError(ex);
            }
        }

        return true;
    }

    /// <summary>
    /// Being async void, its errors cannot reach a caller, so any failure to show the dialog is
    /// swallowed. A blank exception message is replaced by a generic hint to copy again.
    /// </summary>
    private async void ShowPasteError(Exception ex)
    {
        try
        {
            var dialog = new ContentDialog
            {
                Title = "粘贴失败",
                Content = string.IsNullOrWhiteSpace(ex.Message)
                    ? "剪贴板内容无法发送，请重新复制后再试。"
                    : ex.Message,
                CloseButtonText = "知道了",
                XamlRoot = XamlRoot
            };
            await ContentDialogQueue.ShowAsync(dialog);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Win32 clipboard and file-drop functions used by GetClipboardFileDropPaths.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool OpenClipboard(IntPtr hWndNewOwner);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool CloseClipboard();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr GetClipboardData(uint uFormat);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern uint DragQueryFile(IntPtr hDrop, uint iFile, StringBuilder? lpszFile, uint cch);

    /// <summary>
    /// Returns only paths of files that exist on disk, and an empty array when the clipboard cannot
    /// be opened or holds no file drop.
    /// </summary>
    private static string[] GetClipboardFileDropPaths()
    {
        // Windows Forms clipboard APIs belong to the STA GUI thread in packaged WinUI apps.
        // Use Win32 clipboard APIs directly so native file copies are detected even when
        // Windows exposes CF_HDROP without WinRT StorageItems.
        if (!OpenClipboard(IntPtr.Zero))
        {
            return Array.Empty<string>();
        }

        try
        {
            // CF_HDROP is the standard Win32 clipboard format for a list of dropped files.
            const uint CF_HDROP = 15;
            var handle = GetClipboardData(CF_HDROP);
            if (handle == IntPtr.Zero)
            {
                return Array.Empty<string>();
            }

            // Passing uint.MaxValue as the index asks DragQueryFile for the number of files
            // instead of a name.
            var fileCount = DragQueryFile(handle, uint.MaxValue, null, 0);
            if (fileCount == 0)
            {
                return Array.Empty<string>();
            }

            var paths = new List<string>((int)fileCount);
            for (uint i = 0; i < fileCount; i++)
            {
                // With a null buffer DragQueryFile returns the name length without the terminator,
                // so the buffer below gets one extra character for it.
                var pathLength = DragQueryFile(handle, i, null, 0);
                if (pathLength == 0)
                {
                    continue;
                }

                var buffer = new StringBuilder((int)pathLength + 1);
                DragQueryFile(handle, i, buffer, (uint)buffer.Capacity);
                var path = buffer.ToString();
                // Blank or missing paths are skipped, so the result can be shorter than fileCount.
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    paths.Add(path);
                }
            }

            return paths.ToArray();
        }
        finally
        {
            // Runs on every path after a successful OpenClipboard, so the clipboard is released
            // even when no drop data is found.
            CloseClipboard();
        }
    }

    /// <summary>
    /// An image paste needs an open conversation and a bitmap on the clipboard. A clipboard that
    /// another program holds counts as no image, so the paste goes on as text.
    /// </summary>
    private bool CanPasteClipboardImage()
    {
        try
        {
            return ViewModel?.SelectedConversation is not null &&
                Clipboard.GetContent().Contains(StandardDataFormats.Bitmap);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The bitmap is first saved to a file so the confirmation can preview it; any failure while
    /// saving, including cancellation, ends the paste silently.
    /// </summary>
    private async Task ConfirmPasteImageAsync()
    {
        if (ViewModel.SelectedConversation is null)
        {
            return;
        }

        string? filePath;
        try
        {
            filePath = await ViewModel.SaveClipboardImageToFileAsync();
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(filePath))
        {
            var dialog = CreateSendConfirmDialog("发送粘贴图片", BuildImageConfirmPreview([filePath]));

            if (await ContentDialogQueue.ShowAsync(dialog) == ContentDialogResult.Primary)
            {
                await ViewModel.SendLocalFileAsync(filePath);
                return;
            }

            // Declining the image falls back to pasting any clipboard text instead, so the
            // keystroke still does something.
            await PasteClipboardTextAsync();
        }
    }

    /// <summary>
    /// Repeats FriendDetailCommand's conditions because this method is also reached through
    /// ShowConversationDetailAsync and the public shell entry.
    /// </summary>
    private async Task ShowFriendDetailAsync()
    {
        var conv = ViewModel.SelectedConversation;
        if (conv is null || conv.IsGroup || conv.IsGuest || conv.IsSystemNotification)
        {
            return;
        }

        await ShowFriendDetailByUserIdAsync(conv.TargetId);
    }

    private async Task ShowFriendDetailByUserIdAsync(long userId)
    {
        // Ids of zero or below are ignored, so a missing member or target id opens no dialog.
        if (userId <= 0)
        {
            return;
        }

        var detailViewModel = new FriendDetailViewModel(ViewModel, userId);
        var detailControl = new FriendDetailDialog(detailViewModel);
        // The detail control builds its own host dialog, which the handlers below hide before
        // their follow-up action.
        var dialog = detailControl.CreateHostDialog(XamlRoot);

        // Each action hides this dialog before it opens the next one.
        detailControl.SearchMessagesRequested += async (_, _) =>
        {
            dialog.Hide();
            await OpenDetailMessageSearchDialogAsync();
        };
        detailControl.ClearMessagesRequested += async (_, _) =>
        {
            dialog.Hide();
            await ConfirmClearMessagesAsync();
        };
        detailControl.AvatarPreviewRequested += async (_, avatarUrl) =>
        {
            dialog.Hide();
            await ShowInlineImagePreviewAsync(avatarUrl);
        };

        await ContentDialogQueue.ShowAsync(dialog);
    }

    private async Task OpenMessageSearchPanelAsync()
    {
        await OpenHeaderMessageSearchAsync();
    }

    private void CloseMessageSearchPanel()
    {
        CloseHeaderMessageSearch();
    }

    private void CloseMessageSearchButton_Click(object sender, RoutedEventArgs e)
    {
        CloseMessageSearchPanel();
    }

    private async void MessageSearchButton_Click(object sender, RoutedEventArgs e)
    {
        await OpenMessageSearchPanelAsync();
    }

    /// <summary>
    /// Setting the property first makes the panel visible; focusing waits one render so the box has
    /// been laid out and can take focus.
    /// </summary>
    private async Task OpenHeaderMessageSearchAsync()
    {
        IsMessageSearchPanelOpen = true;
        // The box is focused once the panel has been laid out; a collapsed box takes no focus.
        await WaitForNextRenderAsync();
        MessageSearchBox.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Cancels any search scroll still running and clears keyword, results and counter, so the next
    /// Enter starts a fresh search.
    /// </summary>
    private void CloseHeaderMessageSearch()
    {
        _messageSearchCts?.Cancel();
        _messageSearchCts?.Dispose();
        _messageSearchCts = null;
        _messageSearchResults.Clear();
        _messageSearchKeyword = "";
        MessageSearchBox.Text = "";
        MessageSearchCounterText = "";
        IsMessageSearchPanelOpen = false;
    }

    /// <summary>
    /// Enter searches the loaded messages of this conversation, newest first, and each further
    /// Enter with the same text moves to the next older match; Escape closes the panel.
    /// </summary>
    private async void MessageSearchBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Escape)
        {
            e.Handled = true;
            CloseMessageSearchPanel();
            return;
        }

        if (e.Key != VirtualKey.Enter)
        {
            return;
        }

        e.Handled = true;
        var keyword = MessageSearchBox.Text.Trim();
        if (keyword.Length == 0)
        {
            // An empty box clears earlier results and the counter instead of searching.
            _messageSearchResults.Clear();
            _messageSearchKeyword = "";
            MessageSearchCounterText = "";
            Bindings.Update();
            return;
        }

        // A changed keyword rebuilds the list from FilteredMessages with a case-insensitive match
        // on TextContent, in reverse order. The index starts at -1 so the first step lands on
        // entry 0. Repeating the same keyword reuses the old list even if messages changed.
        if (!string.Equals(keyword, _messageSearchKeyword, StringComparison.Ordinal))
        {
            _messageSearchKeyword = keyword;
            _messageSearchIndex = -1;
            _messageSearchResults.Clear();
            _messageSearchResults.AddRange(ViewModel.FilteredMessages
                .Where(message => message.TextContent.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                .Reverse());
        }

        if (_messageSearchResults.Count == 0)
        {
            MessageSearchCounterText = "无结果";
            Bindings.Update();
            return;
        }

        // Past the oldest match the search starts again at the newest.
        _messageSearchIndex = (_messageSearchIndex + 1) % _messageSearchResults.Count;
        MessageSearchCounterText = $"{_messageSearchIndex + 1}/{_messageSearchResults.Count}";
        Bindings.Update();

        // A newer search or closing the panel cancels this one, so only the latest step scrolls.
        _messageSearchCts?.Cancel();
        _messageSearchCts?.Dispose();
        var cts = new CancellationTokenSource();
        _messageSearchCts = cts;
        // The step's own token is passed, so a newer step or CloseHeaderMessageSearch can cancel
        // the locate in flight.
        await LocateMessageAsync(_messageSearchResults[_messageSearchIndex], cts.Token);
    }

    /// <summary>
    /// The detail commands depend on the kind of the selected conversation, so their buttons are
    /// re-evaluated whenever the selection changes.
    /// </summary>
    private void UpdateConversationActionState()
    {
        // Each command re-reads its CanExecute lambda against the new selection.
        FriendDetailCommand.RaiseCanExecuteChanged();
        GroupDetailCommand.RaiseCanExecuteChanged();
        ConversationDetailCommand.RaiseCanExecuteChanged();
        ClearMessagesCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// 页面壳：关闭窗口前保存当前会话的阅读位置。
    /// </summary>
    public void PersistConversationScrollPosition()
    {
        // The state is recorded first and then flushed, so the saved positions include the current
        // conversation.
        SaveCurrentConversationScrollState();
        _viewModel?.ScrollPositions?.Flush();
    }

    /// <summary>
    /// 会话详情：好友跳转好友资料页，群聊跳转群资料页。
    /// </summary>
    private Task ShowConversationDetailAsync()
    {
        var conv = ViewModel.SelectedConversation;
        if (conv is null || conv.IsGuest || conv.IsSystemNotification)
        {
            return Task.CompletedTask;
        }

        // Groups open the group page and everything else the friend page; guest and
        // system-notification conversations were already ruled out above.
        return ViewModel.SelectedConversation?.IsGroup == true
            ? ShowGroupDetailAsync()
            : ShowFriendDetailAsync();
    }

    /// <summary>
    /// Its handlers route the avatar, search and clear actions back to the same methods the friend
    /// and group dialogs use.
    /// </summary>
    private async Task ShowPrivateChatDetailAsync()
    {
        var conv = ViewModel.SelectedConversation;
        if (conv is null || conv.IsGroup || conv.IsGuest || conv.IsSystemNotification)
        {
            return;
        }

        var detailControl = new PrivateChatDetailControl(ViewModel);
        var dialog = new ContentDialog
        {
            Title = "聊天详情",
            Content = detailControl,
            Background = (Brush)Application.Current.Resources["SolidBackgroundFillColorBaseBrush"],
            CloseButtonText = "关闭",
            XamlRoot = XamlRoot
        };

        detailControl.AvatarRequested += async (_, _) =>
        {
            dialog.Hide();
            await ShowFriendDetailAsync();
        };
        detailControl.SearchMessagesRequested += async (_, _) =>
        {
            dialog.Hide();
            await OpenDetailMessageSearchDialogAsync();
        };
        detailControl.ClearMessagesRequested += async (_, _) =>
        {
            dialog.Hide();
            await ConfirmClearMessagesAsync();
        };

        await ContentDialogQueue.ShowAsync(dialog);
    }

    /// <summary>
    /// 页面壳：好友资料入口。
    /// </summary>
    public Task ShowSelectedFriendDetailAsync()
    {
        return ShowFriendDetailAsync();
    }

    /// <summary>
    /// 页面壳：搜索聊天记录入口。
    /// </summary>
    public Task OpenMessageSearchFromDetailAsync()
    {
        return OpenDetailMessageSearchDialogAsync();
    }

    /// <summary>
    /// 页面壳：清空聊天记录入口。
    /// </summary>
    public Task ConfirmClearMessagesFromDetailAsync()
    {
        return ConfirmClearMessagesAsync();
    }

    private async Task ShowGroupDetailAsync()
    {
        var conv = ViewModel.SelectedConversation;
        if (conv is null || !conv.IsGroup)
        {
            return;
        }

        // Falls back to ConvId when TargetId is not positive; for example, TargetId 0 with ConvId
        // 42 opens group 42.
        var groupId = conv.TargetId > 0 ? conv.TargetId : conv.ConvId;
        var groupViewModel = new GroupDetailViewModel(ViewModel, groupId);
        var detailControl = new GroupDetailDialog(groupViewModel);
        var dialog = new ContentDialog
        {
            Content = detailControl,
            Padding = new Thickness(0),
            Background = (Brush)Application.Current.Resources["SolidBackgroundFillColorBaseBrush"],
            IsPrimaryButtonEnabled = false,
            IsSecondaryButtonEnabled = false,
            XamlRoot = XamlRoot
        };

        // Resource overrides remove the dialog's default padding and margin and keep its width
        // between 360 and 480.
        dialog.Resources["ContentDialogPadding"] = new Thickness(0);
        dialog.Resources["ContentDialogContentMargin"] = new Thickness(0);
        dialog.Resources["ContentDialogMinWidth"] = 360.0;
        dialog.Resources["ContentDialogMaxWidth"] = 480.0;

        // The group control has its own close action, since this dialog sets no button text.
        detailControl.CloseRequested += (_, _) => dialog.Hide();
        detailControl.SearchMessagesRequested += async (_, _) =>
        {
            dialog.Hide();
            await OpenDetailMessageSearchDialogAsync();
        };
        detailControl.ClearMessagesRequested += async (_, _) =>
        {
            dialog.Hide();
            await ConfirmClearMessagesAsync();
        };
        detailControl.MemberProfileRequested += async (_, userId) =>
        {
            dialog.Hide();
            await ShowFriendDetailByUserIdAsync(userId);
        };
        detailControl.AvatarPreviewRequested += async (_, avatarUrl) =>
        {
            dialog.Hide();
            await ShowInlineImagePreviewAsync(avatarUrl);
        };

        await ContentDialogQueue.ShowAsync(dialog);
    }

    private async void EndGuestConversationButton_Click(object sender, RoutedEventArgs e)
    {
        var conversation = ViewModel.SelectedConversation;
        if (conversation is null || !conversation.IsGuest)
        {
            return;
        }

        // Close is the default button, so pressing Enter does not end the session by accident.
        var dialog = new ContentDialog
        {
            Title = "结束访客会话",
            Content = $"确定结束与 {conversation.DisplayName} 的访客会话吗？结束后访客将不能继续通过当前会话沟通。",
            PrimaryButtonText = "结束会话",
            CloseButtonText = "取消",
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = XamlRoot
        };
        if (await ContentDialogQueue.ShowAsync(dialog) != ContentDialogResult.Primary)
        {
            return;
        }

        try
        {
            // A failure is reported as a user notice with the exception message instead of a
            // dialog.
            await ViewModel.EndGuestChatByOwnerAsync(conversation.ConvId);
        }
        catch (Exception exception)
        {
            ViewModel.ShowUserNotice("结束访客会话失败：" + exception.Message);
        }
    }
}
