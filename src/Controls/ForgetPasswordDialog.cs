/*
 * Hosts a password-reset view model in a WinUI control, copying the typed new password into it and
 * refreshing the compiled bindings and the status InfoBar whenever selected view-model properties
 * change. The view model is subscribed to when assigned in the constructor, and unsubscribed and
 * disposed when the control unloads, so the control owns its lifetime.
 */
using DraviNia.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
namespace DraviNia.Controls
{
    public sealed partial class ForgetPasswordDialog : UserControl
    {
        private ForgetPasswordViewModel _viewModel;
        public ForgetPasswordDialog(ForgetPasswordViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            Unloaded += ForgetPasswordDialog_Unloaded;
        }
        public ForgetPasswordViewModel ViewModel
        {
            get => _viewModel;
            private set
            {
                // Detaches the previous view model first, so it no longer drives refreshes of this
                // control.
                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }

                _viewModel = value;
                _viewModel.PropertyChanged += ViewModel_PropertyChanged;

                // Re-evaluates the x:Bind bindings against the newly assigned view model.
                Bindings.Update();
                SyncStatusSeverity();
            }
        }

        /// <summary>
        /// For example, HasError true gives a red Error bar, and false gives Success.
        /// </summary>
        public InfoBarSeverity StatusSeverity => ViewModel.HasError
            ? InfoBarSeverity.Error
            : InfoBarSeverity.Success;
        private void NewPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The password is pushed into the view model in code on every keystroke rather than
            // through a binding.
            ViewModel.NewPassword = NewPasswordBox.Password;
        }
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these five properties trigger a refresh; any other property change is ignored
            // here.
            if (e.PropertyName == nameof(ForgetPasswordViewModel.HasError)
                || e.PropertyName == nameof(ForgetPasswordViewModel.HasStatus)
                || e.PropertyName == nameof(ForgetPasswordViewModel.Status)
                || e.PropertyName == nameof(ForgetPasswordViewModel.IsBusy)
                || e.PropertyName == nameof(ForgetPasswordViewModel.SendCodeLabel))
            {
                Bindings.Update();
                SyncStatusSeverity();
            }
        }
        private void SyncStatusSeverity()
        {
            // Severity is assigned in code, so it changes only when SyncStatusSeverity runs.
            StatusInfoBar.Severity = StatusSeverity;
        }
        private void ForgetPasswordDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                // Disposing here ties the view model's lifetime to this control's unload.
                _viewModel.Dispose();
            }
        }
    }
}
