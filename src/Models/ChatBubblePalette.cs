/*
 * Lists the chat bubble colour choices and turns a light or dark RGB value into a XAML brush.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace DraviNia.Models;

/// <summary>气泡配色</summary>
public sealed record ChatBubblePalette(string Id, string Name, uint Light, uint Dark)
{
    public static IReadOnlyList<ChatBubblePalette> All { get; } =
    [
        new("blue", "默认蓝", 0xDBEAFE, 0x1F4368),
        new("green", "清新绿", 0xDDF2D1, 0x2C482E),
        new("purple", "柔雾紫", 0xEADFFA, 0x443357),
        new("rose", "浅玫瑰", 0xF9DFE6, 0x54333F),
        new("sand", "暖杏色", 0xF5E7CB, 0x4A3D29),
        new("gray", "简约灰", 0xE7EAEE, 0x363C45),
    ];

    /// <summary>
    /// Unknown or null ids fall back to the first entry, so Find never returns null.
    /// </summary>
    public static ChatBubblePalette Find(string id) =>
        All.FirstOrDefault(item => item.Id == id) ?? All[0];

    /// <summary>
    /// Incoming bubbles ignore the chosen palette and use one fixed colour per theme.
    /// </summary>
    public static Brush CreateIncomingBrush(bool dark) =>
        new SolidColorBrush(dark ? Color.FromArgb(255, 43, 49, 58) : Colors.White);

    public Brush CreateBrush(bool dark)
    {
        var value = dark ? Dark : Light;
        // The shifts and byte casts split 0xRRGGBB, so 0x123456 gives red 0x12, green 0x34 and
        // blue 0x56. Alpha is fixed at 255, which drops any top byte.
        return new SolidColorBrush(Color.FromArgb(255,
            (byte)(value >> 16),
            (byte)(value >> 8),
            (byte)value));
    }
}
