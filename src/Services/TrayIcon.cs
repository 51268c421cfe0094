/*
 * Shows the icon in the notification area and turns the shell's callbacks into events. The
 * constructor loads the icon file and subclasses the owner window, so WindowProc receives the
 * icon's callback messages. It then adds the icon and switches it to version 4, which sets the
 * callback layout WindowProc decodes. MakePopup and PlaceNear are static helpers that shape and
 * position the popup window a caller shows from those events. Dispose deletes the icon, removes
 * the subclass and frees the icon handle.
 */
using System.Runtime.InteropServices;
using Microsoft.UI.Windowing;
using Windows.Graphics;

namespace DraviNia.Services;

/// <summary>
/// The app's icon in the notification area (Win32 Shell_NotifyIcon, version 4), reporting to the
/// window it belongs to: hovering asks for the rich preview (PopupOpened / PopupClosed, the
/// standard tooltip is off), a click or Enter selects it (Selected). Points are screen pixels.
/// Dispose removes the icon.
/// </summary>
public sealed class TrayIcon : IDisposable
{
    /// <summary>
    /// Only messages with this id are treated as tray callbacks; every other message goes to
    /// DefSubclassProc.
    /// </summary>
    private const int CallbackMessage = 0x8000 + 0x2A1; // WM_APP + n
    private const int NimAdd = 0, NimDelete = 2, NimSetVersion = 4;
    private const int NifMessage = 1, NifIcon = 2, NifTip = 4;
    private const int NinSelect = 0x400, NinKeySelect = 0x401, NinPopupOpen = 0x406, NinPopupClose = 0x407;

    private readonly IntPtr _hwnd;
    private readonly IntPtr _icon;
    /// <summary>
    /// Held in a field so the delegate is not collected while native code still calls it.
    /// </summary>
    private readonly SubclassProc _proc;
    /// <summary>
    /// Kept so Dispose deletes the icon with the same window and uID it was added with.
    /// </summary>
    private NotifyIconData _data;

    public TrayIcon(IntPtr hwnd, string iconPath, string tip)
    {
        _hwnd = hwnd;
        // Loads at the system's default icon size. It yields zero when loading fails, which
        // Dispose checks before destroying.
        _icon = LoadImage(IntPtr.Zero, iconPath, 1 /* IMAGE_ICON */, 0, 0, 0x10 | 0x40 /* LR_LOADFROMFILE | LR_DEFAULTSIZE */);
        _proc = WindowProc;
        // Subclass id 1 must match the one passed to RemoveWindowSubclass in Dispose.
        SetWindowSubclass(hwnd, _proc, 1u, IntPtr.Zero);
        _data = new NotifyIconData
        {
            cbSize = Marshal.SizeOf<NotifyIconData>(),
            hWnd = hwnd,
            uID = 1,
            uFlags = NifMessage | NifIcon | NifTip,
            uCallbackMessage = CallbackMessage,
            hIcon = _icon,
            szTip = tip,
            uVersion = 4
        };
        Shell_NotifyIcon(NimAdd, ref _data);
        // Must follow the add, since the version is set on an icon that already exists.
        Shell_NotifyIcon(NimSetVersion, ref _data);
    }

    public event Action<PointInt32>? PopupOpened;
    public event Action? PopupClosed;
    public event Action<PointInt32>? Selected;

    /// <summary>Makes a window a tray popup: borderless, always on top, outside the taskbar and Alt+Tab.</summary>
    public static void MakePopup(AppWindow window)
    {
        var presenter = OverlappedPresenter.CreateForContextMenu();
        presenter.IsAlwaysOnTop = true;
        window.SetPresenter(presenter);
        window.IsShownInSwitchers = false;
    }

    /// <summary>Puts a popup window's bottom-right corner at the anchor, inside that screen's work area.</summary>
    public static void PlaceNear(AppWindow window, PointInt32 anchor, int width, int height)
    {
        // Converts the given size to pixels. At 144 DPI the scale is 1.5, so 300 by 400 becomes
        // 450 by 600.
        var scale = GetDpiForWindow(Microsoft.UI.Win32Interop.GetWindowFromWindowId(window.Id)) / 96.0;
        var size = new SizeInt32((int)(width * scale), (int)(height * scale));
        var area = DisplayArea.GetFromPoint(anchor, DisplayAreaFallback.Nearest).WorkArea;
        // With the anchor at x 1900, width 450 and a work area from 0 to 1920, x is 1450. The
        // Math.Max keeps the upper bound at least area.X when the window is wider than the area,
        // so Clamp never gets a max below its min.
        var x = Math.Clamp(anchor.X - size.Width, area.X, Math.Max(area.X, area.X + area.Width - size.Width));
        var y = Math.Clamp(anchor.Y - size.Height, area.Y, Math.Max(area.Y, area.Y + area.Height - size.Height));
        window.MoveAndResize(new RectInt32(x, y, size.Width, size.Height));
    }

    public void Dispose()
    {
        Shell_NotifyIcon(NimDelete, ref _data);
        RemoveWindowSubclass(_hwnd, _proc, 1u);
        if (_icon != IntPtr.Zero)
            DestroyIcon(_icon);
    }

    private IntPtr WindowProc(IntPtr hwnd, uint message, IntPtr wParam, IntPtr lParam, UIntPtr id, IntPtr data)
    {
        if (message != CallbackMessage)
            return DefSubclassProc(hwnd, message, wParam, lParam);
        // Version 4: the event is in the low word of lParam, the anchor point in wParam.
        var anchor = new PointInt32((short)(wParam.ToInt64() & 0xFFFF), (short)((wParam.ToInt64() >> 16) & 0xFFFF));
        switch ((int)(lParam.ToInt64() & 0xFFFF))
        {
            case NinPopupOpen: PopupOpened?.Invoke(anchor); break;
            case NinPopupClose: PopupClosed?.Invoke(); break;
            case NinSelect or NinKeySelect: Selected?.Invoke(anchor); break;
        }
        // Tray callbacks are handled here and not passed to the default procedure.
        return IntPtr.Zero;
    }

    private delegate IntPtr SubclassProc(IntPtr hwnd, uint message, IntPtr wParam, IntPtr lParam, UIntPtr id, IntPtr data);

    /// <summary>
    /// Sequential Unicode layout sized by cbSize for Shell_NotifyIcon. The field order and the
    /// fixed string lengths must stay as they are for the shell to read it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NotifyIconData
    {
        public int cbSize;
        public IntPtr hWnd;
        public int uID;
        public int uFlags;
        public int uCallbackMessage;
        public IntPtr hIcon;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string szTip;
        public int dwState;
        public int dwStateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string szInfo;
        public int uVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szInfoTitle;
        public int dwInfoFlags;
        public Guid guidItem;
        public IntPtr hBalloonIcon;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern bool Shell_NotifyIcon(int message, ref NotifyIconData data);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr LoadImage(IntPtr instance, string name, uint type, int width, int height, uint load);

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(IntPtr icon);

    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(IntPtr hwnd);

    [DllImport("comctl32.dll")]
    private static extern bool SetWindowSubclass(IntPtr hwnd, SubclassProc proc, UIntPtr id, IntPtr data);

    [DllImport("comctl32.dll")]
    private static extern bool RemoveWindowSubclass(IntPtr hwnd, SubclassProc proc, UIntPtr id);

    [DllImport("comctl32.dll")]
    private static extern IntPtr DefSubclassProc(IntPtr hwnd, uint message, IntPtr wParam, IntPtr lParam);
}
