/*
 * Holds the new-group dialog's state. LoadFriendsAsync fills a private list of selectable friends
 * from the shell. RefreshFilter rebuilds the bound A-Z entries and the letter index from that list
 * when a load ends and whenever the search text changes. Ticks live on the shared
 * SelectableFriendItem objects, so they survive any filtering. CreateAsync gathers the ticked ids
 * and sends them, with the trimmed name, through the shell's API.
 */
using System.Collections.ObjectModel;
using DraviNia.Utilities;

namespace DraviNia.ViewModels;

/// <summary>
/// New group: a name and friends ticked in an A-Z list (search by name, pinyin initials or
/// account). Without a name the server names the group after its first members.
/// </summary>
public sealed class CreateGroupViewModel : ObservableObject
{
    private readonly ShellViewModel _shell;
    /// <summary>
    /// The unfiltered list. Filtering never removes items from it, so a friend ticked and then
    /// hidden by a search still counts in SelectedFriendIds.
    /// </summary>
    private readonly List<SelectableFriendItem> _allFriends = [];
    private string _groupName = "";
    private string _searchText = "";
    private bool _isLoading;
    private bool _isCreating;

    public CreateGroupViewModel(ShellViewModel shell)
    {
        _shell = shell;
        ClearSearchCommand = new AsyncRelayCommand(() => { SearchText = ""; return Task.CompletedTask; });
    }

    public ObservableCollection<CreateGroupFriendEntry> FriendEntries { get; } = [];
    public ObservableCollection<string> AlphabetLetters { get; } = [];
    public AsyncRelayCommand ClearSearchCommand { get; }

    public string GroupName
    {
        get => _groupName;
        set => SetProperty(ref _groupName, value ?? "");
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            // SetProperty returns false when the text is unchanged, so setting the same text again
            // skips the rebuild.
            if (!SetProperty(ref _searchText, value ?? "")) return;
            OnPropertyChanged(nameof(HasSearchText));
            RefreshFilter();
        }
    }

    public bool HasSearchText => !string.IsNullOrWhiteSpace(SearchText);
    public bool IsEmpty => !_isLoading && FriendEntries.Count == 0;
    /// <summary>
    /// Rebuilt on every read from the full list, not from the visible entries.
    /// </summary>
    private IReadOnlyList<long> SelectedFriendIds => _allFriends.Where(item => item.IsSelected).Select(item => item.FriendId).ToList();

    public async Task LoadFriendsAsync()
    {
        _isLoading = true;
        try
        {
            // Cleared before the await so a second load cannot duplicate rows; if the load then
            // fails, the list stays empty.
            _allFriends.Clear();
            // Friends with an id of zero or below are dropped, so they can never be offered or
            // sent as members.
            foreach (var friend in (await _shell.LoadFriendsAsync()).Where(friend => friend.FriendId > 0))
            {
                _allFriends.Add(new SelectableFriendItem(friend));
                // Not awaited, so the list fills without waiting for any image.
                _ = _shell.LoadFriendAvatarAsync(friend);
            }
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _shell.ShowUserNotice("加载好友失败：" + exception.Message);
        }
        finally
        {
            _isLoading = false;
            // Runs in finally so the entries are rebuilt and IsEmpty re-raised after a failure
            // too.
            RefreshFilter();
        }
    }

    public void ToggleFriend(SelectableFriendItem? friend)
    {
        // While a create call is in flight the ticks are frozen, so the sent member list matches
        // what the user sees.
        if (friend is null || _isCreating) return;
        friend.IsSelected = !friend.IsSelected;
    }

    /// <summary>False keeps the dialog open: no friend ticked, or the server refused.</summary>
    public async Task<bool> CreateAsync()
    {
        var memberIds = SelectedFriendIds;
        // Checked before _isCreating is set, so an empty pick never blocks toggling.
        if (memberIds.Count == 0)
        {
            _shell.ShowUserNotice("请至少选择一位好友");
            return false;
        }

        _isCreating = true;
        try
        {
            // A name of only spaces goes out as an empty string.
            var group = await _shell.Api.CreateGroupAsync(GroupName.Trim(), memberIds, _shell.SessionToken);
            // A null group still shows the notice, with empty quotes.
            _shell.ShowUserNotice($"群聊“{group?.DisplayName}”已创建");
            return true;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _shell.ShowUserNotice("创建群聊失败：" + exception.Message);
            return false;
        }
        finally
        {
            _isCreating = false;
        }
    }

    /// <summary>Letters A to Z by pinyin initials, names without one under "#" at the end.</summary>
    private void RefreshFilter()
    {
        var keyword = SearchText.Trim();
        FriendEntries.Clear();
        AlphabetLetters.Clear();
        var groups = _allFriends
            .Where(item => PinyinSearch.Matches(item.DisplayName, keyword) || item.SecondaryLabel.Contains(keyword, StringComparison.OrdinalIgnoreCase))
            .GroupBy(item => LetterOf(item.DisplayName))
            .OrderBy(group => group.Key == "#" ? "ZZZ" : group.Key);
        foreach (var group in groups)
        {
            AlphabetLetters.Add(group.Key);
            FriendEntries.Add(CreateGroupFriendEntry.Header(group.Key));
            // Within a letter, friends are ordered by their initials, with the full name as the
            // tie-breaker.
            foreach (var item in group.OrderBy(item => PinyinSearch.GetPinyinInitials(item.DisplayName)).ThenBy(item => item.DisplayName))
                FriendEntries.Add(CreateGroupFriendEntry.Row(group.Key, item));
        }
        OnPropertyChanged(nameof(IsEmpty));
    }

    private static string LetterOf(string name)
    {
        var initials = PinyinSearch.GetPinyinInitials(name);
        // Initials that are empty give "#". Initials starting with "z" give "Z". Initials starting
        // with a digit fail the A-Z test below and also give "#".
        var first = string.IsNullOrWhiteSpace(initials) ? '#' : char.ToUpperInvariant(initials[0]);
        return first is >= 'A' and <= 'Z' ? first.ToString() : "#";
    }
}
