/*
 * Drives QR-code login. RefreshQrAsync asks the API for a new code, shows its image and starts a
 * background poll. The poll follows the code through its waiting, scanned and confirmed states
 * until it succeeds, fails, expires or is replaced. The current CancellationTokenSource and the
 * current QR id together mark which refresh is live, so a stale request or poll that finishes late
 * checks them and does nothing. On confirmation the poll stops and LoginSucceeded delivers the
 * token and user. CancelLoginWork and Dispose stop any pending work.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Media;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;

namespace DraviNia.ViewModels;

public sealed class LoginViewModel : ObservableObject, IDisposable
{
    private const int MaxConsecutiveFailures = 5;
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan PollLifetime = TimeSpan.FromMinutes(3);
    private static readonly TimeSpan MaxRetryDelay = TimeSpan.FromSeconds(10);
    private readonly PelnorioApiClient _api;
    /// <summary>
    /// Belongs to the most recent refresh; each refresh replaces it, and CancelPolling cancels and
    /// disposes it.
    /// </summary>
    private CancellationTokenSource? _pollingCts;
    /// <summary>
    /// Id of the code being polled; the poll loop exits as soon as this no longer equals its own
    /// id.
    /// </summary>
    private string? _qrId;
    /// <summary>
    /// Ensures PreparePcLoginAsync runs at most once per code, even though the scanned state comes
    /// back on every poll.
    /// </summary>
    private bool _pcPrepared;
    private bool _isLoadingQr;
    private ImageSource? _qrImage;
    private string _status = "等待扫码登录";
    private string _sessionNotice = "";

    public LoginViewModel(PelnorioApiClient api, AppSettingsService settingsService)
    {
        _api = api;
        RefreshQrCommand = new AsyncRelayCommand(RefreshQrAsync);
    }

    public event EventHandler<AuthenticatedSession>? LoginSucceeded;

    public string SessionNotice => _sessionNotice;
    public bool HasSessionNotice => !string.IsNullOrWhiteSpace(_sessionNotice);

    public void SetSessionNotice(string? message)
    {
        if (SetProperty(ref _sessionNotice, message!)) OnPropertyChanged(nameof(HasSessionNotice));
    }

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    public ImageSource? QrImage
    {
        get => _qrImage;
        private set => SetProperty(ref _qrImage, value);
    }

    public bool IsLoadingQr
    {
        get => _isLoadingQr;
        private set => SetProperty(ref _isLoadingQr, value);
    }

    public AsyncRelayCommand RefreshQrCommand { get; }

    public async Task RefreshQrAsync()
    {
        // Cancels any earlier poll before the new source becomes current, so only one poll updates
        // the status at a time.
        CancelPolling();
        var cts = new CancellationTokenSource();
        _pollingCts = cts;
        _pcPrepared = false;
        _qrId = null;
        QrImage = null;
        IsLoadingQr = true;
        Status = "正在加载二维码...";

        try
        {
            var qr = await _api.CreateQrAsync(cts.Token);
            // Checked after each await. If another refresh or a cancel has replaced this source in
            // the meantime, this call quits without touching state.
            if (!ReferenceEquals(_pollingCts, cts) || cts.IsCancellationRequested) return;
            if (qr?.QrId is null || qr.QrImage is null)
            {
                Status = "二维码加载失败";
                return;
            }

            _qrId = qr.QrId;
            QrImage = await ImageDataUrl.ToBitmapImageAsync(qr.QrImage);
            if (!ReferenceEquals(_pollingCts, cts) || cts.IsCancellationRequested) return;
            Status = "等待手机扫码";
            // The poll is started without being awaited, so this method returns once the image is
            // shown.
            _ = PollQrAsync(qr.QrId, cts.Token);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            Status = "二维码加载失败：" + exception.Message;
        }
        finally
        {
            // Only a refresh that is still current clears the loading flag; a superseded refresh
            // leaves it to the newer call.
            if (ReferenceEquals(_pollingCts, cts)) IsLoadingQr = false;
        }
    }

    public void CancelLoginWork() => CancelPolling();

    private async Task PollQrAsync(string qrId, CancellationToken cancellationToken)
    {
        // The three-minute deadline is counted from the start of this poll, whatever the server
        // reports.
        var deadline = DateTimeOffset.UtcNow + PollLifetime;
        var consecutiveFailures = 0;

        while (!cancellationToken.IsCancellationRequested &&
               string.Equals(_qrId, qrId, StringComparison.Ordinal))
        {
            if (DateTimeOffset.UtcNow >= deadline)
            {
                StopPolling(qrId, "二维码已过期，请刷新");
                break;
            }

            try
            {
                var status = await _api.GetQrStatusAsync(qrId, cancellationToken);
                var state = status?.Status?.Trim().ToLowerInvariant();
                switch (state)
                {
                    case "waiting":
                        consecutiveFailures = 0;
                        Status = "等待手机扫码";
                        break;

                    case "scanned":
                        Status = "已扫码，请在手机上确认";
                        if (!_pcPrepared)
                        {
                            await _api.PreparePcLoginAsync(qrId, cancellationToken);
                            _pcPrepared = true;
                        }
                        consecutiveFailures = 0;
                        break;

                    case "confirmed":
                        var token = status?.Token;
                        // A confirmed state that lacks a token or a user ends polling instead of
                        // raising a half-filled session.
                        if (string.IsNullOrWhiteSpace(token) || status?.User is null)
                        {
                            StopPolling(qrId, "登录数据异常，请刷新二维码");
                            break;
                        }

                        Status = "已确认，正在进入...";
                        var session = new AuthenticatedSession(token, status.User);
                        // Polling stops before the event fires, so handlers see a finished login
                        // with no poll left running.
                        StopPolling(qrId);
                        LoginSucceeded?.Invoke(this, session);
                        break;

                    case "rejected":
                        StopPolling(qrId, "手机已拒绝登录，请刷新二维码");
                        break;

                    case "expired":
                        StopPolling(qrId, "二维码已过期，请刷新");
                        break;

                    default:
                        // An unrecognised state is thrown; unless its message matches the expiry
                        // filter below, it counts as a connection failure.
                        throw new InvalidOperationException("服务端返回了无法识别的扫码状态。");
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (InvalidOperationException exception) when (
                exception.Message.Contains("EXPIRED", StringComparison.OrdinalIgnoreCase) ||
                exception.Message.Contains("二维码已失效", StringComparison.OrdinalIgnoreCase))
            {
                StopPolling(qrId, "二维码已过期，请刷新");
                break;
            }
            catch (Exception exception)
            {
                consecutiveFailures++;
                if (consecutiveFailures >= MaxConsecutiveFailures)
                {
                    StopPolling(qrId, "连接多次失败，请刷新二维码：" + exception.Message);
                    break;
                }
                Status = $"连接异常，正在重试（{consecutiveFailures}/{MaxConsecutiveFailures}）";
            }

            try
            {
                // Backoff from the failure count: 0 or 1 failure waits 2 s, 2 failures wait 4 s, 3
                // wait 8 s, and 4 are capped at 10 s. The fifth failure stops polling before any
                // wait.
                var interval = consecutiveFailures == 0
                    ? PollInterval
                    : TimeSpan.FromSeconds(Math.Min(
                        PollInterval.TotalSeconds * Math.Pow(2, consecutiveFailures - 1),
                        MaxRetryDelay.TotalSeconds));
                // After a StopPolling inside the switch, while this poll is still current, the
                // token is already cancelled, so this delay throws and ends the loop.
                await Task.Delay(interval, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    private void StopPolling(string qrId, string? status = null)
    {
        // Keeps a poll for an older code from clearing or cancelling the state of a newer one.
        if (!string.Equals(_qrId, qrId, StringComparison.Ordinal)) return;
        if (!string.IsNullOrWhiteSpace(status)) Status = status;
        _qrId = null;
        _pcPrepared = false;
        CancelPolling();
    }

    /// <summary>
    /// Also clears IsLoadingQr, which is why RefreshQrAsync sets that flag to true only after
    /// calling this.
    /// </summary>
    private void CancelPolling()
    {
        _pollingCts?.Cancel();
        _pollingCts?.Dispose();
        _pollingCts = null;
        IsLoadingQr = false;
    }

    public void Dispose() => CancelLoginWork();
}
