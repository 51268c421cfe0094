/*
 * Shows a delete-account view-model, refreshing its compiled bindings and the InfoBar severity
 * whenever the view-model reports an error, status or deleting change. The setter moves the change
 * subscription, the handler filters property names, and unloading detaches it and disposes the
 * view-model it was given.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class DeleteAccountDialog : UserControl
{
    private DeleteAccountViewModel _viewModel;

    public DeleteAccountDialog(DeleteAccountViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;

        Unloaded += DeleteAccountDialog_Unloaded;
    }

    public DeleteAccountViewModel ViewModel
    {
        get => _viewModel;
        private set
        {
            // Only the constructor calls this setter, so the old view-model is null there.
            if (_viewModel is not null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            _viewModel = value;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            Bindings.Update();
            SyncStatusSeverity();
        }
    }

    /// <summary>
    /// Success is the result whenever HasError is false, even with no status shown.
    /// </summary>
    public InfoBarSeverity StatusSeverity => ViewModel.HasError
        ? InfoBarSeverity.Error
        : InfoBarSeverity.Success;

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Other property names are ignored, so unrelated changes cause no refresh.
        if (e.PropertyName is nameof(DeleteAccountViewModel.HasError)
            or nameof(DeleteAccountViewModel.HasStatus)
            or nameof(DeleteAccountViewModel.Status)
            or nameof(DeleteAccountViewModel.IsDeleting))
        {
            Bindings.Update();
            SyncStatusSeverity();
        }
    }

    // The dialog imperatively keeps the InfoBar's Severity in sync with the view-model's error state.
    private void SyncStatusSeverity() => StatusInfoBar.Severity = StatusSeverity;

    private void DeleteAccountDialog_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            // Once unloaded, the handler is not attached again, so a reload would show a disposed
            // view-model.
            _viewModel.Dispose();
        }
    }
}
