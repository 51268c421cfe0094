/*
 * Backs a picker for inviting friends into one group. It loads the user's friends through the
 * shell view model, drops those already in the group, and exposes the rest as a searchable list
 * grouped by letter. Every change to the search text rebuilds the filtered list, the
 * header-and-row entries and the index letters from the full friend list. Selection is counted
 * over all loaded friends, not only the visible ones. IsLoading and IsSubmitting together form the
 * busy state that gates the commands, and any change to them or to an item's selection re-raises
 * the derived counts and command states.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DraviNia.Models;
using DraviNia.Utilities;

namespace DraviNia.ViewModels;

public sealed class InviteGroupMembersViewModel : ObservableObject
{
    private readonly ShellViewModel _shellViewModel;
    private readonly long _groupId;
    /// <summary>
    /// User ids kept out of the invitable list. Ids that are zero or negative are never stored, and
    /// invited ids are added after a successful submit so that a later reload leaves them out.
    /// </summary>
    private readonly HashSet<long> _existingMemberIds;
    private bool _isLoading;
    private bool _isSubmitting;
    /// <summary>
    /// Unfiltered source for RefreshFilter, holding the same items as Friends; the filtered views
    /// are rebuilt from it rather than from the previous filter result.
    /// </summary>
    private readonly List<SelectableFriendItem> _allFriends = [];
    private string _searchText = "";
    private string _status = "选择要邀请的好友";

    public InviteGroupMembersViewModel(ShellViewModel shellViewModel, long groupId, IEnumerable<GroupMemberItem> existingMembers)
    {
        _shellViewModel = shellViewModel;
        _groupId = groupId;
        _existingMemberIds = existingMembers.Select(item => item.UserId).Where(id => id > 0).ToHashSet();
        LoadFriendsCommand = new AsyncRelayCommand(LoadFriendsAsync, () => !IsBusy);
        SubmitCommand = new AsyncRelayCommand(SubmitAsync, () => CanSubmit);
        ClearSearchCommand = new AsyncRelayCommand(ClearSearchAsync, () => HasSearchText);
    }

    public ObservableCollection<SelectableFriendItem> Friends { get; } = [];
    public ObservableCollection<SelectableFriendItem> FilteredFriends { get; } = [];
    public ObservableCollection<CreateGroupFriendEntry> FriendEntries { get; } = [];
    public ObservableCollection<string> AlphabetLetters { get; } = [];

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value))
            {
                RefreshFilter();
                OnPropertyChanged(nameof(HasSearchText));
                ClearSearchCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    public bool IsLoading
    {
        get => _isLoading;
        private set
        {
            if (SetProperty(ref _isLoading, value)) RaiseStateChanged();
        }
    }

    public bool IsSubmitting
    {
        get => _isSubmitting;
        private set
        {
            if (SetProperty(ref _isSubmitting, value)) RaiseStateChanged();
        }
    }

    public bool IsBusy => IsLoading || IsSubmitting;
    public bool IsEmpty => !IsLoading && FilteredFriends.Count == 0;
    public bool HasSearchText => !string.IsNullOrWhiteSpace(SearchText);
    /// <summary>
    /// Counts over Friends rather than FilteredFriends, so friends that were selected and then
    /// hidden by the search still count and are still submitted.
    /// </summary>
    public int SelectedCount => Friends.Count(item => item.IsSelected);
    public string SelectedCountLabel => SelectedCount == 0 ? "未选择好友" : $"已选择 {SelectedCount} 位好友";
    public bool CanSubmit => !IsBusy && SelectedCount > 0;

    public AsyncRelayCommand LoadFriendsCommand { get; }
    public AsyncRelayCommand SubmitCommand { get; }
    public AsyncRelayCommand ClearSearchCommand { get; }

    public async Task LoadFriendsAsync()
    {
        try
        {
            IsLoading = true;
            Status = "正在加载可邀请好友...";
            // All the lists are emptied before the await, so a reload never shows the old friends
            // while the new list is being fetched.
            Friends.Clear();
            FilteredFriends.Clear();
            _allFriends.Clear();
            OnPropertyChanged(nameof(IsEmpty));

            var allFriends = await _shellViewModel.LoadFriendsAsync();
            // Friends with a non-positive id, or already in the group, are skipped; the rest are
            // added in display-name order.
            foreach (var friend in allFriends
                .Where(friend => friend.FriendId > 0 && !_existingMemberIds.Contains(friend.FriendId))
                .OrderBy(friend => friend.DisplayName))
            {
                var item = new SelectableFriendItem(friend);
                // Each item reports its own selection changes here, which keeps the count, the
                // label and the submit command current.
                item.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(SelectableFriendItem.IsSelected)) RaiseSelectionStateChanged();
                };
                _allFriends.Add(item);
                Friends.Add(item);
                _shellViewModel.LoadFriendAvatarAsync(friend);
            }

            RefreshFilter();
            Status = Friends.Count == 0 ? "没有可邀请的好友" : $"可邀请 {Friends.Count} 位好友";
        }
        catch (OperationCanceledException)
        {
            Status = "加载已取消";
        }
        catch (Exception exception)
        {
            Status = "加载失败：" + exception.Message;
        }
        finally
        {
            IsLoading = false;
            OnPropertyChanged(nameof(IsEmpty));
            RaiseSelectionStateChanged();
        }
    }

    public async Task<bool> SubmitAsync()
    {
        // Ids are taken from every loaded friend, including ones the current search hides.
        var selectedIds = Friends.Where(item => item.IsSelected).Select(item => item.FriendId).ToList();
        if (selectedIds.Count == 0)
        {
            Status = "请选择至少一位好友";
            return false;
        }

        try
        {
            IsSubmitting = true;
            Status = "正在邀请成员...";
            await _shellViewModel.InviteGroupMembersAsync(_groupId, selectedIds);
            // Recording the invited ids here only affects the next LoadFriendsAsync; the current
            // lists keep showing these friends.
            foreach (var id in selectedIds) _existingMemberIds.Add(id);
            Status = "邀请已发送";
            return true;
        }
        catch (OperationCanceledException)
        {
            Status = "邀请已取消";
            return false;
        }
        catch (Exception exception)
        {
            Status = "邀请失败：" + exception.Message;
            return false;
        }
        finally
        {
            IsSubmitting = false;
        }
    }

    public void ToggleFriend(SelectableFriendItem? item)
    {
        // Selection changes are ignored while loading or submitting, so the set being sent cannot
        // change during a request.
        if (item is null || IsBusy) return;
        item.IsSelected = !item.IsSelected;
    }

    private void RaiseStateChanged()
    {
        LoadFriendsCommand.RaiseCanExecuteChanged();
        SubmitCommand.RaiseCanExecuteChanged();
        OnPropertyChanged(nameof(IsBusy));
        OnPropertyChanged(nameof(IsEmpty));
        RaiseSelectionStateChanged();
    }

    private void RefreshFilter()
    {
        // A blank or whitespace-only search shows every friend. Otherwise an item is kept when its
        // display name matches by pinyin or its secondary label contains the trimmed keyword,
        // ignoring case.
        var keyword = SearchText.Trim();
        IEnumerable<SelectableFriendItem> visibleFriends = string.IsNullOrWhiteSpace(keyword)
            ? _allFriends
            : _allFriends.Where(item => Matches(item, keyword));

        FilteredFriends.Clear();
        FriendEntries.Clear();
        AlphabetLetters.Clear();
        // The sort key keeps friends under the same letter together and gives "#" friends a "ZZZ"
        // prefix so they sort toward the end.
        foreach (var item in visibleFriends.OrderBy(GetFriendSortKey).ThenBy(item => item.DisplayName))
        {
            FilteredFriends.Add(item);
        }

        // Mapping "#" to "ZZZ" orders the catch-all group after "Z". Each group then yields one
        // index letter, one header entry and one row per friend, in the order FilteredFriends was
        // built.
        var groups = FilteredFriends
            .GroupBy(GetFriendLetter)
            .OrderBy(group => group.Key == "#" ? "ZZZ" : group.Key);
        foreach (var group in groups)
        {
            AlphabetLetters.Add(group.Key);
            FriendEntries.Add(CreateGroupFriendEntry.Header(group.Key));
            foreach (var item in group)
            {
                FriendEntries.Add(CreateGroupFriendEntry.Row(group.Key, item));
            }
        }
        OnPropertyChanged(nameof(IsEmpty));
    }

    private Task ClearSearchAsync()
    {
        SearchText = "";
        return Task.CompletedTask;
    }

    private void RaiseSelectionStateChanged()
    {
        OnPropertyChanged(nameof(SelectedCount));
        OnPropertyChanged(nameof(SelectedCountLabel));
        OnPropertyChanged(nameof(CanSubmit));
        SubmitCommand.RaiseCanExecuteChanged();
    }

    private static bool Matches(SelectableFriendItem item, string keyword)
    {
        return PinyinSearch.Matches(item.DisplayName, keyword) ||
               item.SecondaryLabel.Contains(keyword, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Takes the first pinyin initial of the display name, upper-cased. Anything outside A–Z, or no
    /// initials at all, falls into "#". For example, initials "7k" give "#" and initials "ls" give
    /// "L".
    /// </summary>
    private static string GetFriendLetter(SelectableFriendItem item)
    {
        var initials = PinyinSearch.GetPinyinInitials(item.DisplayName);
        if (string.IsNullOrWhiteSpace(initials)) return "#";
        var first = char.ToUpperInvariant(initials[0]);
        return first is >= 'A' and <= 'Z' ? first.ToString() : "#";
    }

    private static string GetFriendSortKey(SelectableFriendItem item)
    {
        var letter = GetFriendLetter(item);
        var initials = PinyinSearch.GetPinyinInitials(item.DisplayName);
        // Example: a name with initials "ls" gets the key "L" + "ls" + name, so friends under L
        // sort by their full initials and then by name. A "#" friend gets "ZZZ" + name.
        return letter == "#" ? "ZZZ" + item.DisplayName : letter + initials + item.DisplayName;
    }
}
