/*
 * Chooses how the app icon is tinted to signal pending tasks or unread items.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using Windows.Storage;
using Windows.Storage.Streams;

namespace DraviNia.Services;

public enum TaskbarBadgeMode
{
    /// <summary>
    /// None is the first member, so an unset TaskbarBadgeMode means no badge.
    /// </summary>
    None,
    /// <summary>有待办/任务：任务栏 + 标题栏图标强制打成红色。</summary>
    Red,
    /// <summary>有未读：只在 Light 主题下把任务栏图标打成主题淡灰。</summary>
    Grey,
}
