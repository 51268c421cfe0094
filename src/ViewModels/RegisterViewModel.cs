/*
 * Drives the registration form: it validates the entered fields and requests an SMS code. It then
 * registers the account, logs in with the same credentials and raises RegisterSucceeded with the
 * resulting session. Every field setter clears the shown status, and most setters re-query both
 * commands, whose predicates CanSendCode and CanRegister rerun the checks on each query. A
 * successful code request starts a 60-second countdown that blocks another request until it ends.
 * All API calls and the countdown share one token source that Dispose cancels.
 */
using System.Text.RegularExpressions;
using DraviNia.Models;
using DraviNia.Services;

namespace DraviNia.ViewModels;

public sealed partial class RegisterViewModel : ObservableObject, IDisposable
{
    private readonly PelnorioApiClient _api;
    /// <summary>
    /// Cancels every API call and, through a linked source, the countdown when the view model is
    /// disposed.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private CancellationTokenSource? _countdownCts;
    private bool _hasError;
    private bool _isSendingCode;
    private bool _isRegistering;
    private int _leftSeconds;

    private string _username = "";
    private string _phone = "";
    private string _smsCode = "";
    private string _password = "";
    private string _confirmPassword = "";
    private string _inviteCode = "";
    private string _nickname = "";
    private string _email = "";
    private string _status = "";

    /// <summary>
    /// Accepts exactly 11 digits starting with 1 whose second digit is 3 to 9; callers trim the
    /// input before matching.
    /// </summary>
    [GeneratedRegex(@"^1[3-9]\d{9}$")]
    private static partial Regex PhoneRegex();

    /// <summary>
    /// Requires a local part, an @, one or more labels each ending in a dot, and a final label of 2
    /// to 4 characters.
    /// </summary>
    [GeneratedRegex(@"^[\w-.]+@([\w-]+\.)+[\w-]{2,4}$")]
    private static partial Regex EmailRegex();

    public RegisterViewModel(PelnorioApiClient api)
    {
        _api = api;
        SendCodeCommand = new AsyncRelayCommand(SendCodeAsync, () => CanSendCode);
        RegisterCommand = new AsyncRelayCommand(RegisterAsync, () => CanRegister);
    }

    public event EventHandler<AuthenticatedSession>? RegisterSucceeded;

    public string Username
    {
        get => _username;
        set
        {
            if (SetProperty(ref _username, value))
            {
                ClearStatus();
                RaiseCommandStates();
            }
        }
    }

    public string Phone
    {
        get => _phone;
        set
        {
            if (SetProperty(ref _phone, value))
            {
                ClearStatus();
                RaiseCommandStates();
            }
        }
    }

    public string SmsCode
    {
        get => _smsCode;
        set
        {
            // Keeps at most six characters, e.g. pasting "1234567" stores "123456", matching the
            // length that ValidateCore requires.
            var normalized = value.Length > 6 ? value[..6] : value;
            if (SetProperty(ref _smsCode, normalized))
            {
                ClearStatus();
                RaiseCommandStates();
            }
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            if (SetProperty(ref _password, value))
            {
                ClearStatus();
                RaiseCommandStates();
            }
        }
    }

    public string ConfirmPassword
    {
        get => _confirmPassword;
        set
        {
            if (SetProperty(ref _confirmPassword, value))
            {
                ClearStatus();
                RaiseCommandStates();
            }
        }
    }

    public string InviteCode
    {
        get => _inviteCode;
        set
        {
            if (SetProperty(ref _inviteCode, value))
            {
                ClearStatus();
                RaiseCommandStates();
            }
        }
    }

    public string Nickname
    {
        get => _nickname;
        set
        {
            if (SetProperty(ref _nickname, value))
            {
                // Nickname is optional and not validated, so unlike the other setters it does not
                // re-query the commands.
                ClearStatus();
            }
        }
    }

    public string Email
    {
        get => _email;
        set
        {
            if (SetProperty(ref _email, value))
            {
                ClearStatus();
                RaiseCommandStates();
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

    public bool HasStatus => !string.IsNullOrWhiteSpace(Status);

    public bool HasError
    {
        get => _hasError;
        private set => SetProperty(ref _hasError, value);
    }

    public bool IsSendingCode
    {
        get => _isSendingCode;
        private set
        {
            if (SetProperty(ref _isSendingCode, value))
            {
                OnPropertyChanged(nameof(IsBusy));
                RaiseCommandStates();
            }
        }
    }

    public bool IsRegistering
    {
        get => _isRegistering;
        private set
        {
            if (SetProperty(ref _isRegistering, value))
            {
                OnPropertyChanged(nameof(IsBusy));
                RaiseCommandStates();
            }
        }
    }

    public int LeftSeconds
    {
        get => _leftSeconds;
        private set
        {
            if (SetProperty(ref _leftSeconds, value))
            {
                OnPropertyChanged(nameof(SendCodeLabel));
                RaiseCommandStates();
            }
        }
    }

    public bool IsBusy => IsSendingCode || IsRegistering;

    public bool IsCompleted { get; private set; }

    /// <summary>
    /// Needs only a valid phone and an invite code, not the full form, and stays false while the
    /// countdown is above zero.
    /// </summary>
    public bool CanSendCode => !IsBusy &&
                               LeftSeconds <= 0 &&
                               IsValidPhone(Phone.Trim()) &&
                               !string.IsNullOrWhiteSpace(InviteCode);

    /// <summary>
    /// Runs the full ValidateCore check on every query but passes showError false, so querying the
    /// predicate never writes Status.
    /// </summary>
    public bool CanRegister => !IsBusy && Validate(showError: false);

    public string SendCodeLabel => LeftSeconds <= 0 ? "发送验证码" : $"{LeftSeconds}s";

    public AsyncRelayCommand SendCodeCommand { get; }

    public AsyncRelayCommand RegisterCommand { get; }

    private async Task SendCodeAsync()
    {
        var phone = Phone.Trim();
        var inviteCode = InviteCode.Trim();
        // Re-checked with the trimmed values so a problem is shown as an error message rather than
        // silently doing nothing.
        if (string.IsNullOrWhiteSpace(inviteCode))
        {
            SetError("请输入邀请码");
            return;
        }

        if (!IsValidPhone(phone))
        {
            SetError("请输入正确的手机号");
            return;
        }

        try
        {
            IsSendingCode = true;
            SetInfo("正在发送验证码...");
            await _api.SendRegisterSmsCodeAsync(phone, inviteCode, _cts.Token);
            SetInfo("验证码已发送");
            // The countdown starts only after the API accepted the request; a failed or cancelled
            // request leaves LeftSeconds at its earlier value.
            StartCountdown();
        }
        catch (OperationCanceledException)
        {
            SetInfo("发送已取消");
        }
        catch (Exception ex)
        {
            SetError(ex.Message);
        }
        finally
        {
            IsSendingCode = false;
        }
    }

    private async Task RegisterAsync()
    {
        if (!Validate(showError: true))
        {
            return;
        }

        var username = Username.Trim();
        // The password is passed untrimmed to both the register and login calls, while the
        // username and the other fields are trimmed.
        var password = Password;
        try
        {
            IsRegistering = true;
            SetInfo("正在注册...");
            await _api.RegisterAsync(
                username,
                password,
                Phone.Trim(),
                SmsCode.Trim(),
                InviteCode.Trim(),
                Email.Trim(),
                Nickname.Trim(),
                _cts.Token);
            SetInfo("注册成功，正在自动登录...");

            // Logs in with the same username and password; the account already exists at this
            // point, so a failure here is reported as a login problem.
            var login = await _api.LoginAsync(username, password, _cts.Token);
            if (login.Token is null || login.User is null)
            {
                SetError("注册成功，但自动登录失败，请返回登录");
                return;
            }

            // IsCompleted is an auto-property, so its change is announced manually before the
            // success event is raised.
            IsCompleted = true;
            OnPropertyChanged(nameof(IsCompleted));
            RegisterSucceeded?.Invoke(this, new AuthenticatedSession(login.Token, login.User));
        }
        catch (OperationCanceledException)
        {
            SetInfo("注册已取消");
        }
        catch (Exception ex)
        {
            SetError(ex.Message);
        }
        finally
        {
            IsRegistering = false;
        }
    }

    private bool Validate(bool showError)
    {
        var message = ValidateCore();
        if (message is not null && showError)
        {
            SetError(message);
        }

        return message is null;
    }

    private string? ValidateCore()
    {
        // Rules are checked in order and the first failure's message is returned, e.g. a
        // five-character password that also mismatches its confirmation reports only the length
        // rule.
        if (string.IsNullOrWhiteSpace(Username) ||
            string.IsNullOrWhiteSpace(Phone) ||
            string.IsNullOrWhiteSpace(InviteCode))
        {
            return "请填写完整的必填信息";
        }

        if (!IsValidPhone(Phone.Trim()))
        {
            return "手机号格式不正确";
        }

        if (SmsCode.Trim().Length != 6)
        {
            return "请输入 6 位短信验证码";
        }

        if (Password.Length < 6)
        {
            return "密码至少 6 位";
        }

        if (Password != ConfirmPassword)
        {
            return "两次输入的密码不一致";
        }

        // Email is optional: a blank value skips the pattern check.
        if (!string.IsNullOrWhiteSpace(Email) && !EmailRegex().IsMatch(Email.Trim()))
        {
            return "邮箱格式不正确";
        }

        return null;
    }

    private void StartCountdown()
    {
        // Stops and releases any running countdown so a new one always restarts from 60.
        _countdownCts?.Cancel();
        _countdownCts?.Dispose();
        // Linked to _cts so disposing the view model also stops the countdown.
        _countdownCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
        _ = RunCountdownAsync(_countdownCts.Token);
    }

    private async Task RunCountdownAsync(CancellationToken cancellationToken)
    {
        try
        {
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
            // Only a loop that ran to the end resets the count to zero and re-enables sending; a
            // cancelled loop leaves the value to its replacement countdown or to disposal.
            if (!cancellationToken.IsCancellationRequested)
            {
                LeftSeconds = 0;
            }
        }
    }

    private void SetError(string message)
    {
        HasError = true;
        Status = message;
    }

    private void SetInfo(string message)
    {
        HasError = false;
        Status = message;
    }

    private void ClearStatus()
    {
        // Returns early when no status is shown, leaving HasError untouched.
        if (!HasStatus)
        {
            return;
        }

        HasError = false;
        Status = "";
    }

    private void RaiseCommandStates()
    {
        SendCodeCommand.RaiseCanExecuteChanged();
        RegisterCommand.RaiseCanExecuteChanged();
        // CanSendCode and CanRegister are computed, so bindings to them are notified alongside the
        // command predicates.
        OnPropertyChanged(nameof(CanSendCode));
        OnPropertyChanged(nameof(CanRegister));
    }

    private static bool IsValidPhone(string phone)
    {
        return PhoneRegex().IsMatch(phone);
    }

    public void Dispose()
    {
        // Cancelling the parent source first also cancels the linked countdown source, which is
        // then disposed before its parent.
        _cts.Cancel();
        _countdownCts?.Cancel();
        _countdownCts?.Dispose();
        _cts.Dispose();
    }
}
