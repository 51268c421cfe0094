/*
 * Shows a chat message's video attachment in its own window. The constructor sizes and centres the
 * window, then starts caching the attachment without waiting for it, and shows progress on a bar
 * and label. When a URI comes back, the player is given the source and starts playing. When the
 * window closes, a flag is set that stops any later progress or playback updates, and the player
 * is released.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using DraviNia.Models;
using DraviNia.Services;
using Windows.Media.Core;
using Windows.System;

namespace DraviNia.Views;

public sealed partial class VideoPreviewWindow : Window
{
    private readonly ChatMessage _message;
    private AppWindow? _appWindow;
    /// <summary>
    /// Set by the Closed handler. It is checked in the progress callback and after the await,
    /// because loading keeps running after the window closes.
    /// </summary>
    private bool _closed;

    public VideoPreviewWindow(ChatMessage message)
    {
        _message = message;
        InitializeComponent();
        Closed += VideoPreviewWindow_Closed;
        InitializeWindow();
        // The constructor returns before caching finishes, so the loading panel stays visible
        // until then.
        _ = LoadVideoAsync();
    }

    private double CacheProgress
    {
        set
        {
            // Clamped to 0..1. For example, 0.456 shows "Caching video 46%", while 0 or less shows
            // no percentage.
            var normalized = Math.Clamp(value, 0, 1);
            CacheProgressBar.Value = normalized;
            CacheProgressTextBlock.Text = normalized <= 0
                ? "Caching video"
                : $"Caching video {Math.Round(normalized * 100)}%";
        }
    }

    private void InitializeWindow()
    {
        var windowId = Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(this));
        _appWindow = AppWindow.GetFromWindowId(windowId);
        _appWindow.Title = "Video Preview";

        var workArea = DisplayArea.GetFromWindowId(windowId, DisplayAreaFallback.Nearest).WorkArea;
        // The work area width less 180, kept between 720 and 980. A 1366-wide area gives 980, and
        // a 700-wide one gives 720.
        var width = Math.Min(980, Math.Max(720, workArea.Width - 180));
        var height = Math.Min(680, Math.Max(480, workArea.Height - 140));
        // Max(0, …) pins the window to the work area's left edge when the minimum width is larger
        // than the area.
        var x = workArea.X + Math.Max(0, (workArea.Width - width) / 2);
        var y = workArea.Y + Math.Max(0, (workArea.Height - height) / 2);
        _appWindow.MoveAndResize(new Windows.Graphics.RectInt32(x, y, width, height));
    }

    private async Task LoadVideoAsync()
    {
        LoadingPanel.Visibility = Visibility.Visible;
        StatusText.Text = "Caching";
        CacheProgress = 0;

        var progress = new Progress<double>(value =>
        {
            if (!_closed) CacheProgress = value;
        });
        var uri = await MediaVideoCacheService.GetCachedVideoUriAsync(_message.AttachmentUrl, progress);
        // A window closed while the video cached has a disposed player; nothing more is shown.
        if (_closed)
        {
            return;
        }

        if (uri is null)
        {
            StatusText.Text = "Video unavailable";
            LoadingPanel.Visibility = Visibility.Collapsed;
            return;
        }

        VideoPlayer.Source = MediaSource.CreateFromUri(uri);
        LoadingPanel.Visibility = Visibility.Collapsed;
        // A file URI means the video was cached, so its file name is shown. Any other URI is being
        // streamed.
        StatusText.Text = uri.IsFile ? Path.GetFileName(uri.LocalPath) : "Streaming";
        VideoPlayer.MediaPlayer.Play();
    }

    private void Root_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Escape)
        {
            Close();
            e.Handled = true;
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void VideoPreviewWindow_Closed(object sender, WindowEventArgs args)
    {
        _closed = true;
        VideoPlayer.MediaPlayer.Pause();
        VideoPlayer.Source = null;
        VideoPlayer.MediaPlayer.Dispose();
    }
}
