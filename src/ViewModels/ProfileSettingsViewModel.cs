/*
 * Presents the signed-in user's nickname, username, avatar and ID, and forwards refresh, nickname
 * save and avatar change to the shell view model. The constructor fills the fields from the
 * shell's cached user, and each refresh replaces them through ApplyUser. IsLoading, IsSaving and
 * IsUploadingAvatar combine into IsBusy, which gates all three commands. Every change to one of
 * these flags re-queries the commands through NotifyBusyChanged. Each operation clears Status at
 * its start and ends by writing a success or error message through SetStatus.
 */
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;

namespace DraviNia.ViewModels;

public sealed class ProfileSettingsViewModel : ObservableObject
{
    private readonly ShellViewModel _shell;
    private long _userId;
    private bool _isLoading;
    private bool _isSaving;
    private bool _isUploadingAvatar;
    private bool _hasError;
    private string _nickname = "";
    private string _username = "";
    private string _avatar = "";
    private string _status = "";

    public ProfileSettingsViewModel(ShellViewModel shell)
    {
        _shell = shell;
        RefreshCommand = new AsyncRelayCommand(RefreshAsync, () => !IsBusy);
        SaveNicknameCommand = new AsyncRelayCommand(SaveNicknameAsync, () => CanSaveNickname);
        ChangeAvatarCommand = new AsyncRelayCommand(ChangeAvatarAsync, () => !IsBusy);

        // Fills the form synchronously from the shell's cached user; ApplyUser leaves the empty
        // defaults in place when that user is null.
        ApplyUser(_shell.CurrentUser);
    }

    public string Nickname
    {
        get => _nickname;
        set
        {
            if (SetProperty(ref _nickname, value))
            {
                // Any edit clears the previous outcome message; DisplayName and Initial are
                // re-notified because both derive from the nickname.
                Status = "";
                SaveNicknameCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(Initial));
            }
        }
    }

    public string Username
    {
        get => _username;
        private set
        {
            if (SetProperty(ref _username, value))
            {
                OnPropertyChanged(nameof(AccountLabel));
                OnPropertyChanged(nameof(DisplayName));
            }
        }
    }

    public string Avatar
    {
        get => _avatar;
        private set
        {
            if (SetProperty(ref _avatar, value))
            {
                OnPropertyChanged(nameof(HasAvatar));
            }
        }
    }

    /// <summary>
    /// Built from the user ID, e.g. ID 42 gives "user:42", so it changes only when UserId does and
    /// is re-notified from that setter.
    /// </summary>
    public string AvatarColorKey => $"user:{UserId}";

    public long UserId
    {
        get => _userId;
        private set
        {
            if (SetProperty(ref _userId, value))
            {
                OnPropertyChanged(nameof(AccountLabel));
                OnPropertyChanged(nameof(AvatarColorKey));
            }
        }
    }

    public string Status
    {
        get => _status;
        private set
        {
            if (SetProperty(ref _status, value))
            {
                OnPropertyChanged(nameof(HasStatus));
            }
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        private set
        {
            if (SetProperty(ref _isLoading, value))
            {
                NotifyBusyChanged();
            }
        }
    }

    public bool IsSaving
    {
        get => _isSaving;
        private set
        {
            if (SetProperty(ref _isSaving, value))
            {
                NotifyBusyChanged();
            }
        }
    }

    public bool IsUploadingAvatar
    {
        get => _isUploadingAvatar;
        private set
        {
            if (SetProperty(ref _isUploadingAvatar, value))
            {
                NotifyBusyChanged();
            }
        }
    }

    public bool HasError
    {
        get => _hasError;
        private set => SetProperty(ref _hasError, value);
    }

    public bool IsBusy => IsLoading || IsSaving || IsUploadingAvatar;

    public bool HasStatus => !string.IsNullOrWhiteSpace(Status);

    public bool CanSaveNickname => !IsBusy && !string.IsNullOrWhiteSpace(Nickname);

    public bool HasAvatar => !string.IsNullOrWhiteSpace(Avatar);

    public string DisplayName => string.IsNullOrWhiteSpace(Nickname) ? Username : Nickname;

    /// <summary>
    /// Prefers the username and falls back to the numeric ID, e.g. an empty username with UserId 42
    /// gives "ID 42".
    /// </summary>
    public string AccountLabel => string.IsNullOrWhiteSpace(Username) ? $"ID {UserId}" : $"ID {Username}";

    /// <summary>
    /// Takes the first UTF-16 character of DisplayName and falls back to a fixed character when
    /// both nickname and username are blank.
    /// </summary>
    public string Initial => string.IsNullOrWhiteSpace(DisplayName) ? "我" : DisplayName[..1];

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand SaveNicknameCommand { get; }

    public AsyncRelayCommand ChangeAvatarCommand { get; }

    public QrCodeViewModel CreateMyQrCodeViewModel()
    {
        return _shell.CreateMyQrCodeViewModel();
    }

    public async Task InitializeAsync()
    {
        await RefreshAsync();
    }

    private async Task RefreshAsync()
    {
        try
        {
            IsLoading = true;
            Status = "";
            // A null result from the shell leaves the current fields unchanged, since ApplyUser
            // returns early on null.
            ApplyUser(await _shell.RefreshCurrentUserAsync());
        }
        catch (OperationCanceledException)
        {
            SetStatus("个人资料刷新已取消", true);
        }
        catch (Exception ex)
        {
            SetStatus($"个人资料刷新失败：{ex.Message}", true);
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task SaveNicknameAsync()
    {
        // The trimmed value is both sent to the shell and written back into the field, e.g. "  abc
        // " is saved as "abc".
        var nickname = Nickname.Trim();
        if (string.IsNullOrWhiteSpace(nickname))
        {
            SetStatus("昵称不能为空", true);
            return;
        }

        try
        {
            IsSaving = true;
            Status = "";
            await _shell.UpdateNicknameAsync(nickname);
            // Written back before SetStatus because the Nickname setter clears Status; in the
            // other order the success message would be erased whenever trimming changed the value.
            Nickname = nickname;
            SetStatus("昵称已更新", false);
        }
        catch (OperationCanceledException)
        {
            SetStatus("昵称更新已取消", true);
        }
        catch (Exception ex)
        {
            SetStatus($"昵称更新失败：{ex.Message}", true);
        }
        finally
        {
            IsSaving = false;
        }
    }

    private async Task ChangeAvatarAsync()
    {
        try
        {
            IsUploadingAvatar = true;
            Status = "";
            var avatarUrl = await _shell.PickAndUpdateAvatarAsync();
            // An empty URL from the shell is treated as the user dismissing the picker, so it is
            // reported without the error flag and Avatar keeps its old value.
            if (string.IsNullOrWhiteSpace(avatarUrl))
            {
                SetStatus("已取消选择头像", false);
                return;
            }

            Avatar = avatarUrl;
            SetStatus("头像已更新", false);
        }
        catch (OperationCanceledException)
        {
            SetStatus("头像更新已取消", true);
        }
        catch (Exception ex)
        {
            SetStatus($"头像更新失败：{ex.Message}", true);
        }
        finally
        {
            IsUploadingAvatar = false;
        }
    }

    private void ApplyUser(UserInfo? user)
    {
        if (user is null)
        {
            return;
        }

        Nickname = user.Nickname ?? "";
        Username = user.Username ?? "";
        Avatar = user.Avatar ?? "";
        UserId = user.UserId;
        // Username's setter notifies DisplayName but not Initial, so Initial is raised here once
        // all fields are set.
        OnPropertyChanged(nameof(Initial));
    }

    private void NotifyBusyChanged()
    {
        // IsBusy and CanSaveNickname are computed, so their bindings and all three command
        // predicates are refreshed on every busy-flag change.
        OnPropertyChanged(nameof(IsBusy));
        OnPropertyChanged(nameof(CanSaveNickname));
        RefreshCommand.RaiseCanExecuteChanged();
        SaveNicknameCommand.RaiseCanExecuteChanged();
        ChangeAvatarCommand.RaiseCanExecuteChanged();
    }

    private void SetStatus(string message, bool isError)
    {
        HasError = isError;
        Status = message;
    }
}
