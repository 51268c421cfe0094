using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.Utilities;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class ProfileSettingsControl : UserControl
{
    private ProfileSettingsViewModel? _viewModel;
    private bool _initialized;

    public ProfileSettingsControl()
    {
        // Assigned before InitializeComponent, because the OneTime x:Bind reads it only once.
        ShowMyQrCodeCommand = new AsyncRelayCommand(ShowMyQrCodeDialogAsync);
        InitializeComponent();
        Loaded += ProfileSettingsControl_Loaded;
        Unloaded += ProfileSettingsControl_Unloaded;
    }

    public AsyncRelayCommand ShowMyQrCodeCommand { get; }

    public ProfileSettingsViewModel? ViewModel
    {
        get => _viewModel;
        set
        {
            if (_viewModel is not null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            _viewModel = value;
            if (_viewModel is not null)
            {
                _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }

            // A new instance reaches the compiled bindings only through this refresh.
            Bindings.Update();
            SyncStatusSeverity();
        }
    }

    private async void ProfileSettingsControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Unloaded unsubscribes; assigning the same view model again runs the setter, which
        // subscribes once more and refreshes the bindings and severity.
        ViewModel = _viewModel;
        if (_initialized || _viewModel is null)
        {
            return;
        }

        // Set before the await so a repeated Loaded event never starts a second refresh.
        _initialized = true;
        await _viewModel.InitializeAsync();
    }

    private void ProfileSettingsControl_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Nickname is left out: refreshing while typing would move the caret.
        if (e.PropertyName is nameof(ProfileSettingsViewModel.HasError)
            or nameof(ProfileSettingsViewModel.HasStatus)
            or nameof(ProfileSettingsViewModel.Status)
            or nameof(ProfileSettingsViewModel.IsBusy)
            or nameof(ProfileSettingsViewModel.DisplayName)
            or nameof(ProfileSettingsViewModel.AccountLabel)
            or nameof(ProfileSettingsViewModel.Initial)
            or nameof(ProfileSettingsViewModel.AvatarColorKey))
        {
            Bindings.Update();
            SyncStatusSeverity();
        }
    }

    private void SyncStatusSeverity()
    {
        StatusInfoBar.Severity = ViewModel?.HasError == true ? InfoBarSeverity.Error : InfoBarSeverity.Success;
    }

    private async Task ShowMyQrCodeDialogAsync()
    {
        if (ViewModel?.CreateMyQrCodeViewModel() is not { } viewModel)
        {
            return;
        }

        var content = new QrCodeDialog(viewModel);
        var dialog = new ContentDialog
        {
            Title = "我的二维码",
            Content = content,
            XamlRoot = XamlRoot,
        };
        // The dialog has no buttons; the content closes it.
        content.EnableCloseAction(dialog.Hide);
        await ContentDialogQueue.ShowAsync(dialog);
    }
}
