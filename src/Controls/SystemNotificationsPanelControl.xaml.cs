/*
 * Keeps a notifications panel's compiled bindings in step with a ShellViewModel by handling its
 * PropertyChanged events. Assigning ViewModel moves the subscription to the new model and
 * refreshes bindings. Unloaded detaches the handler, and Loaded reassigns the same model to
 * restore it.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class SystemNotificationsPanelControl : UserControl
{
    private ShellViewModel? _viewModel;

    public SystemNotificationsPanelControl()
    {
        InitializeComponent();
        Loaded += SystemNotificationsPanelControl_Loaded;
        Unloaded += SystemNotificationsPanelControl_Unloaded;
    }

    public ShellViewModel? ViewModel
    {
        get => _viewModel;
        set
        {
            // Detaching first leaves one handler per model, even when Loaded assigns the same
            // instance again.
            if (_viewModel is not null)
            {
                _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            _viewModel = value;
            if (_viewModel is not null)
            {
                _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            }
            // Runs for null too, so the bindings see the cleared model.
            Bindings.Update();
        }
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these two property changes refresh the bindings; others are ignored.
        if (e.PropertyName is nameof(ShellViewModel.IsSystemNotificationEmpty)
            or nameof(ShellViewModel.SystemNotificationSummary))
        {
            Bindings.Update();
        }
    }

    /// <summary>
    /// Unloaded unsubscribes; assigning the same view model again runs the setter, which
    /// subscribes once more and refreshes the bindings.
    /// </summary>
    private void SystemNotificationsPanelControl_Loaded(object sender, RoutedEventArgs e) => ViewModel = _viewModel;

    /// <summary>
    /// _viewModel is kept so Loaded can subscribe again.
    /// </summary>
    private void SystemNotificationsPanelControl_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }
}
