using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

/// <summary>
/// Shows a QR code with its owner's name and a save button; the code is generated when the dialog
/// loads.
/// </summary>
public sealed partial class QrCodeDialog : UserControl
{
    private Action? _closeAction;

    public QrCodeDialog(QrCodeViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        Loaded += QrCodeDialog_Loaded;
        Unloaded += QrCodeDialog_Unloaded;
    }

    public QrCodeViewModel ViewModel { get; }

    /// <summary>Shows the close button, which runs the action (the hosting dialog's Hide).</summary>
    public void EnableCloseAction(Action closeAction)
    {
        _closeAction = closeAction;
        CloseButton.Visibility = Visibility.Visible;
    }

    private async void QrCodeDialog_Loaded(object sender, RoutedEventArgs e) => await ViewModel.LoadAsync();

    private void CloseButton_Click(object sender, RoutedEventArgs e) => _closeAction?.Invoke();

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(QrCodeViewModel.HasError) or nameof(QrCodeViewModel.Status))
        {
            // Severity is not bound in XAML.
            StatusInfoBar.Severity = ViewModel.HasError ? InfoBarSeverity.Error : InfoBarSeverity.Success;
        }
    }

    private void QrCodeDialog_Unloaded(object sender, RoutedEventArgs e) => ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
}
