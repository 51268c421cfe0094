/*
 * Shows a group avatar view model's picture and status, keeping compiled bindings, the displayed
 * picture and the info bar severity in step with the model's property changes. Setting the view
 * model subscribes to its PropertyChanged, refreshes bindings and starts a picture load. Later
 * changes to the URL or avatar flag restart that load and cancel the previous one. One
 * cancellation source and cache are shared across loads and released on unload.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.Services;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class GroupAvatarDialog : UserControl
{
    private readonly AvatarCacheService _avatarCache = new();
    /// <summary>
    /// Replaced on each load, so a slower earlier fetch is cancelled or ignored rather than
    /// overwriting a newer picture.
    /// </summary>
    private CancellationTokenSource _avatarLoadCts;
    private GroupAvatarViewModel _viewModel;

    public GroupAvatarDialog(GroupAvatarViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
        Unloaded += GroupAvatarDialog_Unloaded;
    }

    public GroupAvatarViewModel ViewModel
    {
        get => _viewModel;
        private set
        {
            // Unsubscribes the previous model so its changes stop refreshing this control.
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            _viewModel = value;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            Bindings.Update();
            _ = SyncAvatarImageSourceAsync();
            SyncStatusSeverity();
        }
    }

    private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(GroupAvatarViewModel.AvatarUrl) ||
            e.PropertyName == nameof(GroupAvatarViewModel.HasAvatar) ||
            e.PropertyName == nameof(GroupAvatarViewModel.HasError) ||
            e.PropertyName == nameof(GroupAvatarViewModel.HasStatus) ||
            e.PropertyName == nameof(GroupAvatarViewModel.Status) ||
            e.PropertyName == nameof(GroupAvatarViewModel.IsUploading))
        {
            Bindings.Update();
            // Only URL or avatar-flag changes reload the picture; status changes just refresh
            // bindings and severity.
            if (e.PropertyName == nameof(GroupAvatarViewModel.AvatarUrl) ||
                e.PropertyName == nameof(GroupAvatarViewModel.HasAvatar))
            {
                _ = SyncAvatarImageSourceAsync();
            }
            SyncStatusSeverity();
        }
    }

    private async Task SyncAvatarImageSourceAsync()
    {
        _avatarLoadCts?.Cancel();
        _avatarLoadCts?.Dispose();
        _avatarLoadCts = new CancellationTokenSource();
        var token = _avatarLoadCts.Token;
        var avatarUrl = _viewModel?.AvatarUrl;

        // Clears the old picture at once so it isn't shown while the new one loads.
        AvatarPicture.ProfilePicture = null;

        try
        {
            var imageSource = await _avatarCache.GetAvatarAsync(avatarUrl, token);
            // If the URL changed from A to B while A loaded, A's result is dropped here.
            if (!token.IsCancellationRequested && avatarUrl == _viewModel?.AvatarUrl)
            {
                AvatarPicture.ProfilePicture = imageSource;
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch
        {
            AvatarPicture.ProfilePicture = null;
        }
    }

    private void SyncStatusSeverity()
    {
        // Any state without an error shows as success.
        StatusInfoBar.Severity = ViewModel.HasError
            ? InfoBarSeverity.Error
            : InfoBarSeverity.Success;
    }

    private void GroupAvatarDialog_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_viewModel != null)
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
        
        // Stops an in-flight load before the cache is disposed.
        _avatarLoadCts?.Cancel();
        _avatarLoadCts?.Dispose();
        _avatarLoadCts = null;
        _avatarCache.Dispose();
    }
}
