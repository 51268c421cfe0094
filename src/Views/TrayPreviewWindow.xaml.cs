using DraviNia.Services;
using DraviNia.ViewModels;
using Microsoft.UI.Xaml;
using Windows.Graphics;

namespace DraviNia.Views;

/// <summary>The card shown while the pointer rests on the tray icon; it never takes the focus.</summary>
public sealed partial class TrayPreviewWindow : Window
{
    public TrayPreviewWindow(TrayPreviewViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        Title = AppBrand.DisplayName;
        TrayIcon.MakePopup(AppWindow);
    }

    public TrayPreviewViewModel ViewModel { get; }

    public void ShowAt(PointInt32 anchor)
    {
        TrayIcon.PlaceNear(AppWindow, anchor, 300, 150);
        AppWindow.Show(false);
    }

    public void Hide() => AppWindow.Hide();
}
