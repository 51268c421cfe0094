/*
 * Runs a combined search each time SearchText changes. After a 300 ms pause it lists matching
 * conversations from the shell, then friends with no private chat already listed, then up to 50
 * hits from the shell's message search. Each search cancels and replaces the previous one's
 * cancellation source, so only the newest text fills FilteredResults. Selecting a result opens it
 * through the shell according to whether it carries a Friend, a Message or a Conversation, and
 * raises Opened on success. GlobalSearchResultItem builds the row text for each kind.
 */
using System.Collections.ObjectModel;
using DraviNia.Models;
using DraviNia.Utilities;

namespace DraviNia.ViewModels;

/// <summary>
/// Searches conversations, friends and chat history at once; picking a result opens its chat
/// (and, for a message, finds it there) and raises Opened.
/// </summary>
public sealed class GlobalSearchViewModel : ObservableObject
{
    /// <summary>
    /// Caps message hits only; conversation and friend hits are not limited.
    /// </summary>
    private const int MaxMessageResults = 50;
    private readonly ShellViewModel _shell;
    /// <summary>
    /// The source of the newest search. An older search compares its own source against this one to
    /// learn it was superseded.
    /// </summary>
    private CancellationTokenSource? _searchCts;
    private string _searchText = "";
    private string _status = "输入关键词搜索会话、联系人和聊天记录";
    private bool _isOpening;
    private GlobalSearchResultItem? _selectedResult;

    public GlobalSearchViewModel(ShellViewModel shell)
    {
        _shell = shell;
        ClearSearchCommand = new AsyncRelayCommand(() =>
        {
            SearchText = "";
            return Task.CompletedTask;
        });
    }

    /// <summary>Raised after a picked result has been opened, so the dialog can close.</summary>
    public event EventHandler? Opened;

    public ObservableCollection<GlobalSearchResultItem> FilteredResults { get; } = new();

    public AsyncRelayCommand ClearSearchCommand { get; }

    public string SearchText
    {
        get => _searchText;
        set
        {
            // The returned task is discarded, so a failure surfaces only through Status.
            if (SetProperty(ref _searchText, value ?? ""))
                _ = SearchAsync(debounce: true);
        }
    }

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    public bool IsEmpty => FilteredResults.Count == 0;

    public bool IsOpening
    {
        get => _isOpening;
        private set => SetProperty(ref _isOpening, value);
    }

    public GlobalSearchResultItem? SelectedResult
    {
        get => _selectedResult;
        set
        {
            var previous = _selectedResult;
            if (!SetProperty(ref _selectedResult, value))
                return;
            // The previous row is unmarked and the new one marked, so at most one row shows as
            // selected.
            if (previous is not null)
                previous.IsSelected = false;
            if (value is not null)
            {
                value.IsSelected = true;
                // Picking a row opens it at once. Choosing the same row again does not reopen it,
                // because SetProperty reports no change.
                _ = OpenAsync(value);
            }
        }
    }

    public async Task SearchAsync(bool debounce)
    {
        // Cancelling the previous source aborts its delay, or makes it stop once its message
        // search returns. The new source is also kept in a local, so later replacements don't
        // disturb this search's own checks.
        _searchCts?.Cancel();
        var cts = new CancellationTokenSource();
        _searchCts = cts;
        var keyword = SearchText.Trim();
        try
        {
            if (debounce)
                await Task.Delay(300, cts.Token);
            // Results are cleared only after the delay, so the old list stays visible while the
            // user types.
            FilteredResults.Clear();
            if (keyword.Length == 0)
            {
                Status = "输入关键词搜索会话、联系人和聊天记录";
                return;
            }

            Status = "正在搜索...";
            foreach (var conversation in _shell.Conversations.Where(item => !item.IsSystemNotification && PinyinSearch.Matches(item.DisplayName, keyword)))
                FilteredResults.Add(GlobalSearchResultItem.ForConversation(conversation));
            // Skips a friend when a private, non-group conversation with that friend's id is
            // already listed. A friend with an open chat therefore appears once, as the
            // conversation.
            foreach (var friend in _shell.Contacts.Where(item => PinyinSearch.Matches(item.DisplayName, keyword)
                         && FilteredResults.All(result => result.Conversation?.TargetId != item.FriendId || result.Conversation.IsGroup)))
                FilteredResults.Add(GlobalSearchResultItem.ForFriend(friend));

            // The shell's message search is not given the token, so a superseded search is
            // detected after it returns rather than aborted.
            var messages = await _shell.SearchMessagesAsync(0, keyword);
            if (cts.IsCancellationRequested)
                return;
            foreach (var message in messages.Take(MaxMessageResults))
            {
                // A message whose conversation isn't in the shell's list still shows, named by its
                // sender.
                var conversation = _shell.Conversations.FirstOrDefault(item => item.ConvId == message.ConvId);
                FilteredResults.Add(GlobalSearchResultItem.ForMessage(message, conversation));
            }
            Status = FilteredResults.Count == 0 ? "没有找到相关结果" : $"找到 {FilteredResults.Count} 个结果";
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            Status = "搜索失败：" + exception.Message;
        }
        finally
        {
            // Only the newest search announces IsEmpty, so a superseded one doesn't report on a
            // list that a newer search is refilling.
            if (ReferenceEquals(_searchCts, cts))
                OnPropertyChanged(nameof(IsEmpty));
        }
    }

    private async Task OpenAsync(GlobalSearchResultItem result)
    {
        try
        {
            IsOpening = true;
            if (result.Friend is not null)
                await _shell.OpenFriendChatAsync(result.Friend.FriendId);
            else if (result.Message is not null)
            {
                // A located message is highlighted. If it can't be found, the user gets a notice,
                // but Opened is still raised and the dialog closes.
                if (await _shell.FindMessageForLocateAsync(result.Message) is { } found)
                    found.IsHighlighted = true;
                else
                    _shell.ShowUserNotice("没有定位到这条聊天记录，较久的历史可能还没有同步或缓存到本机。");
            }
            else if (result.Conversation is not null)
            {
                // Switches the shell to the chat section before selecting the conversation.
                _shell.ActivateChatSection();
                await _shell.SelectConversationAsync(result.Conversation);
            }
            Opened?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Opened is skipped on failure, so the dialog stays open and shows the error.
            Status = "打开失败：" + exception.Message;
        }
        finally
        {
            IsOpening = false;
        }
    }
}

/// <summary>One global search hit: a conversation, a friend or a message.</summary>
public sealed class GlobalSearchResultItem : ObservableObject
{
    private bool _isSelected;

    /// <summary>
    /// Rows come only from the factories below. ForMessage sets Conversation too, which is why
    /// OpenAsync checks Friend and Message before Conversation.
    /// </summary>
    private GlobalSearchResultItem(string kindLabel, string name, string preview, string detail)
    {
        KindLabel = kindLabel;
        Name = name;
        Preview = preview;
        Detail = detail;
    }

    public ConversationItem? Conversation { get; private init; }
    public FriendItem? Friend { get; private init; }
    public ChatMessage? Message { get; private init; }

    public string KindLabel { get; }
    public string Name { get; }
    public string Preview { get; }
    public string Detail { get; }
    /// <summary>
    /// First character of the name, with a fixed character when the name is blank.
    /// </summary>
    public string Initial => string.IsNullOrWhiteSpace(Name) ? "搜" : Name[..1];

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public static GlobalSearchResultItem ForConversation(ConversationItem conversation) =>
        new(conversation.IsGroup ? "群聊" : "会话", conversation.DisplayName, conversation.LastMessage, conversation.TimeLabel)
        {
            Conversation = conversation
        };

    public static GlobalSearchResultItem ForFriend(FriendItem friend) =>
        new("联系人", friend.DisplayName, friend.Username ?? "", $"ID: {friend.FriendId}") { Friend = friend };

    public static GlobalSearchResultItem ForMessage(ChatMessage message, ConversationItem? conversation) =>
        new("聊天记录", conversation?.DisplayName ?? message.SenderLabel, $"{message.SenderLabel}：{message.DisplayContent}",
            DateTimeOffset.FromUnixTimeMilliseconds(message.Timestamp).LocalDateTime.ToString("yyyy-MM-dd HH:mm"))
        {
            Message = message,
            Conversation = conversation
        };
}
