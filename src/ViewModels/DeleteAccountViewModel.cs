/*
 * Holds the account-deletion dialog's state. The command can run only while Agreed is set and no
 * deletion is running or finished, and each setter behind that test re-raises CanExecuteChanged.
 * DeleteAccountAsync awaits the shell with this view model's own token, then reports success,
 * cancellation or failure through Status and HasError.
 */
namespace DraviNia.ViewModels;

/// <summary>
/// Deletes (注销) the signed-in account through the shell once the user ticked the agreement; the
/// shell then signs out. Dispose cancels a deletion still running.
/// </summary>
public sealed class DeleteAccountViewModel : ObservableObject, IDisposable
{
    private readonly ShellViewModel _shell;
    /// <summary>
    /// One source for the whole lifetime; Dispose cancels it and nothing replaces it.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private bool _agreed;
    private bool _isDeleting;
    private bool _isDeleted;
    private bool _hasError;
    private string _status = "";

    public DeleteAccountViewModel(ShellViewModel shell)
    {
        _shell = shell;
        DeleteAccountCommand = new AsyncRelayCommand(DeleteAccountAsync, () => Agreed && !IsDeleting && !IsDeleted);
    }

    public bool Agreed
    {
        get => _agreed;
        set
        {
            if (SetProperty(ref _agreed, value)) DeleteAccountCommand.RaiseCanExecuteChanged();
        }
    }

    public bool IsDeleting
    {
        get => _isDeleting;
        private set
        {
            if (SetProperty(ref _isDeleting, value)) DeleteAccountCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>True after the server deleted the account; the dialog may close only then.</summary>
    public bool IsDeleted
    {
        get => _isDeleted;
        private set
        {
            if (SetProperty(ref _isDeleted, value)) DeleteAccountCommand.RaiseCanExecuteChanged();
        }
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

    public AsyncRelayCommand DeleteAccountCommand { get; }

    public void Dispose() => _cts.Cancel();

    private async Task DeleteAccountAsync()
    {
        // Repeats the CanExecute test, so a direct call without the tick only shows a notice.
        if (!Agreed)
        {
            SetStatus("请先勾选确认注销账号", true);
            return;
        }

        try
        {
            IsDeleting = true;
            // Clears the last message so an old error is not shown during the new attempt.
            Status = "";
            await _shell.DeleteCurrentAccountAsync(_cts.Token);
            // Set only after the shell call returns, so a failure leaves the command enabled for
            // another try.
            IsDeleted = true;
            SetStatus("账号已注销", false);
        }
        catch (OperationCanceledException)
        {
            SetStatus("注销已取消", true);
        }
        catch (Exception ex)
        {
            SetStatus($"注销账号失败：{ex.Message}", true);
        }
        finally
        {
            // In finally so the command re-enables after a failure or a cancellation.
            IsDeleting = false;
        }
    }

    private void SetStatus(string message, bool isError)
    {
        // HasError is set first, so when Status changes the error flag already matches it.
        HasError = isError;
        Status = message;
    }
}
