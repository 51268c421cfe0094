using System.Runtime.InteropServices;
using DraviNia.ViewModels;
using Microsoft.UI.Xaml;

namespace DraviNia;

/// <summary>
/// The call's own window: the peer, status and duration, with answer, reject and hang-up and the
/// mic, camera and speaker switches. It shows the shell's CallState; closing it hangs up.
/// A video call draws into two child windows kept over VideoArea: the peer's video fills it,
/// the camera preview takes its lower right corner.
/// </summary>
public sealed partial class CallWindow : Window
{
    private readonly nint _remoteVideo;
    private readonly nint _localVideo;

    public CallWindow(ShellViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        Title = AppBrand.DisplayName + " - " + viewModel.CallState.MediaLabel;
        AppWindow.Resize(new Windows.Graphics.SizeInt32(380, 480));
        if (viewModel.CallState.IsVideo)
        {
            var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(this);
            // Created after the XAML content's own child window, so they sit above it; the preview last, above the peer.
            (_remoteVideo, _localVideo) = (CreateVideoWindow(hwnd), CreateVideoWindow(hwnd));
            viewModel.SetCallVideoWindows(_remoteVideo, _localVideo);
        }
    }

    public ShellViewModel ViewModel { get; }

    private void VideoArea_LayoutUpdated(object? sender, object e)
    {
        if (_remoteVideo == 0 || VideoArea.XamlRoot is not { } root)
            return;
        var scale = root.RasterizationScale;
        var origin = VideoArea.TransformToVisual(null).TransformPoint(default);
        int x = (int)(origin.X * scale), y = (int)(origin.Y * scale);
        int width = (int)(VideoArea.ActualWidth * scale), height = (int)(VideoArea.ActualHeight * scale);
        MoveWindow(_remoteVideo, x, y, width, height, true);
        MoveWindow(_localVideo, x + width * 2 / 3, y + height * 2 / 3, width / 3, height / 3, true);
    }

    // WS_CHILD | WS_VISIBLE | WS_CLIPSIBLINGS
    private static nint CreateVideoWindow(nint parent) =>
        CreateWindowEx(0, "Static", null, 0x54000000, 0, 0, 0, 0, parent, 0, 0, 0);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint CreateWindowEx(int exStyle, string className, string? windowName, int style, int x, int y, int width, int height, nint parent, nint menu, nint instance, nint param);

    [DllImport("user32.dll")]
    private static extern bool MoveWindow(nint hwnd, int x, int y, int width, int height, bool repaint);
}
