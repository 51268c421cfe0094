/*
 * Keeps the privacy settings UI, its compiled bindings and the status InfoBar's severity in step
 * with a swappable view model. Assigning ViewModel moves the PropertyChanged subscription,
 * refreshes bindings and recomputes severity. Loaded reattaches and runs InitializeAsync once per
 * control; Unloaded detaches.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class PrivacySettingsControl : UserControl
{
    private PrivacySettingsViewModel? _viewModel;
    /// <summary>
    /// Never reset, so a view model assigned after the first load is not initialized by this
    /// control.
    /// </summary>
    private bool _initialized;

    public PrivacySettingsControl()
    {
        InitializeComponent();
        Loaded += PrivacySettingsControl_Loaded;
        Unloaded += PrivacySettingsControl_Unloaded;
    }

    public PrivacySettingsViewModel? ViewModel
    {
        get => _viewModel;
        set
        {
            // Detaching from the old view model first stops its changes from updating this control
            // after a swap.
            if (_viewModel is not null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            _viewModel = value;

            if (_viewModel is not null)
            {
                _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }

            Bindings.Update();
            SyncStatusSeverity();
        }
    }

    private async void PrivacySettingsControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Unloaded unsubscribes; assigning the same view model again runs the setter, which
        // subscribes once more and refreshes the bindings and severity.
        ViewModel = _viewModel;
        if (_initialized || _viewModel is null)
        {
            return;
        }

        // Set before the await, so a Loaded that fires while initialization is pending returns
        // early.
        _initialized = true;
        await _viewModel.InitializeAsync();
    }

    private void PrivacySettingsControl_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }

    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these property changes trigger Bindings.Update and the severity refresh; other
        // changes reach no bindings through this handler.
        if (e.PropertyName is
            nameof(PrivacySettingsViewModel.HasError) or
            nameof(PrivacySettingsViewModel.HasStatus) or
            nameof(PrivacySettingsViewModel.Status) or
            nameof(PrivacySettingsViewModel.CanEdit) or
            nameof(PrivacySettingsViewModel.IsLoading) or
            nameof(PrivacySettingsViewModel.IsSaving))
        {
            Bindings.Update();
            SyncStatusSeverity();
        }
    }

    private void SyncStatusSeverity()
    {
        // A null view model also yields Success, because null == true is false.
        StatusInfoBar.Severity = ViewModel?.HasError == true
            ? InfoBarSeverity.Error
            : InfoBarSeverity.Success;
    }
}
