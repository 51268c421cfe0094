/*
 * Keeps the signed-in user's friend requests in a full list and shows a filtered copy, rebuilt
 * whenever the search text changes or a load finishes. LoadAsync fetches the requests, marks them
 * read in the shell, fills the filter, then loads avatars one at a time. Accept and reject call
 * the API for one request and update that item in place. One cancellation source, cancelled by
 * Dispose, covers every API call and avatar load, and cancellation is swallowed rather than
 * reported.
 */
using System.Collections.ObjectModel;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;

namespace DraviNia.ViewModels;

/// <summary>
/// Friend requests sent to the signed-in user, filtered by name or message. Accept and reject take
/// the request as their parameter; an accepted request reloads the contact list. Disposing cancels
/// avatar loads.
/// </summary>
public sealed class FriendRequestsViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// The unfiltered source for FilteredRequests and CountLabel. CountLabel counts every request,
    /// not only the filtered ones.
    /// </summary>
    private readonly List<FriendRequestItem> _allRequests = [];
    private readonly AvatarCacheService _avatarCache = new();
    /// <summary>
    /// Shared by all loads and answers. Once Dispose cancels it, every later call is handed an
    /// already-cancelled token, so the view model can't be reused after disposal.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private string _searchText = "";
    private string _status = "";
    private bool _isLoading;

    public FriendRequestsViewModel(ShellViewModel shellViewModel)
    {
        ShellViewModel = shellViewModel;
        ClearSearchCommand = new AsyncRelayCommand(() => { SearchText = ""; return Task.CompletedTask; });
        // The request item arrives as the command parameter. CanAnswer disables the buttons for
        // requests that are no longer pending and for one already in flight.
        AcceptCommand = new AsyncRelayCommand(parameter => AnswerAsync(parameter as FriendRequestItem, true), CanAnswer);
        RejectCommand = new AsyncRelayCommand(parameter => AnswerAsync(parameter as FriendRequestItem, false), CanAnswer);
    }

    public ShellViewModel ShellViewModel { get; }
    public ObservableCollection<FriendRequestItem> FilteredRequests { get; } = [];
    public AsyncRelayCommand ClearSearchCommand { get; }
    public AsyncRelayCommand AcceptCommand { get; }
    public AsyncRelayCommand RejectCommand { get; }

    public string SearchText
    {
        get => _searchText;
        set
        {
            // Filtering reruns only on a real change; a null value becomes empty.
            if (!SetProperty(ref _searchText, value ?? "")) return;
            OnPropertyChanged(nameof(HasSearchText));
            RefreshFilter();
        }
    }

    public bool HasSearchText => !string.IsNullOrWhiteSpace(SearchText);

    public string Status
    {
        get => _status;
        private set
        {
            if (SetProperty(ref _status, value)) OnPropertyChanged(nameof(HasStatus));
        }
    }

    public bool HasStatus => !string.IsNullOrWhiteSpace(Status);

    public bool IsLoading
    {
        get => _isLoading;
        private set
        {
            if (SetProperty(ref _isLoading, value)) OnPropertyChanged(nameof(IsEmpty));
        }
    }

    /// <summary>
    /// False while loading, so the view shows no empty state before the first result arrives.
    /// </summary>
    public bool IsEmpty => !IsLoading && FilteredRequests.Count == 0;

    /// <summary>
    /// For example, five requests of which two are pending give the counts 5 and 2.
    /// </summary>
    public string CountLabel => $"共 {_allRequests.Count} 条申请，待处理 {_allRequests.Count(item => item.IsPending)} 条";

    public async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            var requests = await ShellViewModel.Api.GetFriendRequestsAsync(_cts.Token);
            _allRequests.Clear();
            _allRequests.AddRange(requests);
            // Marked read only after the fetch succeeds, so a failed load leaves the unread state
            // as it was.
            ShellViewModel.MarkFriendRequestsRead();
            Status = "";
            // The list is filtered and shown before avatars load. Rows appear at once and images
            // fill in afterwards, one awaited download at a time.
            RefreshFilter();
            foreach (var item in requests.Where(item => !string.IsNullOrWhiteSpace(item.Avatar)))
                item.AvatarImage = await _avatarCache.GetAvatarAsync(item.Avatar, _cts.Token);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            Status = "加载好友申请失败：" + exception.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    public void Dispose()
    {
        _cts.Cancel();
        _avatarCache.Dispose();
    }

    private static bool CanAnswer(object? parameter) => parameter is FriendRequestItem { IsPending: true, IsOperating: false };

    private async Task AnswerAsync(FriendRequestItem? item, bool accept)
    {
        // Checked again because the command can run with a stale CanExecute. An item already
        // answered or in flight is ignored.
        if (item is null || !CanAnswer(item)) return;
        // IsOperating is kept per item, so several requests can be answered at once while each one
        // disables its own buttons.
        item.IsOperating = true;
        try
        {
            if (accept)
                await ShellViewModel.Api.AcceptFriendRequestAsync(item.Id, _cts.Token);
            else
                await ShellViewModel.Api.RejectFriendRequestAsync(item.Id, _cts.Token);
            // The item's status is updated in place on success. CountLabel is re-raised because
            // its pending count reads the items.
            item.Status = accept ? 1 : 2;
            Status = accept ? $"已添加 {item.DisplayName} 为好友" : $"已拒绝 {item.DisplayName} 的好友申请";
            OnPropertyChanged(nameof(CountLabel));
            // Only accepting changes the contact list, so only then is the shell's friend list
            // reloaded.
            if (accept) await ShellViewModel.LoadFriendsAsync();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            Status = (accept ? "同意好友申请失败：" : "拒绝好友申请失败：") + exception.Message;
        }
        finally
        {
            // Reset even after failure or cancellation, which re-enables the buttons for a request
            // that is still pending.
            item.IsOperating = false;
        }
    }

    private void RefreshFilter()
    {
        var keyword = SearchText.Trim();
        FilteredRequests.Clear();
        // An empty keyword keeps every request. Otherwise a request matches by pinyin on its
        // display name, or by case-insensitive substring in its message or username; for example,
        // "li" matches the username "Lily".
        foreach (var item in _allRequests.Where(item => keyword.Length == 0 || PinyinSearch.Matches(item.DisplayName, keyword)
                     || (item.Content ?? "").Contains(keyword, StringComparison.OrdinalIgnoreCase)
                     || (item.Username ?? "").Contains(keyword, StringComparison.OrdinalIgnoreCase)))
            FilteredRequests.Add(item);
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(CountLabel));
    }
}
