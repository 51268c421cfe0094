using DraviNia.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace DraviNia.Controls;

/// <summary>The tray hover card: who is signed in, the connection, unread counts and sync state.</summary>
public sealed partial class TrayPreviewControl : UserControl
{
    private TrayPreviewViewModel? _viewModel;

    public TrayPreviewControl()
    {
        InitializeComponent();
    }

    public TrayPreviewViewModel? ViewModel
    {
        get => _viewModel;
        set
        {
            _viewModel = value;
            // ViewModel raises no change notification of its own, so x:Bind is re-evaluated by hand.
            Bindings.Update();
        }
    }
}
