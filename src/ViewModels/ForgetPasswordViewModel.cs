/*
 * Drives the password-reset dialog in two steps through the API client. SendCodeCommand checks the
 * phone, requests a code, and then starts a 60-second countdown that keeps the send button off.
 * ResetPasswordCommand checks the phone, password and code, then submits them. Both run through
 * RunAsync, which sets IsBusy and turns progress, cancellation and errors into Status. A single
 * token source, cancelled by Dispose, ties every call and the countdown together.
 */
using System.Text.RegularExpressions;
using DraviNia.Services;

namespace DraviNia.ViewModels;

/// <summary>
/// Resets a forgotten password with an SMS code sent to the account's phone. Like
/// RegisterViewModel: a 60 s countdown after each sent code, and Dispose cancels all work.
/// </summary>
public sealed partial class ForgetPasswordViewModel : ObservableObject, IDisposable
{
    private readonly PelnorioApiClient _api;
    private readonly CancellationTokenSource _cts = new();
    private CancellationTokenSource? _countdownCts;
    private bool _hasError;
    private bool _isBusy;
    private int _leftSeconds;
    private string _phone = "";
    private string _code = "";
    private string _newPassword = "";
    private string _status = "";

    /// <summary>
    /// Eleven digits: a 1, then a digit from 3 to 9, then nine more. A number starting with 12
    /// fails.
    /// </summary>
    [GeneratedRegex(@"^1[3-9]\d{9}$")]
    private static partial Regex PhoneRegex();

    public ForgetPasswordViewModel(PelnorioApiClient api)
    {
        _api = api;
        // Sending again needs both an idle dialog and a countdown back at zero.
        SendCodeCommand = new AsyncRelayCommand(SendCodeAsync, () => !IsBusy && LeftSeconds <= 0);
        ResetPasswordCommand = new AsyncRelayCommand(ResetPasswordAsync, () => !IsBusy);
    }

    public string Phone
    {
        get => _phone;
        set => SetProperty(ref _phone, value);
    }

    public string Code
    {
        get => _code;
        set => SetProperty(ref _code, value);
    }

    /// <summary>Written by the dialog's PasswordBox on every change; used as typed.</summary>
    public string NewPassword
    {
        get => _newPassword;
        set => SetProperty(ref _newPassword, value);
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

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value)) RaiseCommandStates();
        }
    }

    /// <summary>
    /// Private, but still raises change notices, because SendCodeLabel and both commands' states
    /// depend on it.
    /// </summary>
    private int LeftSeconds
    {
        get => _leftSeconds;
        set
        {
            if (SetProperty(ref _leftSeconds, value))
            {
                OnPropertyChanged(nameof(SendCodeLabel));
                RaiseCommandStates();
            }
        }
    }

    /// <summary>
    /// At 42 seconds left the button reads "42s".
    /// </summary>
    public string SendCodeLabel => LeftSeconds <= 0 ? "发送验证码" : $"{LeftSeconds}s";

    public AsyncRelayCommand SendCodeCommand { get; }

    public AsyncRelayCommand ResetPasswordCommand { get; }

    private async Task SendCodeAsync()
    {
        // The trimmed copy is validated and sent; Phone itself keeps any spaces.
        var phone = Phone.Trim();
        if (!PhoneRegex().IsMatch(phone))
        {
            SetStatus("请输入正确的手机号", true);
            return;
        }

        await RunAsync("正在发送验证码...", async () =>
        {
            await _api.SendResetPasswordSmsCodeAsync(phone, _cts.Token);
            SetStatus("验证码已发送", false);
            // Starts only after the API call returns without throwing, so a failed send leaves the
            // button usable.
            StartCountdown();
        });
    }

    private async Task ResetPasswordAsync()
    {
        var phone = Phone.Trim();
        var code = Code.Trim();
        // The first failing rule wins, in the order the fields appear to the user.
        var error = !PhoneRegex().IsMatch(phone) ? "请输入正确的手机号"
            : NewPassword.Length < 6 ? "密码至少 6 位"
            : code.Length != 6 ? "请输入 6 位短信验证码"
            : null;
        if (error is not null)
        {
            SetStatus(error, true);
            return;
        }

        await RunAsync("正在重置密码...", async () =>
        {
            // The password goes out exactly as typed, untrimmed, unlike the phone and code.
            await _api.ResetPasswordAsync(phone, code, NewPassword, _cts.Token);
            SetStatus("密码已重置，请使用新密码登录", false);
        });
    }

    private async Task RunAsync(string progress, Func<Task> work)
    {
        try
        {
            IsBusy = true;
            SetStatus(progress, false);
            await work();
        }
        catch (OperationCanceledException)
        {
            // Shown as a normal status, not an error.
            SetStatus("操作已取消", false);
        }
        catch (Exception ex)
        {
            // Any other failure shows its raw message as an error.
            SetStatus(ex.Message, true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void StartCountdown()
    {
        // A new code restarts the count at 60 instead of running two loops that both write
        // LeftSeconds.
        _countdownCts?.Cancel();
        _countdownCts?.Dispose();
        // Linked to _cts so that Dispose also stops the countdown.
        _countdownCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
        _ = RunCountdownAsync(_countdownCts.Token);
    }

    private async Task RunCountdownAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Shows 60 down to 1, one second each; the finally block then sets 0 about 60 seconds
            // after the start.
            for (var seconds = 60; seconds > 0; seconds--)
            {
                LeftSeconds = seconds;
                await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // A countdown cancelled by a restart must not reset to 0. The new loop has already
            // written 60, and a reset would re-enable sending.
            if (!cancellationToken.IsCancellationRequested) LeftSeconds = 0;
        }
    }

    private void SetStatus(string message, bool isError)
    {
        HasError = isError;
        Status = message;
    }

    private void RaiseCommandStates()
    {
        SendCodeCommand.RaiseCanExecuteChanged();
        ResetPasswordCommand.RaiseCanExecuteChanged();
    }

    public void Dispose()
    {
        // Cancelled before disposal so that running calls and the countdown see the cancellation.
        _cts.Cancel();
        _countdownCts?.Cancel();
        _countdownCts?.Dispose();
        _cts.Dispose();
    }
}
