/*
 * Named chat backgrounds, each with a light and a dark 0xRRGGBB colour. Find returns the preset
 * with the matching id, or the first one for an unknown id. CreateBrush turns the colour for the
 * chosen theme into an opaque solid brush.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace DraviNia.Models;

/// <summary>聊天背景预设</summary>
public sealed record ChatBackgroundPreset(string Id, string Name, uint Light, uint Dark)
{
    /// <summary>
    /// The first entry is the fallback used by Find; "white" is the ChatAppearanceSettings default.
    /// </summary>
    public static IReadOnlyList<ChatBackgroundPreset> All { get; } =
    [
        new("white", "纯净白", 0xFFFFFF, 0x1B1F26),
        new("cream", "奶油黄", 0xFBF4E6, 0x29251E),
        new("mint", "薄荷绿", 0xE8F5EE, 0x1D2A24),
        new("sky", "天空蓝", 0xE8F1FB, 0x1C2531),
        new("lavender", "薰衣草", 0xF0EBF9, 0x25212F),
    ];

    public static ChatBackgroundPreset Find(string id) =>
        All.FirstOrDefault(item => item.Id == id) ?? All[0];

    public Brush CreateBrush(bool dark)
    {
        var value = dark ? Dark : Light;
        // Each byte cast keeps the low eight bits: 0xFBF4E6 gives R 0xFB, G 0xF4 and B 0xE6, with
        // alpha fixed at 255.
        return new SolidColorBrush(Color.FromArgb(255, (byte)(value >> 16), (byte)(value >> 8), (byte)value));
    }
}
