/*
 * Builds a tickable list of the group members that the group view model lets the signed-in user
 * moderate, narrows it by a search keyword, and on submit asks the server to remove the ticked
 * ones before reloading the group's members. The candidate list is fixed when the dialog is built.
 * FilteredMembers is rebuilt from that list on every search change, so tick state lives on the
 * shared items and survives filtering.
 */
using System.Collections.ObjectModel;
using DraviNia.Utilities;

namespace DraviNia.ViewModels;

/// <summary>
/// Picks members to remove from a group: only those the signed-in user may moderate are offered.
/// SubmitAsync removes the ticked ones and drops them from the group's member list.
/// </summary>
public sealed class RemoveGroupMembersViewModel : ObservableObject
{
    private readonly GroupDetailViewModel _group;
    private readonly List<SelectableGroupMemberItem> _allMembers;
    private string _searchText = "";
    private string _status = "选择要移出群聊的成员";

    public RemoveGroupMembersViewModel(GroupDetailViewModel group)
    {
        _group = group;
        // Snapshot taken once; later changes to group.Members or to who may be moderated are not
        // seen by this dialog.
        _allMembers = group.Members.Where(group.CanModerate).Select(member => new SelectableGroupMemberItem(member)).ToList();
        ClearSearchCommand = new AsyncRelayCommand(() => { SearchText = ""; return Task.CompletedTask; });
        RefreshFilter();
    }

    public ObservableCollection<SelectableGroupMemberItem> FilteredMembers { get; } = [];
    public AsyncRelayCommand ClearSearchCommand { get; }

    public string SearchText
    {
        get => _searchText;
        set
        {
            // Null becomes an empty string, and the list is refiltered only when the text actually
            // changed.
            if (SetProperty(ref _searchText, value ?? "")) RefreshFilter();
        }
    }

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    /// <summary>False keeps the dialog open: nobody ticked, or the server refused.</summary>
    public async Task<bool> SubmitAsync()
    {
        // Reads _allMembers rather than FilteredMembers, so a member ticked and then hidden by the
        // search is still removed.
        var selected = _allMembers.Where(item => item.IsSelected).ToList();
        if (selected.Count == 0)
        {
            Status = "请选择至少一位成员";
            return false;
        }

        try
        {
            await _group.ShellViewModel.Api.RemoveGroupMembersAsync(_group.GroupId, selected.Select(item => item.UserId).ToList(), _group.ShellViewModel.SessionToken);
            // Reloaded only after the server accepted the removal; a throw from either call lands
            // in the catch below.
            await _group.LoadMembersAsync();
            Status = $"已移出 {selected.Count} 位成员";
            return true;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Status = "移出成员失败：" + exception.Message;
            return false;
        }
    }

    private void RefreshFilter()
    {
        var keyword = SearchText.Trim();
        FilteredMembers.Clear();
        foreach (var item in _allMembers.Where(item => PinyinSearch.Matches(item.DisplayName, keyword)))
            FilteredMembers.Add(item);
    }
}
