namespace DraviNia.ViewModels;

/// <summary>
/// Changes the login password through the shell: the current password and the new one twice. The
/// rules match registration; the server checks the current password.
/// </summary>
public sealed class ChangePasswordViewModel : ObservableObject
{
    private readonly ShellViewModel _shell;
    private string _oldPassword = "";
    private string _newPassword = "";
    private string _confirmPassword = "";
    private string _status = "";
    private bool _hasError;
    private bool _isSaving;

    public ChangePasswordViewModel(ShellViewModel shell)
    {
        _shell = shell;
        ChangePasswordCommand = new AsyncRelayCommand(ChangePasswordAsync, () => !IsSaving);
    }

    /// <summary>The three passwords are written by the dialog's PasswordBoxes on every change.</summary>
    public string OldPassword
    {
        get => _oldPassword;
        set => SetProperty(ref _oldPassword, value);
    }

    public string NewPassword
    {
        get => _newPassword;
        set => SetProperty(ref _newPassword, value);
    }

    public string ConfirmPassword
    {
        get => _confirmPassword;
        set => SetProperty(ref _confirmPassword, value);
    }

    public string Status
    {
        get => _status;
        private set
        {
            if (SetProperty(ref _status, value)) OnPropertyChanged(nameof(HasStatus));
        }
    }

    public bool HasStatus => !string.IsNullOrWhiteSpace(Status);

    public bool HasError
    {
        get => _hasError;
        private set => SetProperty(ref _hasError, value);
    }

    public bool IsSaving
    {
        get => _isSaving;
        private set
        {
            if (SetProperty(ref _isSaving, value)) ChangePasswordCommand.RaiseCanExecuteChanged();
        }
    }

    public AsyncRelayCommand ChangePasswordCommand { get; }

    private async Task ChangePasswordAsync()
    {
        var error = string.IsNullOrEmpty(OldPassword) || string.IsNullOrEmpty(NewPassword) ? "请输入原密码和新密码"
            : NewPassword.Length < 6 ? "密码至少 6 位"
            : NewPassword != ConfirmPassword ? "两次输入的密码不一致"
            : NewPassword == OldPassword ? "新密码不能与原密码相同"
            : null;
        if (error is not null)
        {
            SetStatus(error, true);
            return;
        }

        try
        {
            IsSaving = true;
            Status = "";
            await _shell.ChangePasswordAsync(OldPassword, NewPassword);
            SetStatus("密码已修改，下次登录请使用新密码", false);
        }
        catch (Exception ex)
        {
            SetStatus($"修改密码失败：{ex.Message}", true);
        }
        finally
        {
            IsSaving = false;
        }
    }

    private void SetStatus(string message, bool isError)
    {
        HasError = isError;
        Status = message;
    }
}
