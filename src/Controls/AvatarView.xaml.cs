/*
 * Shows a circular avatar: the profile picture when one is set, otherwise a gradient circle with a
 * single initial. Every dependency property change refreshes the compiled bindings and then swaps
 * which circle is visible. Size and load events rescale the initial's font before doing the same
 * swap. The gradient comes from a fixed palette, chosen by hashing a name-like key, so the same
 * key always gets the same color.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace DraviNia.Controls;

public sealed partial class AvatarView : UserControl
{
    /// <summary>
    /// Twelve gradient pairs; PickColors indexes this by hash modulo its length, so adding or
    /// removing entries reassigns colors for existing keys.
    /// </summary>
    private static readonly (Windows.UI.Color Color0, Windows.UI.Color Color1)[] Palette =
    [
        (ColorHelper.FromArgb(255, 106, 173, 247), ColorHelper.FromArgb(255, 49, 117, 213)),    // Sky
        (ColorHelper.FromArgb(255, 84, 199, 219), ColorHelper.FromArgb(255, 29, 142, 176)),    // Cyan
        (ColorHelper.FromArgb(255, 91, 200, 155), ColorHelper.FromArgb(255, 35, 146, 108)),    // Mint
        (ColorHelper.FromArgb(255, 129, 197, 102), ColorHelper.FromArgb(255, 69, 151, 66)),    // Leaf
        (ColorHelper.FromArgb(255, 229, 185, 82), ColorHelper.FromArgb(255, 189, 130, 37)),     // Amber
        (ColorHelper.FromArgb(255, 247, 166, 101), ColorHelper.FromArgb(255, 223, 112, 58)),    // Tangerine
        (ColorHelper.FromArgb(255, 244, 137, 125), ColorHelper.FromArgb(255, 214, 78, 92)),     // Coral
        (ColorHelper.FromArgb(255, 232, 140, 182), ColorHelper.FromArgb(255, 197, 77, 143)),    // Rose
        (ColorHelper.FromArgb(255, 186, 148, 237), ColorHelper.FromArgb(255, 140, 91, 203)),    // Lavender
        (ColorHelper.FromArgb(255, 151, 157, 237), ColorHelper.FromArgb(255, 98, 104, 200)),    // Indigo
        (ColorHelper.FromArgb(255, 96, 191, 181), ColorHelper.FromArgb(255, 45, 141, 133)),     // Teal
        (ColorHelper.FromArgb(255, 151, 172, 192), ColorHelper.FromArgb(255, 100, 128, 153)),   // Slate
    ];

    public static readonly DependencyProperty ProfilePictureProperty =
        DependencyProperty.Register(nameof(ProfilePicture), typeof(ImageSource), typeof(AvatarView), new PropertyMetadata(null, OnAvatarPropertyChanged));

    public static readonly DependencyProperty DisplayNameProperty =
        DependencyProperty.Register(nameof(DisplayName), typeof(string), typeof(AvatarView), new PropertyMetadata("", OnAvatarPropertyChanged));

    public static readonly DependencyProperty InitialsProperty =
        DependencyProperty.Register(nameof(Initials), typeof(string), typeof(AvatarView), new PropertyMetadata("", OnAvatarPropertyChanged));

    public static readonly DependencyProperty ColorKeyProperty =
        DependencyProperty.Register(nameof(ColorKey), typeof(string), typeof(AvatarView), new PropertyMetadata("", OnAvatarPropertyChanged));

    public AvatarView()
    {
        InitializeComponent();
        // Font size depends on the laid-out size, so it is recomputed on both resize and load.
        SizeChanged += (_, _) => SyncShape();
        Loaded += (_, _) => SyncShape();
    }

    public ImageSource? ProfilePicture
    {
        get => (ImageSource?)GetValue(ProfilePictureProperty);
        set => SetValue(ProfilePictureProperty, value);
    }

    public string DisplayName
    {
        get => (string)GetValue(DisplayNameProperty);
        set => SetValue(DisplayNameProperty, value);
    }

    public string Initials
    {
        get => (string)GetValue(InitialsProperty);
        set => SetValue(InitialsProperty, value);
    }

    public string ColorKey
    {
        get => (string)GetValue(ColorKeyProperty);
        set => SetValue(ColorKeyProperty, value);
    }

    /// <summary>
    /// Computed on each read with no change notification of its own; OnAvatarPropertyChanged calls
    /// Bindings.Update so bound readers pick up new values.
    /// </summary>
    public string DisplayInitial => BuildInitial();

    public Brush FallbackBrush
    {
        get
        {
            var colors = PickColors();
            // A new brush is built on each read. The gradient runs top to bottom, from Color0 to
            // Color1.
            return new LinearGradientBrush
            {
                StartPoint = new Windows.Foundation.Point(0.5, 0),
                EndPoint = new Windows.Foundation.Point(0.5, 1),
                GradientStops =
                {
                    new GradientStop { Color = colors.Color0, Offset = 0 },
                    new GradientStop { Color = colors.Color1, Offset = 1 },
                },
            };
        }
    }

    private static void OnAvatarPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        var view = (AvatarView)dependencyObject;
        // Bindings.Update re-evaluates the x:Bind bindings, so the computed DisplayInitial and
        // FallbackBrush are read again after any input property changes.
        view.Bindings.Update();
        view.SyncImage();
    }

    private void SyncShape()
    {
        // The shorter side is used so the text fits a non-square control. For example, 48×48 gives
        // 20.16, 20×20 gives 8.4 raised to 10, and 300×300 gives 126 capped at 88.
        var side = Math.Max(0, Math.Min(ActualWidth, ActualHeight));
        FallbackText.FontSize = Math.Clamp(side * 0.42, 10, 88);
        SyncImage();
    }

    private void SyncImage()
    {
        if (ProfilePicture is null)
        {
            ImageCircle.Fill = null;
            ImageCircle.Visibility = Visibility.Collapsed;
            FallbackCircle.Visibility = Visibility.Visible;
            FallbackText.Visibility = Visibility.Visible;
            return;
        }

        ImageCircle.Fill = new ImageBrush
        {
            ImageSource = ProfilePicture,
            Stretch = Stretch.UniformToFill,
        };
        ImageCircle.Visibility = Visibility.Visible;
        FallbackCircle.Visibility = Visibility.Collapsed;
        FallbackText.Visibility = Visibility.Collapsed;
    }

    private string BuildInitial()
    {
        var source = FirstNonEmpty(Initials, DisplayName);
        // Initials takes precedence over DisplayName, and leading whitespace is trimmed first, so
        // "  ada" yields "a". When both are blank the result is "?".
        if (!string.IsNullOrWhiteSpace(source)) return source.Trim()[..1];
        return "?";
    }

    private (Windows.UI.Color Color0, Windows.UI.Color Color1) PickColors()
    {
        // The untrimmed value is hashed, so " Ada" and "Ada" can map to different colors. When all
        // three inputs are blank, the loop never runs and every such avatar shares one fixed
        // palette entry.
        var source = FirstNonEmpty(ColorKey, DisplayName, Initials);
        unchecked
        {
            // A 32-bit FNV-1a hash over UTF-16 chars, using the standard offset basis and prime.
            // The unchecked block lets the multiplication wrap modulo 2^32.
            var hash = 2166136261u;
            foreach (var ch in source)
            {
                hash ^= ch;
                hash *= 16777619u;
            }
            return Palette[(int)(hash % (uint)Palette.Length)];
        }
    }

    private static string FirstNonEmpty(params string[] values)
    {
        foreach (var value in values)
        {
            // Whitespace-only strings are skipped, but the chosen value is returned as is, without
            // trimming.
            if (!string.IsNullOrWhiteSpace(value)) return value;
        }
        return "";
    }
}
