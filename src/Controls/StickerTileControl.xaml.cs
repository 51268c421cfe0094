/*
 * Shows one sticker as a tile. Each change to Sticker starts a load that shows a loading ring,
 * asks StickerImageCacheService for an image URI from the preview URL, then shows either the image
 * or a fallback panel. A version counter lets only the latest load update the tile.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using DraviNia.Models;
using DraviNia.Services;

namespace DraviNia.Controls;

public sealed partial class StickerTileControl : UserControl
{
    public static readonly DependencyProperty StickerProperty =
        DependencyProperty.Register(
            nameof(Sticker),
            typeof(StickerItem),
            typeof(StickerTileControl),
            new PropertyMetadata(null, OnStickerChanged));

    public static readonly DependencyProperty TileSizeProperty =
        DependencyProperty.Register(
            nameof(TileSize),
            typeof(double),
            typeof(StickerTileControl),
            new PropertyMetadata(72d));

    public static readonly DependencyProperty ImageSizeProperty =
        DependencyProperty.Register(
            nameof(ImageSize),
            typeof(double),
            typeof(StickerTileControl),
            new PropertyMetadata(60d));

    /// <summary>
    /// Incremented at each load start; a load resuming after its await compares its captured number
    /// and stops if a newer load began. Example: sticker A takes version 1, B takes 2 before A's
    /// lookup returns, so A sees 1 != 2 and leaves B's tile alone.
    /// </summary>
    private int _loadVersion;

    public StickerTileControl()
    {
        InitializeComponent();
    }

    public StickerItem? Sticker
    {
        get => (StickerItem?)GetValue(StickerProperty);
        set => SetValue(StickerProperty, value);
    }

    public double TileSize
    {
        get => (double)GetValue(TileSizeProperty);
        set => SetValue(TileSizeProperty, value);
    }

    public double ImageSize
    {
        get => (double)GetValue(ImageSizeProperty);
        set => SetValue(ImageSizeProperty, value);
    }

    private static void OnStickerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((StickerTileControl)d).LoadStickerAsync();
    }

    /// <summary>
    /// Runs fire-and-forget from the change callback, so nothing awaits it.
    /// </summary>
    private async void LoadStickerAsync()
    {
        var sticker = Sticker;
        var version = ++_loadVersion;

        // Clears the previous sticker's image before awaiting, so it isn't shown while the new one
        // loads.
        StickerImage.Source = null;
        StickerImage.Visibility = Visibility.Collapsed;
        FallbackPanel.Visibility = Visibility.Collapsed;
        LoadingRing.Visibility = Visibility.Visible;
        LoadingRing.IsActive = true;

        if (sticker is null)
        {
            ShowFallback();
            return;
        }

        var uri = await StickerImageCacheService.GetCachedImageUriAsync(sticker.PreviewUrl);
        if (version != _loadVersion)
            return;

        // No URI from the cache service means no image to show, so the fallback appears.
        if (uri is null)
        {
            ShowFallback();
            return;
        }

        StickerImage.Source = new BitmapImage { UriSource = uri };
        LoadingRing.IsActive = false;
        LoadingRing.Visibility = Visibility.Collapsed;
        FallbackPanel.Visibility = Visibility.Collapsed;
        StickerImage.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Covers a URI that was returned but whose bitmap then fails to load.
    /// </summary>
    private void StickerImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
    {
        ShowFallback();
    }

    private void ShowFallback()
    {
        LoadingRing.IsActive = false;
        LoadingRing.Visibility = Visibility.Collapsed;
        StickerImage.Source = null;
        StickerImage.Visibility = Visibility.Collapsed;
        FallbackPanel.Visibility = Visibility.Visible;
    }
}
