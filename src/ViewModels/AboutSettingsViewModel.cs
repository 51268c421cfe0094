using DraviNia.Services;

namespace DraviNia.ViewModels;

/// <summary>
/// The about page: app name and version, the update check with an in-app download of the new
/// installer, the legal pages, and the cloud backup and restore of the chat history (through the
/// shell, which owns the local chat data).
/// </summary>
public sealed class AboutSettingsViewModel : ObservableObject
{
    /// <summary>The product's web pages open in the browser.</summary>
    private const string WebsiteUrl = "https://dravinia.example";

    private readonly ShellViewModel _shell;
    private readonly PelnorioApiClient _api;
    private readonly UpdateDownloadService _updateDownload;
    private readonly ExternalLauncherService _launcher;
    private string? _latestDownloadUrl;
    private string _status = "";
    private string _updateSummary = "";
    private string _updateDownloadLabel = "";
    private double _updateDownloadProgress;
    private bool _hasError;
    private bool _isCheckingUpdate;
    private bool _isDownloadingUpdate;
    private bool _isBackingUpChats;
    private bool _isRestoringChats;

    public AboutSettingsViewModel(ShellViewModel shell, PelnorioApiClient api, UpdateDownloadService updateDownload, ExternalLauncherService launcher)
    {
        _shell = shell;
        _api = api;
        _updateDownload = updateDownload;
        _launcher = launcher;
        var version = typeof(AboutSettingsViewModel).Assembly.GetName().Version ?? new Version(1, 0, 0);
        VersionName = $"{version.Major}.{version.Minor}.{Math.Max(0, version.Build)}";
        // 1.2.3 is 10203, the number the server compares.
        CurrentVersionCode = version.Major * 10000 + version.Minor * 100 + Math.Max(0, version.Build);
        CheckUpdateCommand = new AsyncRelayCommand(CheckUpdateAsync, () => !IsCheckingUpdate);
        DownloadUpdateCommand = new AsyncRelayCommand(DownloadUpdateAsync, () => CanDownloadUpdate);
        OpenLatestDownloadCommand = new AsyncRelayCommand(() => OpenAsync(_latestDownloadUrl!), () => CanOpenLatestDownload);
        BackupChatsCommand = new AsyncRelayCommand(BackupChatsAsync, () => !IsChatBackupBusy);
        OpenPrivacyPolicyCommand = new AsyncRelayCommand(() => OpenAsync(WebsiteUrl + "/privacy"));
        OpenChildSafetyCommand = new AsyncRelayCommand(() => OpenAsync(WebsiteUrl + "/child-safety"));
        OpenOfficialSiteCommand = new AsyncRelayCommand(() => OpenAsync(WebsiteUrl));
        OpenUserAgreementCommand = new AsyncRelayCommand(() => OpenAsync(WebsiteUrl + "/agreement"));
        OpenDeleteAccountCommand = new AsyncRelayCommand(() => OpenAsync(WebsiteUrl + "/account/delete"));
    }

    public string AppName => AppBrand.DisplayName;

    public string VersionName { get; }

    public int CurrentVersionCode { get; }

    public string Version => $"版本 {VersionName}";

    public string CurrentVersionCodeLabel => $"版本号 {CurrentVersionCode}";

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

    public bool IsCheckingUpdate
    {
        get => _isCheckingUpdate;
        private set
        {
            if (SetProperty(ref _isCheckingUpdate, value)) CheckUpdateCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>Text about the newer version; empty while there is none.</summary>
    public string UpdateSummary
    {
        get => _updateSummary;
        private set
        {
            if (SetProperty(ref _updateSummary, value)) OnPropertyChanged(nameof(HasUpdateSummary));
        }
    }

    public bool HasUpdateSummary => !string.IsNullOrWhiteSpace(UpdateSummary);

    public bool IsDownloadingUpdate
    {
        get => _isDownloadingUpdate;
        private set
        {
            if (SetProperty(ref _isDownloadingUpdate, value)) NotifyDownloadStateChanged();
        }
    }

    public string UpdateDownloadLabel
    {
        get => _updateDownloadLabel;
        private set => SetProperty(ref _updateDownloadLabel, value);
    }

    /// <summary>0..100, for the progress bar.</summary>
    public double UpdateDownloadProgress
    {
        get => _updateDownloadProgress;
        private set => SetProperty(ref _updateDownloadProgress, value);
    }

    /// <summary>A newer version with an installer address is known.</summary>
    public bool CanOpenLatestDownload => !string.IsNullOrWhiteSpace(_latestDownloadUrl);

    public bool CanDownloadUpdate => CanOpenLatestDownload && !IsDownloadingUpdate;

    public bool IsBackingUpChats
    {
        get => _isBackingUpChats;
        private set
        {
            if (SetProperty(ref _isBackingUpChats, value)) NotifyBackupStateChanged();
        }
    }

    public bool IsRestoringChats
    {
        get => _isRestoringChats;
        private set
        {
            if (SetProperty(ref _isRestoringChats, value)) NotifyBackupStateChanged();
        }
    }

    public bool IsChatBackupBusy => IsBackingUpChats || IsRestoringChats;

    public AsyncRelayCommand CheckUpdateCommand { get; }
    public AsyncRelayCommand DownloadUpdateCommand { get; }
    public AsyncRelayCommand OpenLatestDownloadCommand { get; }
    public AsyncRelayCommand BackupChatsCommand { get; }
    public AsyncRelayCommand OpenPrivacyPolicyCommand { get; }
    public AsyncRelayCommand OpenChildSafetyCommand { get; }
    public AsyncRelayCommand OpenOfficialSiteCommand { get; }
    public AsyncRelayCommand OpenUserAgreementCommand { get; }
    public AsyncRelayCommand OpenDeleteAccountCommand { get; }

    /// <summary>
    /// Replaces this account's local chat data with the latest cloud backup and refreshes the
    /// lists; throws with the reason on failure (after showing it in Status).
    /// </summary>
    public async Task RestoreChatsWithProgressAsync(IProgress<string> progress)
    {
        var path = Path.Combine(Path.GetTempPath(), $"pelnorio-chat-restore-{Guid.NewGuid():N}.json");
        try
        {
            IsRestoringChats = true;
            Status = "";
            progress.Report("正在查询云端备份...");
            var backup = await _api.GetLatestBackupAsync(CancellationToken.None);
            if (string.IsNullOrWhiteSpace(backup?.BackupUrl))
            {
                throw new InvalidOperationException("云端暂无聊天记录备份");
            }

            progress.Report("正在下载备份文件...");
            await new AttachmentDownloadService().SaveAsync(backup.BackupUrl, path, null, CancellationToken.None);
            progress.Report("正在恢复聊天记录...");
            await _shell.RestoreChatHistoryAsync(path);
            SetStatus("聊天记录已恢复", false);
        }
        catch (Exception ex)
        {
            // The page's restore dialog shows the reason as well.
            SetStatus($"恢复聊天记录失败：{ex.Message}", true);
            throw;
        }
        finally
        {
            IsRestoringChats = false;
            File.Delete(path);
        }
    }

    private async Task CheckUpdateAsync()
    {
        try
        {
            IsCheckingUpdate = true;
            Status = "";
            var latest = await _api.CheckVersionAsync(CurrentVersionCode, CancellationToken.None);
            if (latest is null || latest.VersionCode <= CurrentVersionCode)
            {
                _latestDownloadUrl = null;
                UpdateSummary = "";
                SetStatus("当前已是最新版本", false);
            }
            else
            {
                _latestDownloadUrl = latest.DownloadUrl;
                UpdateSummary = $"新版本 {latest.VersionName}{(latest.Force ? "（需更新后使用）" : "")}：{latest.Summary}";
                SetStatus($"发现新版本 {latest.VersionName}", false);
            }
            NotifyDownloadStateChanged();
        }
        catch (Exception ex)
        {
            SetStatus($"检查更新失败：{ex.Message}", true);
        }
        finally
        {
            IsCheckingUpdate = false;
        }
    }

    /// <summary>Downloads the installer with progress, then opens it.</summary>
    private async Task DownloadUpdateAsync()
    {
        try
        {
            IsDownloadingUpdate = true;
            UpdateDownloadProgress = 0;
            UpdateDownloadLabel = "正在下载更新...";
            var progress = new Progress<double>(value =>
            {
                UpdateDownloadProgress = value * 100;
                UpdateDownloadLabel = $"正在下载更新 {value:P0}";
            });
            var path = await _updateDownload.DownloadAsync(_latestDownloadUrl!, progress, CancellationToken.None);
            UpdateDownloadLabel = "已下载：" + path;
            await _launcher.OpenUriAsync(path);
        }
        catch (Exception ex)
        {
            UpdateDownloadLabel = "";
            SetStatus($"下载更新失败：{ex.Message}", true);
        }
        finally
        {
            IsDownloadingUpdate = false;
        }
    }

    private async Task BackupChatsAsync()
    {
        try
        {
            IsBackingUpChats = true;
            Status = "";
            await _shell.BackupChatHistoryAsync();
            SetStatus("聊天记录已备份到云端", false);
        }
        catch (Exception ex)
        {
            SetStatus($"备份聊天记录失败：{ex.Message}", true);
        }
        finally
        {
            IsBackingUpChats = false;
        }
    }

    private async Task OpenAsync(string url)
    {
        try
        {
            await _launcher.OpenUriAsync(url);
        }
        catch (Exception ex)
        {
            SetStatus($"打开失败：{ex.Message}", true);
        }
    }

    private void NotifyDownloadStateChanged()
    {
        OnPropertyChanged(nameof(CanOpenLatestDownload));
        OnPropertyChanged(nameof(CanDownloadUpdate));
        DownloadUpdateCommand.RaiseCanExecuteChanged();
        OpenLatestDownloadCommand.RaiseCanExecuteChanged();
    }

    private void NotifyBackupStateChanged()
    {
        OnPropertyChanged(nameof(IsChatBackupBusy));
        BackupChatsCommand.RaiseCanExecuteChanged();
    }

    private void SetStatus(string message, bool isError)
    {
        HasError = isError;
        Status = message;
    }
}
