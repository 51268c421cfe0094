/*
 * Searches the conversation that was selected when the view model was created. Each change of
 * SearchText or TypeFilter starts RefreshAsync. RefreshAsync cancels the previous run, asks the
 * shell for messages matching the text, keeps those of the chosen kind, and rebuilds Results with
 * a header on the first item of each month. Only the newest run may clear IsBusy and raise the
 * empty-state properties, so a superseded run cannot overwrite the view.
 * DetailMessageSearchResultItem turns one ChatMessage into the labels a list row or media tile
 * binds to.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using DraviNia.Models;

namespace DraviNia.ViewModels;

/// <summary>
/// Chat-history search of the selected conversation, by text and by kind: all, images and
/// videos (a tile grid), files, links. Results are grouped by month, newest first.
/// </summary>
public sealed partial class DetailMessageSearchViewModel : ObservableObject, IDisposable
{
    private readonly ShellViewModel _shell;
    /// <summary>
    /// Read once, so a later change of selection does not move the search. With nothing selected it
    /// is 0.
    /// </summary>
    private readonly long _convId;
    private CancellationTokenSource? _refreshCts;
    private string _searchText = "";
    private string _typeFilter = "All";
    private string _statusText = "";
    private bool _isBusy;

    public DetailMessageSearchViewModel(ShellViewModel shell)
    {
        _shell = shell;
        _convId = shell.SelectedConversation?.ConvId ?? 0;
    }

    public ObservableCollection<DetailMessageSearchResultItem> Results { get; } = new();

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value ?? ""))
                _ = RefreshAsync(true);
        }
    }

    /// <summary>"All", "Media", "File" or "Link", the Tag of the dialog's tabs.</summary>
    public string TypeFilter
    {
        get => _typeFilter;
        set
        {
            // Null falls back to "All". An unchanged value returns before any refresh.
            if (!SetProperty(ref _typeFilter, value ?? "All"))
                return;
            OnPropertyChanged(nameof(IsMediaResultMode));
            OnPropertyChanged(nameof(IsListResultMode));
            // A tab change searches at once, without the typing delay.
            _ = RefreshAsync(false);
        }
    }

    public bool IsMediaResultMode => TypeFilter == "Media";
    public bool IsListResultMode => !IsMediaResultMode;

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
                OnPropertyChanged(nameof(IsEmpty));
        }
    }

    public bool IsEmpty => !IsBusy && Results.Count == 0;

    public string EmptyTitle => string.IsNullOrWhiteSpace(SearchText) ? "暂无聊天记录" : "没有找到相关记录";

    public string EmptyDescription => TypeFilter switch
    {
        "Media" => "这个会话里还没有图片或视频",
        "File" => "这个会话里还没有文件",
        "Link" => "这个会话里还没有链接",
        _ => string.IsNullOrWhiteSpace(SearchText) ? "发送的消息会显示在这里" : "换个关键词试试"
    };

    public string StatusText
    {
        get => _statusText;
        private set => SetProperty(ref _statusText, value);
    }

    /// <summary>Runs the search again; typing waits a moment so only the last keystroke searches.</summary>
    public async Task RefreshAsync(bool debounce)
    {
        // Cancelling the older run also ends its pending delay, which then leaves through the
        // OperationCanceledException catch.
        _refreshCts?.Cancel();
        var cts = new CancellationTokenSource();
        _refreshCts = cts;
        try
        {
            if (debounce)
                await Task.Delay(300, cts.Token);
            IsBusy = true;
            StatusText = "正在搜索...";
            // The shell call gets no token, so it runs to the end; the check below throws away
            // results that a newer run has superseded.
            var messages = await _shell.SearchMessagesAsync(_convId, SearchText);
            if (cts.IsCancellationRequested)
                return;

            Results.Clear();
            var previousGroup = "";
            // The kind filter runs here, on the returned messages, not in the shell query.
            foreach (var message in messages.Where(MatchesType))
            {
                // Only the Link tab looks up a link. On other tabs PrimaryLink is empty, so a text
                // message containing a link is labelled as a plain message there.
                var item = new DetailMessageSearchResultItem(message, TypeFilter == "Link" ? FindLink(message) : "");
                // Headers come from comparing each item with the one before it. Month labels A, A,
                // B give headers on the first and third items. Labels A, B, A would give a header
                // on all three.
                item.ShowGroupHeader = item.DateGroupLabel != previousGroup;
                previousGroup = item.DateGroupLabel;
                Results.Add(item);
            }
            StatusText = Results.Count == 0 ? "" : $"共 {Results.Count} 条";
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            StatusText = "搜索失败：" + exception.Message;
        }
        finally
        {
            // Only the run still registered may finish the busy state. After Dispose nulls the
            // field, no run matches, so nothing is raised.
            if (ReferenceEquals(_refreshCts, cts))
            {
                IsBusy = false;
                OnPropertyChanged(nameof(IsEmpty));
                OnPropertyChanged(nameof(EmptyTitle));
                OnPropertyChanged(nameof(EmptyDescription));
            }
        }
    }

    /// <summary>
    /// Any other TypeFilter value is treated as "All".
    /// </summary>
    private bool MatchesType(ChatMessage message) => TypeFilter switch
    {
        "Media" => message.IsImage || message.IsVideo,
        "File" => message.IsFile,
        "Link" => FindLink(message).Length > 0,
        _ => true
    };

    private static string FindLink(ChatMessage message) =>
        message.NormalizedMessageType == "text" ? LinkPattern().Match(message.TextContent).Value : "";

    [GeneratedRegex(@"https?://[^\s<>""']+", RegexOptions.IgnoreCase)]
    private static partial Regex LinkPattern();

    public void Dispose()
    {
        _refreshCts?.Cancel();
        _refreshCts = null;
    }
}

/// <summary>One search hit as the list row or the media tile shows it.</summary>
public sealed class DetailMessageSearchResultItem
{
    public DetailMessageSearchResultItem(ChatMessage message, string primaryLink)
    {
        Message = message;
        PrimaryLink = primaryLink;
    }

    public ChatMessage Message { get; }

    public bool ShowGroupHeader { get; set; }

    /// <summary>
    /// Timestamp is read as Unix milliseconds and shown in the machine's local time zone.
    /// </summary>
    private DateTime LocalTime => DateTimeOffset.FromUnixTimeMilliseconds(Message.Timestamp).LocalDateTime;

    /// <summary>
    /// Acts as the month grouping key: year, then month without a leading zero.
    /// </summary>
    public string DateGroupLabel => LocalTime.ToString("yyyy年M月");
    public string GroupHeaderLabel => DateGroupLabel;
    public string TimeLabel => LocalTime.ToString("M/d HH:mm");
    public string FullTimeLabel => LocalTime.ToString("yyyy-MM-dd HH:mm:ss");
    public string SenderLabel => Message.SenderLabel;

    public string KindLabel => Message.NormalizedMessageType switch
    {
        "image" => "图片",
        "video" => "视频",
        "file" => "文件",
        "voice" => "语音",
        "sticker" => "贴纸",
        _ => HasLink ? "链接" : "消息"
    };

    public string PrimaryLink { get; }
    public bool HasLink => !string.IsNullOrWhiteSpace(PrimaryLink);

    /// <summary>Text hits show their text; attachments show a card instead.</summary>
    public bool IsTextPreviewVisible => !IsBubbleResult && !string.IsNullOrWhiteSpace(PreviewText);
    public string PreviewText => Message.DisplayContent;

    /// <summary>
    /// Any message with an attachment shows as a card instead of a text preview.
    /// </summary>
    public bool IsBubbleResult => Message.HasAttachment;
    public string BubbleTitle => Message.IsFile ? Message.AttachmentFileName : Message.DisplayContent;
    public string BubbleSubtitle => Message.IsFile ? Message.AttachmentSizeLabel : "";
    public bool HasBubbleSubtitle => !string.IsNullOrWhiteSpace(BubbleSubtitle);
    /// <summary>
    /// Always false, so the card never asks for a thumbnail.
    /// </summary>
    public bool HasBubbleThumbnail => false;
    public string BubbleGlyph => Message.IsFile ? Message.AttachmentIconGlyph : MediaGlyph;

    public bool IsVideo => Message.IsVideo;
    public bool IsVisualTile => Message.IsImage || Message.IsVideo;
    public bool IsFileTile => Message.IsFile;
    /// <summary>Tiles show a glyph in place of a picture; the thumbnail is left to the media caches.</summary>
    public bool HasThumbnail => false;
    public bool ShowVisualPlaceholder => IsVisualTile && !HasThumbnail;
    public string MediaGlyph => Message.IsVideo ? "\uE714" : "\uEB9F";
    public string FileIconGlyph => Message.AttachmentIconGlyph;
    public string FileNameLabel => Message.AttachmentFileName;
    public string FileInlineMetaLabel => Message.AttachmentSizeLabel;
    public string FileKindLabel => Message.AttachmentKindLabel;
}
