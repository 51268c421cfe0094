using System.Collections.ObjectModel;
using DraviNia.Models;

namespace DraviNia.ViewModels;

/// <summary>
/// Add friend: search by phone number, ID or username (each user's privacy settings decide whether
/// they can be found), pick a result and send it a friend request with a message.
/// </summary>
public sealed class AddFriendViewModel : ObservableObject
{
    private readonly ShellViewModel _shell;
    private string _keyword = "";
    private string _requestMessage;
    private string _status = "输入手机号或 ID 搜索用户";
    private UserInfo? _selectedUser;
    private bool _isBusy;

    public AddFriendViewModel(ShellViewModel shell)
    {
        _shell = shell;
        _requestMessage = $"我是{shell.CurrentUser?.DisplayName}";
        SearchCommand = new AsyncRelayCommand(SearchAsync, () => !IsBusy);
    }

    public ObservableCollection<UserInfo> Results { get; } = [];

    public string Keyword
    {
        get => _keyword;
        set => SetProperty(ref _keyword, value ?? "");
    }

    public string RequestMessage
    {
        get => _requestMessage;
        set => SetProperty(ref _requestMessage, value ?? "");
    }

    public UserInfo? SelectedUser
    {
        get => _selectedUser;
        set => SetProperty(ref _selectedUser, value);
    }

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value)) SearchCommand.RaiseCanExecuteChanged();
        }
    }

    public AsyncRelayCommand SearchCommand { get; }

    /// <summary>A single result is selected at once.</summary>
    public async Task SearchAsync()
    {
        var keyword = Keyword.Trim();
        if (keyword.Length == 0)
        {
            Status = "请输入手机号或 ID";
            return;
        }

        IsBusy = true;
        try
        {
            Results.Clear();
            SelectedUser = null;
            foreach (var user in await _shell.Api.SearchUsersAsync(keyword, _shell.SessionToken)) Results.Add(user);
            if (Results.Count == 1) SelectedUser = Results[0];
            Status = Results.Count == 0 ? "没有找到该用户，对方可能关闭了手机号或 ID 搜索" : "选择用户后发送好友申请";
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Status = "搜索失败：" + exception.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>False keeps the dialog open: nothing selected, or the server refused.</summary>
    public async Task<bool> SendSelectedAsync()
    {
        if (SelectedUser is not { } user)
        {
            Status = "请先搜索并选择用户";
            return false;
        }

        IsBusy = true;
        try
        {
            await _shell.Api.SendFriendRequestAsync(user.UserId, RequestMessage.Trim(), _shell.SessionToken);
            _shell.ShowUserNotice($"已向 {user.DisplayName} 发送好友申请");
            return true;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Status = "发送好友申请失败：" + exception.Message;
            return false;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
