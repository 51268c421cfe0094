using DraviNia.ViewModels;
using Microsoft.UI.Xaml;

namespace DraviNia;

/// <summary>
/// The call's own window: the peer, status and duration, with answer, reject and hang-up and the
/// mic, camera and speaker switches. It shows the shell's CallState; closing it hangs up.
/// </summary>
public sealed partial class CallWindow : Window
{
    public CallWindow(ShellViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        Title = AppBrand.DisplayName + " - " + viewModel.CallState.MediaLabel;
        AppWindow.Resize(new Windows.Graphics.SizeInt32(380, 480));
    }

    public ShellViewModel ViewModel { get; }
}
