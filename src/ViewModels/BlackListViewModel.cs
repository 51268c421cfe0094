using System.Collections.ObjectModel;
using DraviNia.Services;
using DraviNia.Utilities;

namespace DraviNia.ViewModels;

/// <summary>
/// The signed-in user's blacklist, filtered by name or account. UnblockCommand takes the row and
/// drops it from the list once the server agreed. Disposing cancels avatar loads.
/// </summary>
public sealed class BlackListViewModel : ObservableObject, IDisposable
{
    private readonly List<BlockedFriendListItem> _allFriends = [];
    private readonly AvatarCacheService _avatarCache = new();
    private readonly CancellationTokenSource _cts = new();
    private string _searchText = "";
    private string _status = "";
    private bool _isLoading;

    public BlackListViewModel(ShellViewModel shellViewModel)
    {
        ShellViewModel = shellViewModel;
        ClearSearchCommand = new AsyncRelayCommand(() => { SearchText = ""; return Task.CompletedTask; });
        UnblockCommand = new AsyncRelayCommand(parameter => UnblockAsync(parameter as BlockedFriendListItem),
            parameter => parameter is BlockedFriendListItem { IsOperating: false });
    }

    public ShellViewModel ShellViewModel { get; }
    public ObservableCollection<BlockedFriendListItem> FilteredFriends { get; } = [];
    public AsyncRelayCommand ClearSearchCommand { get; }
    public AsyncRelayCommand UnblockCommand { get; }

    public string SearchText
    {
        get => _searchText;
        set
        {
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

    public bool IsEmpty => !IsLoading && FilteredFriends.Count == 0;
    public string CountLabel => $"黑名单共 {_allFriends.Count} 人";

    public async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            var users = await ShellViewModel.Api.GetBlacklistAsync(_cts.Token);
            _allFriends.Clear();
            _allFriends.AddRange(users.Select(user => new BlockedFriendListItem(user)));
            Status = "";
            RefreshFilter();
            foreach (var item in _allFriends.Where(item => !string.IsNullOrWhiteSpace(item.Avatar)).ToList())
                item.AvatarImage = await _avatarCache.GetAvatarAsync(item.Avatar, _cts.Token);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            Status = "加载黑名单失败：" + exception.Message;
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

    private async Task UnblockAsync(BlockedFriendListItem? item)
    {
        if (item is null || item.IsOperating) return;
        item.IsOperating = true;
        try
        {
            await ShellViewModel.Api.UnblockUserAsync(item.UserId, _cts.Token);
            _allFriends.Remove(item);
            RefreshFilter();
            Status = $"已将 {item.DisplayName} 移出黑名单";
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            Status = "移出黑名单失败：" + exception.Message;
        }
        finally
        {
            item.IsOperating = false;
        }
    }

    private void RefreshFilter()
    {
        var keyword = SearchText.Trim();
        FilteredFriends.Clear();
        foreach (var item in _allFriends.Where(item => PinyinSearch.Matches(item.DisplayName, keyword)
                     || item.AccountLabel.Contains(keyword, StringComparison.OrdinalIgnoreCase)))
            FilteredFriends.Add(item);
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(CountLabel));
    }
}
