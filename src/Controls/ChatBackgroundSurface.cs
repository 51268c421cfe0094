/*
 * Draws a decorative chat wallpaper: a preset background brush with a grid of small stroked vector
 * motifs on top. Size changes, theme changes and SetPreset all lead to DrawPattern. DrawPattern
 * builds a layout key from the preset, theme, clamped scale, strength and grid size, and rebuilds
 * only when that key changes or a redraw is forced. Each grid cell takes its motif, opacity, size,
 * rotation and offset from a hash of its column and row, so a cell looks the same on every redraw.
 */
using System;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using DraviNia.Models;

namespace DraviNia.Controls;

public sealed class ChatBackgroundSurface : UserControl
{
    /// <summary>
    /// Path data strings whose coordinates lie mostly within a 0–40 box, which is why DrawPattern
    /// scales and rotates them about (20,20).
    /// </summary>
    private static readonly string[] SharedMotifs =
    [
        "M3,17 L37,4 L25,36 L18,24 Z M18,24 L37,4 M18,24 L17,33 L23,30",
        "M20,4 L24,15 L36,16 L27,24 L30,36 L20,29 L10,36 L13,24 L4,16 L16,15 Z",
        "M20,33 C-5,16 4,1 20,12 C36,1 45,16 20,33 Z",
        "M8,28 C-3,26 2,13 12,16 C12,1 31,3 31,16 C43,14 43,29 31,29 Z",
        "M8,12 L32,12 L35,33 L5,33 Z M14,12 L14,8 Q20,0 26,8 L26,12 M13,22 L15,22 M25,22 L27,22",
        "M6,12 L14,12 L17,7 L26,7 L29,12 L35,12 L35,32 L6,32 Z M20,16 A6,6 0 1 1 19.9,16",
        "M10,8 L10,29 C0,22 0,38 10,34 Q14,33 14,29 L14,12 L30,8 L30,25 C19,19 19,35 30,30 Q34,29 34,25 L34,3 Z",
        "M20,4 Q33,14 28,29 L12,29 Q7,14 20,4 Z M16,15 A4,4 0 1 1 15.9,15 M12,23 L5,32 L12,29 M28,23 L35,32 L28,29 M17,33 L17,38 M23,33 L23,37",
        "M7,32 L10,9 Q18,6 20,11 Q26,6 34,9 L31,32 Q24,29 20,34 Q15,29 7,32 Z M20,11 L20,34",
        "M8,16 L32,16 L32,35 L8,35 Z M5,11 L35,11 L35,17 L5,17 Z M20,11 L20,35 M20,11 C0,10 11,-6 20,11 C39,-6 40,10 20,11",
        "M9,9 A15,15 0 1 1 8.9,9 M13,17 L13,19 M27,17 L27,19 M12,25 Q20,33 28,25",
        "M8,10 L31,10 L31,26 Q31,30 27,30 L18,30 L10,36 L10,30 L8,30 Q4,30 4,26 L4,14 Q4,10 8,10 Z M11,18 L25,18 M11,23 L20,23",
        "M20,5 L20,15 M15,10 L25,10 M9,26 L9,34 M5,30 L13,30 M30,23 L30,31 M26,27 L34,27",
        "M8,9 Q20,1 32,9 L28,29 Q20,39 12,29 Z M12,29 L28,9 M8,9 L28,29"
    ];

    private readonly Grid _surface = new();
    private readonly Canvas _pattern = new();
    private string _presetId = "white";
    /// <summary>
    /// Stays empty until the first DrawPattern, and SetPreset reads an empty key as never drawn, so
    /// its first call always draws.
    /// </summary>
    private string _layoutKey = "";

    public string PresetId => _presetId;

    /// <summary>
    /// 图案缩放，绘制时限制在 0.4–1.5，默认 1。
    /// 修改本属性不会立即重绘。
    /// </summary>
    public double PatternScale { get; set; } = 1.0;

    /// <summary>
    /// 图案激烈度滑条对应的 0..50 值；用于控制不透明度和形状可见程度。
    /// 修改本属性不会立即重绘；可调用 SetPreset(presetId, strength) 让形状按新参数生成。
    /// </summary>
    public double PatternStrength { get; set; } = 22.0;

    public ChatBackgroundSurface()
    {
        // The surface is only a backdrop, so it takes neither pointer input nor keyboard focus.
        IsHitTestVisible = false;
        IsTabStop = false;
        Content = _surface;
        _surface.Children.Add(_pattern);
        // This redraw is not forced, so resizes that keep the same column and row counts leave the
        // existing shapes in place.
        SizeChanged += (_, _) => DrawPattern();
        // 壁纸画笔只在构建时按当前 Theme 取色，主题切换后需要强制重绘
        ActualThemeChanged += (_, _) => DrawPattern(force: true);
    }

    public void SetPreset(string id, double strength = 22.0)
    {
        // PresetId and the layout key store the id that Find returns, not the id that was passed
        // in.
        id = ChatBackgroundPreset.Find(id).Id;
        // Returns early only if something has already been drawn; otherwise the first SetPreset
        // would be skipped.
        if (_presetId == id && PatternStrength == strength && _layoutKey.Length > 0)
            return;
        _presetId = id;
        PatternStrength = strength;
        DrawPattern(force: true);
    }

    private void DrawPattern(bool force = false)
    {
        // 透明 Canvas 也会参与合成，裁剪宿主区域，避免图案溢出聊天区域。
        _surface.Clip = new RectangleGeometry
        {
            Rect = new Windows.Foundation.Rect(0, 0, ActualWidth, ActualHeight)
        };
        bool dark = ActualTheme == ElementTheme.Dark;
        double s = Math.Clamp(PatternScale, 0.4, 1.5);
        double cell = 64.0 * s;
        // The extra column and row cover the partial last cell and the shapes shifted by the
        // offsets below. For example, a width of 300 at scale 1 gives ceil(300/64)+1 = 6 columns.
        int cols = (int)Math.Ceiling(ActualWidth / cell) + 1;
        int rows = (int)Math.Ceiling(ActualHeight / cell) + 1;
        string layoutKey = $"{_presetId}/{dark}/{s}/{PatternStrength}/{cols}/{rows}";
        if (!force && layoutKey == _layoutKey) return;
        _layoutKey = layoutKey;

        var preset = ChatBackgroundPreset.Find(_presetId);
        _surface.Background = preset.CreateBrush(dark);

        _pattern.Children.Clear();
        // The "white" preset and a zero size get only the background brush, because the children
        // were just cleared.
        if (_presetId == "white" || ActualWidth <= 0 || ActualHeight <= 0) return;

        // Strength 22 gives alpha 39 in light theme (39.6 truncated) and 27 in dark theme;
        // strength 50 gives 90 and 62.
        byte alpha = (byte)(Math.Clamp(PatternStrength, 0.0, 50.0) * (dark ? 1.25 : 1.8));
        // Preset motifs come first, then the shared ones, and the hash is taken modulo the
        // combined length.
        string[] motifs = [.. GetMotifs(_presetId).Concat(SharedMotifs)];
        Windows.UI.Color tint = _presetId switch
        {
            "cream" => Windows.UI.Color.FromArgb(alpha, 138, 106, 70),
            "mint" => Windows.UI.Color.FromArgb(alpha, 65, 130, 100),
            "sky" => Windows.UI.Color.FromArgb(alpha, 75, 121, 170),
            "lavender" => Windows.UI.Color.FromArgb(alpha, 124, 101, 166),
            _ => Windows.UI.Color.FromArgb(alpha, 178, 109, 100)
        };
        // Dark theme uses one gray for every preset; light theme uses the preset's tint.
        var ink = new SolidColorBrush(dark ? Windows.UI.Color.FromArgb(alpha, 190, 195, 205) : tint);

        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                // Different bit ranges of this one hash drive motif, opacity, scale, rotation and
                // both offsets.
                uint h = CellHash(col, row);
                string data = motifs[h % motifs.Length];
                // Parsing markup turns the path data string into geometry, so every cell gets its
                // own Path element.
                var path = (Microsoft.UI.Xaml.Shapes.Path)XamlReader.Load(
                    "<Path xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Data='"
                    + data + "' />");
                // Opacity ranges from 0.65 to 1.00.
                path.Opacity = 0.65 + (h >> 24) % 36 / 100.0;
                path.Stroke = ink;
                path.StrokeThickness = 1.65;
                path.StrokeStartLineCap = PenLineCap.Round;
                path.StrokeEndLineCap = PenLineCap.Round;
                path.StrokeLineJoin = PenLineJoin.Round;
                // Each shape is scaled by s times a factor of 0.52–0.79, and the rotation below
                // ranges from -35 to 35 degrees.
                double scale = s * (0.52 + (h >> 8) % 28 / 100.0);
                path.RenderTransform = new CompositeTransform
                {
                    ScaleX = scale,
                    ScaleY = scale,
                    Rotation = (int)((h >> 16) % 71) - 35,
                    CenterX = 20,
                    CenterY = 20
                };
                // The jitter is -9..9 units times s, plus a fixed shift of -8·s. With col 2, s 1
                // and (h>>4)%19 = 3, the left edge is 128 - 6 - 8 = 114.
                Canvas.SetLeft(path, col * cell + ((h >> 4) % 19 - 9.0) * s - 8.0 * s);
                Canvas.SetTop(path, row * cell + ((h >> 12) % 19 - 9.0) * s - 8.0 * s);
                _pattern.Children.Add(path);
            }
        }
    }

    private static uint CellHash(int column, int row)
    {
        // The multiplications wrap in C#'s default unchecked context, and >>> shifts without sign
        // extension, so the same cell always gives the same hash.
        int value = column * 374761393 + row * 668265263 + 1442695041;
        value = (value ^ (value >>> 13)) * 1274126177;
        return (uint)(value ^ (value >>> 16));
    }

    /// <summary>
    /// Each named preset has three motifs of its own; any other id gets the last set.
    /// </summary>
    private static string[] GetMotifs(string id) => id switch
    {
        "cream" =>
        [
            "M7,15 L28,15 L27,29 Q17,36 8,29 Z M28,17 C39,14 39,28 28,27 M5,35 L32,35 M13,10 Q9,7 13,3 M22,10 Q18,7 22,3",
            "M31,7 C39,20 28,38 14,34 C0,29 4,10 17,5 C23,3 27,3 31,7 Z M28,7 C12,14 29,22 11,32",
            "M20,7 A13,13 0 1 1 19.9,7 M13,15 L15,17 M24,13 L26,15 M23,26 L25,28 M12,25 L14,27 M19,20 L21,22"
        ],
        "mint" =>
        [
            "M7,33 C-1,13 16,2 34,5 C35,23 24,39 7,33 Z M7,33 L27,12 M17,23 L16,13 M17,23 L28,24",
            "M20,36 L20,9 M20,20 C6,21 5,10 8,8 C18,8 20,14 20,20 M20,29 C33,29 36,18 32,16 C23,17 20,22 20,29",
            "M20,15 C5,-1 1,21 14,21 C-2,34 21,41 21,27 C35,43 44,20 28,20 C42,4 20,0 20,15 Z M20,17 A4,4 0 1 1 19.9,17"
        ],
        "sky" =>
        [
            "M9,29 C-3,28 1,15 11,16 C11,1 32,2 32,16 C43,16 43,29 32,29 Z",
            "M3,17 L37,4 L25,36 L18,24 Z M18,24 L37,4 M18,24 L17,33 L23,30",
            "M20,3 Q21,18 36,20 Q21,22 20,37 Q18,22 3,20 Q18,18 20,3 Z M32,4 L32,10 M29,7 L35,7"
        ],
        "lavender" =>
        [
            "M27,4 A17,17 0 1 0 36,28 A18,18 0 0 1 27,4 Z M32,8 L32,16 M28,12 L36,12",
            "M20,3 L25,14 L37,15 L28,24 L31,36 L20,30 L9,36 L12,24 L3,15 L15,14 Z",
            "M20,7 A13,13 0 1 1 19.9,7 M8,13 C-7,15 3,32 27,24 C50,16 38,8 32,11 M12,13 L17,11"
        ],
        _ =>
        [
            "M20,34 C-8,16 3,-1 20,12 C37,-1 48,16 20,34 Z",
            "M20,4 A16,16 0 1 1 19.9,4 M13,15 L13,18 M27,15 L27,18 M11,24 Q20,35 29,24",
            "M6,7 L33,7 Q38,7 38,12 L38,26 Q38,31 33,31 L18,31 L9,38 L9,31 L6,31 Q2,31 2,26 L2,12 Q2,7 6,7 Z M11,17 L12,17 M20,17 L21,17 M29,17 L30,17"
        ]
    };
}
