/*
 * Builds the forwarding targets once, at construction. Recent chats come newest first, minus
 * system notifications and guests, with groups also placed in the group list. The shell's contacts
 * are mapped to their private conversations. All three lists share ForwardTargetItem instances
 * through _targets, keyed by conversation id, so a tick anywhere shows in every list and counts
 * once. ApplyFilter rebuilds the bound collections for the search, LoadExtendedTargetsAsync swaps
 * in the server's friend list, and ForwardAsync hands the picked conversations and the messages to
 * the shell. Dispose unhooks the change handlers and makes a pending friend load drop its result.
 */
using System.Collections.ObjectModel;
using DraviNia.Models;
using DraviNia.Utilities;
using Microsoft.UI.Xaml.Media;

namespace DraviNia.ViewModels;

/// <summary>
/// Picks where one or more messages are forwarded: recent chats, friends (A–Z with letter
/// headers) and groups, narrowed by a search; every pick gets a copy of each message.
/// </summary>
public sealed class ForwardMessageViewModel : ObservableObject, IDisposable
{
    private readonly ShellViewModel _shell;
    private readonly IReadOnlyList<ChatMessage> _messages;
    /// <summary>One item per conversation, so a chat listed under recent and friends is picked once.</summary>
    private readonly Dictionary<long, ForwardTargetItem> _targets = new();
    private readonly List<ForwardTargetItem> _recentTargets = new();
    private readonly List<ForwardTargetItem> _groupTargets = new();
    private readonly List<ForwardTargetItem> _privateTargets = new();
    private string _searchText = "";
    private bool _isBusy;
    private bool _disposed;

    /// <summary>
    /// A single message is forwarded as a one-element array.
    /// </summary>
    public ForwardMessageViewModel(ShellViewModel shell, ChatMessage message) : this(shell, [message])
    {
    }

    public ForwardMessageViewModel(ShellViewModel shell, ChatMessage[] messages)
    {
        _shell = shell;
        _messages = messages;
        ClearSearchCommand = new AsyncRelayCommand(() =>
        {
            SearchText = "";
            return Task.CompletedTask;
        });

        foreach (var conversation in shell.Conversations
                     .Where(item => !item.IsSystemNotification && !item.IsGuest)
                     .OrderByDescending(item => item.UpdatedAt))
        {
            var target = GetOrAddTarget(conversation, null);
            _recentTargets.Add(target);
            if (conversation.IsGroup)
                _groupTargets.Add(target);
        }
        foreach (var friend in shell.Contacts)
            _privateTargets.Add(GetOrAddTarget(_shell.GetFriendConversation(friend), friend));
        ApplyFilter();
    }

    public ObservableCollection<ForwardTargetItem> FilteredRecentTargets { get; } = new();
    public ObservableCollection<ForwardTargetItem> FilteredGroupTargets { get; } = new();
    public ObservableCollection<ForwardTargetGroupEntry> PrivateTargetEntries { get; } = new();
    public ObservableCollection<string> PrivateAlphabetLetters { get; } = new();

    public AsyncRelayCommand ClearSearchCommand { get; }

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value ?? ""))
                ApplyFilter();
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
                OnPropertyChanged(nameof(CanForward));
        }
    }

    public bool IsRecentEmpty => FilteredRecentTargets.Count == 0;
    public bool IsGroupEmpty => FilteredGroupTargets.Count == 0;
    public bool IsPrivateEmpty => PrivateTargetEntries.Count == 0;

    /// <summary>
    /// Counts ticks across all targets, including those hidden by the current search.
    /// </summary>
    public int SelectedTargetCount => _targets.Values.Count(target => target.IsSelected);

    public string SelectedSummary => SelectedTargetCount == 0
        ? $"选择要转发的会话（{_messages.Count} 条消息）"
        : $"已选择 {SelectedTargetCount} 个会话";

    /// <summary>
    /// Recomputed on every read; IsBusy and Target_PropertyChanged raise it whenever an input
    /// changes.
    /// </summary>
    public bool CanForward => SelectedTargetCount > 0 && _messages.Count > 0 && !IsBusy;

    /// <summary>Loads the friend list from the server so friends without a chat yet can be picked.</summary>
    public async Task LoadExtendedTargetsAsync()
    {
        try
        {
            IsBusy = true;
            var friends = await _shell.LoadFriendsAsync();
            // A dialog closed during the load discards the result instead of rebuilding lists
            // nobody shows.
            if (_disposed)
                return;
            // Items come back from _targets by conversation id, so ticks made before the load stay
            // on the reused items.
            _privateTargets.Clear();
            foreach (var friend in friends)
                _privateTargets.Add(GetOrAddTarget(_shell.GetFriendConversation(friend), friend));
            ApplyFilter();
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // The recent and group lists still work without the friend list.
            _shell.ShowUserNotice("好友列表加载失败：" + exception.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public void ToggleTarget(ForwardTargetItem target) => target.IsSelected = !target.IsSelected;

    /// <summary>A pick made here or on the row's own checkbox updates the count and the forward button.</summary>
    private void Target_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only tick changes matter; other property changes on the shared items are ignored.
        if (e.PropertyName != nameof(ForwardTargetItem.IsSelected))
            return;
        OnPropertyChanged(nameof(SelectedTargetCount));
        OnPropertyChanged(nameof(SelectedSummary));
        OnPropertyChanged(nameof(CanForward));
    }

    /// <summary>True when every copy went out; on failure the dialog stays open for another try.</summary>
    public async Task<bool> ForwardAsync()
    {
        // Guards direct calls too: nothing picked, no messages, or a forward already running
        // returns false.
        if (!CanForward)
            return false;
        try
        {
            IsBusy = true;
            var targets = _targets.Values.Where(target => target.IsSelected).Select(target => target.Conversation).ToList();
            // Every selected conversation gets all the messages in one shell call.
            await _shell.ForwardMessagesAsync(_messages, targets);
            return true;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _shell.ShowUserNotice("转发失败：" + exception.Message);
            return false;
        }
        finally
        {
            IsBusy = false;
        }
    }

    public void Dispose()
    {
        _disposed = true;
        // The items are the ones hooked in GetOrAddTarget; unhooking them stops ticks from raising
        // events on a closed dialog.
        foreach (var target in _targets.Values)
            target.PropertyChanged -= Target_PropertyChanged;
    }

    private ForwardTargetItem GetOrAddTarget(ConversationItem conversation, FriendItem? friend)
    {
        if (!_targets.TryGetValue(conversation.ConvId, out var target))
        {
            // Each new item is hooked exactly once, here, which is what lets Dispose unhook every
            // item through _targets.
            _targets[conversation.ConvId] = target = new ForwardTargetItem(conversation, friend);
            target.PropertyChanged += Target_PropertyChanged;
        }
        return target;
    }

    private bool Matches(ForwardTargetItem target) =>
        PinyinSearch.Matches(target.Name, SearchText) || PinyinSearch.Matches(target.IdLabel, SearchText);

    private void ApplyFilter()
    {
        Replace(FilteredRecentTargets, _recentTargets.Where(Matches));
        Replace(FilteredGroupTargets, _groupTargets.Where(Matches));

        PrivateTargetEntries.Clear();
        PrivateAlphabetLetters.Clear();
        foreach (var letterGroup in _privateTargets.Where(Matches)
                     .GroupBy(target => IndexLetter(target.Name))
                     .OrderBy(group => group.Key == "#" ? "~" : group.Key, StringComparer.Ordinal))
        {
            PrivateAlphabetLetters.Add(letterGroup.Key);
            PrivateTargetEntries.Add(new ForwardTargetGroupEntry(letterGroup.Key, null));
            // There is no second key. OrderBy is stable, so friends with equal initials keep their
            // order from the friend list.
            foreach (var target in letterGroup.OrderBy(target => PinyinSearch.GetPinyinInitials(target.Name), StringComparer.Ordinal))
                PrivateTargetEntries.Add(new ForwardTargetGroupEntry(letterGroup.Key, target));
        }

        OnPropertyChanged(nameof(IsRecentEmpty));
        OnPropertyChanged(nameof(IsGroupEmpty));
        OnPropertyChanged(nameof(IsPrivateEmpty));
    }

    /// <summary>"张三" and "zhang" both go under "Z"; names that start with neither a letter nor a hanzi go under "#".</summary>
    private static string IndexLetter(string name)
    {
        var initial = PinyinSearch.GetPinyinInitials(name.Trim());
        // Initials starting with "z" give "Z". Initials that are empty or start with a digit give
        // "#".
        return initial.Length > 0 && char.IsAsciiLetter(initial[0]) ? char.ToUpperInvariant(initial[0]).ToString() : "#";
    }

    private static void Replace(ObservableCollection<ForwardTargetItem> collection, IEnumerable<ForwardTargetItem> items)
    {
        collection.Clear();
        foreach (var item in items)
            collection.Add(item);
    }
}

/// <summary>A chat a message can be forwarded to: an existing conversation or a friend's private chat.</summary>
public sealed class ForwardTargetItem : ObservableObject
{
    private bool _isSelected;

    public ForwardTargetItem(ConversationItem conversation, FriendItem? friend)
    {
        Conversation = conversation;
        Friend = friend;
    }

    public ConversationItem Conversation { get; }
    public FriendItem? Friend { get; }

    /// <summary>
    /// A friend's own name wins over the conversation's.
    /// </summary>
    public string Name => Friend?.DisplayName ?? Conversation.DisplayName;
    /// <summary>
    /// Takes the first UTF-16 char. A blank name gets the fixed "聊" placeholder.
    /// </summary>
    public string Initial => string.IsNullOrWhiteSpace(Name) ? "聊" : Name[..1];
    public string AvatarColorKey => Conversation.AvatarColorKey;
    public string AvatarUrl => Friend?.Avatar ?? Conversation.AvatarUrl;
    public ImageSource? AvatarImage => Friend?.AvatarImage ?? Conversation.AvatarImage;
    public string KindLabel => Conversation.IsGroup ? "群聊" : "好友";
    /// <summary>
    /// For friends the preview is their username; otherwise it is the chat's last message.
    /// </summary>
    public string Preview => Friend is not null && !string.IsNullOrWhiteSpace(Friend.Username) ? Friend.Username : Conversation.LastMessage;
    /// <summary>
    /// Only private chats with a positive target id get a label.
    /// </summary>
    public string IdLabel => Conversation.IsGroup || Conversation.TargetId <= 0 ? "" : $"ID: {Conversation.TargetId}";
    public bool HasIdLabel => !string.IsNullOrWhiteSpace(IdLabel);

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}

/// <summary>A row of the A–Z friend list: a letter header (no Target) or a friend under it.</summary>
public sealed class ForwardTargetGroupEntry
{
    public ForwardTargetGroupEntry(string title, ForwardTargetItem? target)
    {
        Title = title;
        Target = target;
    }

    public string Title { get; }
    public ForwardTargetItem? Target { get; }
    public bool IsHeader => Target is null;
    public bool IsTarget => Target is not null;
}
