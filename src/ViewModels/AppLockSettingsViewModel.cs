using DraviNia.Services;

namespace DraviNia.ViewModels;

/// <summary>
/// The app-lock settings: without a password, a new one twice turns the lock on; with one, the
/// current password changes it (with a new one) or turns the lock off. The service checks length
/// and the current password; its messages are shown as they are.
/// </summary>
public sealed class AppLockSettingsViewModel : ObservableObject
{
    private readonly AppLockService _service;
    private string _currentPassword = "";
    private string _newPassword = "";
    private string _confirmPassword = "";
    private string _status = "";
    private bool _hasError;
    private bool _isSaving;

    public AppLockSettingsViewModel(AppLockService service)
    {
        _service = service;
        SaveCommand = new AsyncRelayCommand(SaveAsync, () => !IsSaving);
        DisableCommand = new AsyncRelayCommand(() => RunAsync(() => _service.DisableAsync(CurrentPassword), "应用锁已关闭"), () => !IsSaving);
    }

    /// <summary>Set mode while false (new + confirm), change/turn-off mode while true (current).</summary>
    public bool IsEnabled => _service.IsEnabled;

    /// <summary>The passwords are written by the dialog's PasswordBoxes on every change.</summary>
    public string CurrentPassword
    {
        get => _currentPassword;
        set => SetProperty(ref _currentPassword, value);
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
            if (SetProperty(ref _isSaving, value))
            {
                SaveCommand.RaiseCanExecuteChanged();
                DisableCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>Sets the password while the lock is off, changes it while it is on.</summary>
    public AsyncRelayCommand SaveCommand { get; }
    public AsyncRelayCommand DisableCommand { get; }

    private Task SaveAsync()
    {
        if (!IsEnabled && NewPassword != ConfirmPassword)
        {
            SetStatus("两次输入的密码不一致", true);
            return Task.CompletedTask;
        }
        return RunAsync(() => _service.SetPasswordAsync(CurrentPassword, NewPassword), IsEnabled ? "应用锁密码已修改" : "应用锁已开启");
    }

    private async Task RunAsync(Func<Task> action, string done)
    {
        try
        {
            IsSaving = true;
            Status = "";
            await action();
            SetStatus(done, false);
            OnPropertyChanged(nameof(IsEnabled));
        }
        catch (Exception ex)
        {
            SetStatus(ex.Message, true);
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
