/*
 * Keeps a search view model attached to this control and its compiled bindings current. The
 * constructor assigns the model through SetViewModel, which moves the PropertyChanged subscription
 * and refreshes the bindings. A change to any of five listed properties triggers another refresh,
 * and unloading drops the subscription.
 */
#nullable enable
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DraviNia.ViewModels;

namespace DraviNia.Controls;

public sealed partial class GlobalSearchDialog : UserControl
{
    /// <summary>
    /// Starts as a suppressed null so the first SetViewModel call skips unsubscribing.
    /// </summary>
    private GlobalSearchViewModel _viewModel = null!;

    public GlobalSearchDialog(GlobalSearchViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
        // Detaching on Unloaded removes the delegate through which the view model references this
        // control.
        Unloaded += GlobalSearchDialog_Unloaded;
    }

    public GlobalSearchViewModel ViewModel
    {
        get => _viewModel;
        private set => SetViewModel(value);
    }

    private void SetViewModel(GlobalSearchViewModel value)
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        _viewModel = value;
        _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        Bindings.Update();
    }

    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(GlobalSearchViewModel.SearchText)
            or nameof(GlobalSearchViewModel.Status)
            or nameof(GlobalSearchViewModel.IsEmpty)
            or nameof(GlobalSearchViewModel.IsOpening)
            or nameof(GlobalSearchViewModel.SelectedResult))
        {
            // Bindings.Update re-evaluates every compiled binding, not only the one tied to the
            // changed property.
            Bindings.Update();
        }
    }

    private void GlobalSearchDialog_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }
}
