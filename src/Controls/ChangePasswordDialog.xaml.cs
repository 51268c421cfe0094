/*
 * Hosts a change-password form for a ChangePasswordViewModel assigned after construction. The
 * three password boxes push their text into the view model, and its property notifications flow
 * back into the compiled bindings and the info bar's severity. Setting ViewModel moves the
 * PropertyChanged subscription from the old instance to the new one, and unloading removes it.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class ChangePasswordDialog : UserControl
{
    private ChangePasswordViewModel? _viewModel;

    public ChangePasswordDialog()
    {
        InitializeComponent();
        Unloaded += ChangePasswordDialog_Unloaded;
    }

    public ChangePasswordViewModel? ViewModel
    {
        get => _viewModel;
        set
        {
            // The previous view model is detached first, so a replaced instance can no longer
            // refresh this control.
            if (_viewModel is not null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            _viewModel = value;
            if (_viewModel is not null)
            {
                _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }

            // ViewModel raises no change notification, so the compiled bindings are refreshed here.
            Bindings.Update();
            SyncStatusSeverity();
        }
    }

    /// <summary>
    /// Only HasError true gives Error; a null view model or false gives Success.
    /// </summary>
    public InfoBarSeverity StatusSeverity => ViewModel?.HasError == true
        ? InfoBarSeverity.Error
        : InfoBarSeverity.Success;

    // The PasswordBoxes have no binding: each change is copied into the view model.
    private void OldPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        // Text typed while no view model is set is not recorded anywhere.
        if (ViewModel is not null) ViewModel.OldPassword = OldPasswordBox.Password;
    }

    private void NewPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (ViewModel is not null) ViewModel.NewPassword = NewPasswordBox.Password;
    }

    private void ConfirmPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (ViewModel is not null) ViewModel.ConfirmPassword = ConfirmPasswordBox.Password;
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these four properties trigger a refresh, so the password fields changing on each
        // keystroke do not re-run Bindings.Update.
        if (e.PropertyName is nameof(ChangePasswordViewModel.HasError)
            or nameof(ChangePasswordViewModel.HasStatus)
            or nameof(ChangePasswordViewModel.Status)
            or nameof(ChangePasswordViewModel.IsSaving))
        {
            Bindings.Update();
            SyncStatusSeverity();
        }
    }

    // Severity is not bound in XAML, so it follows HasError from here.
    private void SyncStatusSeverity() => StatusInfoBar.Severity = StatusSeverity;

    private void ChangePasswordDialog_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }
}
