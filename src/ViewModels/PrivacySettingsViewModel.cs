/*
 * Loads two search-visibility flags from the API and saves each toggle as soon as it changes. If
 * the save fails or is cancelled, it restores the previous pair of values. Both property setters
 * capture the pair before the change and start a save that is not awaited. ApplySettings raises
 * the _isApplying flag so that values written by a load or a rollback pass through the same
 * setters without starting another save. IsLoading and IsSaving together gate editing and the
 * refresh command, and SetStatus reports the outcome of each operation.
 */
using DraviNia.Services;

namespace DraviNia.ViewModels;

public sealed class PrivacySettingsViewModel : ObservableObject
{
    private readonly PelnorioApiClient _api;
    private CancellationToken _cancellationToken;
    private bool _isLoading;
    private bool _isSaving;
    /// <summary>
    /// True only while ApplySettings writes the flags; the setters check it to tell programmatic
    /// writes apart from user toggles.
    /// </summary>
    private bool _isApplying;
    private bool _hasError;
    private bool _allowPhoneSearch = true;
    private bool _allowIdSearch = true;
    private string _status = "";

    public PrivacySettingsViewModel(PelnorioApiClient api, CancellationToken cancellationToken)
    {
        _api = api;
        _cancellationToken = cancellationToken;
        RefreshCommand = new AsyncRelayCommand(RefreshAsync, () => !IsLoading && !IsSaving);
    }

    public bool AllowPhoneSearch
    {
        get => _allowPhoneSearch;
        set
        {
            // Both old values are read before SetProperty so a rollback restores the pair as it
            // was, e.g. toggling phone search off from (true, true) sends (false, true) and on
            // failure reverts to (true, true).
            var oldPhone = _allowPhoneSearch;
            var oldId = _allowIdSearch;
            if (SetProperty(ref _allowPhoneSearch, value) && !_isApplying)
            {
                // The save runs unawaited; its own try block catches failures from the API call,
                // so the discarded task is not relied on to surface them.
                _ = SaveOrRollbackAsync(oldPhone, oldId);
            }
        }
    }

    public bool AllowIdSearch
    {
        get => _allowIdSearch;
        set
        {
            var oldPhone = _allowPhoneSearch;
            var oldId = _allowIdSearch;
            if (SetProperty(ref _allowIdSearch, value) && !_isApplying)
            {
                _ = SaveOrRollbackAsync(oldPhone, oldId);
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

    public bool HasError
    {
        get => _hasError;
        private set => SetProperty(ref _hasError, value);
    }

    public bool HasStatus => !string.IsNullOrWhiteSpace(Status);

    public bool CanEdit => !IsLoading && !IsSaving;

    public AsyncRelayCommand RefreshCommand { get; }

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
            var settings = await _api.GetPrivacySettingsAsync(_cancellationToken);
            ApplySettings(settings.AllowPhoneSearch, settings.AllowIdSearch);
        }
        catch (OperationCanceledException)
        {
            SetStatus("隐私设置加载已取消", true);
        }
        catch (Exception ex)
        {
            SetStatus($"隐私设置加载失败：{ex.Message}", true);
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task SaveOrRollbackAsync(bool oldPhone, bool oldId)
    {
        // A toggle made while a load or another save is running returns here without sending or
        // reverting anything.
        if (IsLoading || IsSaving)
        {
            return;
        }

        try
        {
            IsSaving = true;
            Status = "";
            // Sends the current pair of values, which already include the toggle that started this
            // save.
            await _api.UpdatePrivacySettingsAsync(AllowPhoneSearch, AllowIdSearch, _cancellationToken);
            SetStatus("隐私设置已更新", false);
        }
        catch (OperationCanceledException)
        {
            ApplySettings(oldPhone, oldId);
            SetStatus("隐私设置更新已取消", true);
        }
        catch (Exception ex)
        {
            ApplySettings(oldPhone, oldId);
            SetStatus($"隐私设置更新失败：{ex.Message}", true);
        }
        finally
        {
            IsSaving = false;
        }
    }

    private void ApplySettings(bool allowPhoneSearch, bool allowIdSearch)
    {
        // Set around both assignments so the setters still update and notify the bound view but
        // skip SaveOrRollbackAsync.
        _isApplying = true;
        AllowPhoneSearch = allowPhoneSearch;
        AllowIdSearch = allowIdSearch;
        _isApplying = false;
    }

    private void NotifyBusyChanged()
    {
        OnPropertyChanged(nameof(CanEdit));
        // RefreshCommand's predicate reads IsLoading and IsSaving, so it must be re-queried
        // whenever either flag changes.
        RefreshCommand.RaiseCanExecuteChanged();
    }

    private void SetStatus(string message, bool isError)
    {
        HasError = isError;
        Status = message;
    }
}
