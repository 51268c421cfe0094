/*
 * Connects a registration dialog to its view model: it copies password box text into the view
 * model and refreshes compiled bindings when chosen view model properties change. After each
 * refresh it sets the info bar's severity in code from the view model's error flag. On unload it
 * detaches its handler and disposes the view model.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class RegisterDialog
{
    /// <summary>
    /// Stays null until the constructor runs the setter, which is why the setter checks for null
    /// before detaching.
    /// </summary>
    private RegisterViewModel _viewModel = null!;

    public RegisterDialog(RegisterViewModel viewModel)
    {
        InitializeComponent();
        // Assigned after InitializeComponent because the setter calls Bindings.Update and writes
        // to StatusInfoBar.
        ViewModel = viewModel;
        Unloaded += RegisterDialog_Unloaded;
    }

    public RegisterViewModel ViewModel
    {
        get => _viewModel;
        private set
        {
            // Detaching first stops a replaced view model from still calling into this dialog.
            if (_viewModel is not null)
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;

            _viewModel = value;
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            Bindings.Update();
            SyncStatusSeverity();
        }
    }

    /// <summary>
    /// A false HasError yields Success even when no status is shown.
    /// </summary>
    public InfoBarSeverity StatusSeverity => ViewModel.HasError
        ? InfoBarSeverity.Error
        : InfoBarSeverity.Success;

    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        => ViewModel.Password = PasswordBox.Password;

    private void ConfirmPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        => ViewModel.ConfirmPassword = ConfirmPasswordBox.Password;

    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these five property names trigger a full refresh; any other change is ignored here.
        if (e.PropertyName is nameof(RegisterViewModel.HasError)
            or nameof(RegisterViewModel.HasStatus)
            or nameof(RegisterViewModel.Status)
            or nameof(RegisterViewModel.IsBusy)
            or nameof(RegisterViewModel.SendCodeLabel))
        {
            Bindings.Update();
            SyncStatusSeverity();
        }
    }

    private void SyncStatusSeverity() => StatusInfoBar.Severity = StatusSeverity;

    private void RegisterDialog_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            // The dialog disposes the view model it was given, so that instance should not be used
            // after unload.
            _viewModel.Dispose();
        }
    }
}
