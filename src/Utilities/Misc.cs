/*
 * Static helpers for several small jobs. They build and split private conversation ids from two
 * user ids. They turn Base64 or data-URL image bytes into a BitmapImage and generate message ids.
 * They match filter keywords against text or its pinyin initials, resolve theme brushes with a
 * fallback, and show ContentDialogs one at a time while respecting the app lock. The only shared
 * state is the dialog semaphore and the lazily created GB2312 encoding.
 */
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls;
using System.Runtime.InteropServices;
using System.Text;
using Windows.Storage.Streams;
using DraviNia.Services;

namespace DraviNia.Utilities;

public static class ConvIdUtil
{
    private const long PrivateBase = 100_000_000L;

    /// <summary>
    /// The two ids are ordered so either argument order gives the same id; for example, uids 42 and
    /// 7 give 7 * 100000000 + 42 = 700000042.
    /// </summary>
    public static long BuildPrivate(long uidA, long uidB)
    {
        var lo = Math.Min(uidA, uidB);
        var hi = Math.Max(uidA, uidB);
        return lo * PrivateBase + hi;
    }

    /// <summary>Recover the peer UID from a canonical private convId.</summary>
    public static bool TryGetPrivatePeer(long convId, long myUid, out long peerUid)
    {
        peerUid = 0;
        if (convId <= 0 || myUid <= 0) return false;
        // The id is split back into its two halves: 700000042 with myUid 7 gives lo 7 and hi 42,
        // so the peer is 42. A uid matching neither half returns false.
        var lo = convId / PrivateBase;
        var hi = convId % PrivateBase;
        if (lo == myUid && hi > 0) { peerUid = hi; return true; }
        if (hi == myUid && lo > 0) { peerUid = lo; return true; }
        return false;
    }
}

public static class ImageDataUrl
{
    public static async Task<BitmapImage?> ToBitmapImageAsync(string dataUrl)
    {
        // Everything after the first comma is treated as Base64, so a data-URL header is dropped
        // and a bare Base64 string passes through whole; invalid Base64 throws FormatException.
        var base64 = dataUrl.Contains(',') ? dataUrl[(dataUrl.IndexOf(',') + 1)..] : dataUrl;
        return await ToBitmapImageAsync(Convert.FromBase64String(base64));
    }

    public static async Task<BitmapImage?> ToBitmapImageAsync(byte[] bytes)
    {
        var bmp = new BitmapImage();
        using var stream = new InMemoryRandomAccessStream();
        using (var writer = new DataWriter(stream))
        {
            writer.WriteBytes(bytes);
            await writer.StoreAsync();
            await writer.FlushAsync();
            // Detaching keeps the stream open when the writer is disposed, and the seek rewinds it
            // so the bitmap reads from the first byte.
            writer.DetachStream();
        }
        stream.Seek(0);
        await bmp.SetSourceAsync(stream);
        return bmp;
    }
}

public static class MessageIdGenerator
{
    // uid + epoch millis + six random digits.
    public static string Generate(long uid)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // The upper bound of Next is exclusive, so the suffix runs from 100000 to 999998 and
        // always has six digits.
        var rand = Random.Shared.Next(100000, 999999);
        return $"{uid}{now}{rand}";
    }
}

/// <summary>
/// Small pinyin matcher for the UI filter.
/// </summary>
public static class PinyinSearch
{
    public static bool Matches(string? value, string keyword)
    {
        // An empty keyword matches everything. Otherwise spaces are removed from both strings, and
        // the keyword is tried against the text itself and then against its pinyin initials,
        // ignoring case.
        if (string.IsNullOrWhiteSpace(keyword)) return true;
        if (string.IsNullOrWhiteSpace(value)) return false;
        var normalizedKeyword = Normalize(keyword);
        if (Normalize(value).Contains(normalizedKeyword, StringComparison.OrdinalIgnoreCase)) return true;
        return GetPinyinInitials(value).Contains(normalizedKeyword, StringComparison.OrdinalIgnoreCase);
    }

    public static string GetPinyinInitials(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return "";
        var builder = new StringBuilder(value.Length);
        foreach (var ch in value)
            builder.Append(GetInitial(ch));
        return builder.ToString();
    }

    private static string Normalize(string value) => value.Trim().Replace(" ", "", StringComparison.Ordinal);

    private static char GetInitial(char ch)
    {
        if ((ch is >= 'a' and <= 'z') || (ch is >= 'A' and <= 'Z') || (ch is >= '0' and <= '9'))
            return char.ToLowerInvariant(ch);
        try
        {
            // Other characters are encoded as GB2312, and their two bytes combine into a
            // big-endian code looked up in ranges that each give one initial letter. Codes outside
            // those ranges, single-byte results and encoding errors return the character
            // unchanged.
            var bytes = Gb2312Encoding.Value.GetBytes(ch.ToString());
            if (bytes.Length < 2) return ch;
            var code = (bytes[0] * 256) + bytes[1];
            return code switch
            {
                >= 45217 and <= 45252 => 'a',
                >= 45253 and <= 45760 => 'b',
                >= 45761 and <= 46317 => 'c',
                >= 46318 and <= 46825 => 'd',
                >= 46826 and <= 47009 => 'e',
                >= 47010 and <= 47296 => 'f',
                >= 47297 and <= 47613 => 'g',
                >= 47614 and <= 48118 => 'h',
                >= 48119 and <= 49061 => 'j',
                >= 49062 and <= 49323 => 'k',
                >= 49324 and <= 49895 => 'l',
                >= 49896 and <= 50370 => 'm',
                >= 50371 and <= 50613 => 'n',
                >= 50614 and <= 50621 => 'o',
                >= 50622 and <= 50905 => 'p',
                >= 50906 and <= 51386 => 'q',
                >= 51387 and <= 51445 => 'r',
                >= 51446 and <= 52217 => 's',
                >= 52218 and <= 52697 => 't',
                >= 52698 and <= 52979 => 'w',
                >= 52980 and <= 53640 => 'x',
                >= 53689 and <= 54480 => 'y',
                >= 54481 and <= 55289 => 'z',
                _ => ch
            };
        }
        catch { return ch; }
    }

    private static readonly Lazy<Encoding> Gb2312Encoding = new(() =>
    {
        // Code-page encodings such as GB2312 are not built into .NET by default, so this provider
        // must be registered before GetEncoding is called.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        return Encoding.GetEncoding("GB2312");
    });
}

/// <summary>
/// Resolves a brush from the app's standard dynamic resource dictionaries.
/// </summary>
public static class ThemeBrushes
{
    public static Brush Get(string resourceKey)
        => Get(resourceKey, Microsoft.UI.Colors.Transparent);

    public static Brush Get(string resourceKey, Windows.UI.Color fallback)
    {
        // A missing key or a resource that is not a brush falls back to a new solid brush, which
        // is transparent when no colour is given.
        if (Application.Current.Resources.TryGetValue(resourceKey, out var value) && value is Brush brush)
            return brush;
        return new SolidColorBrush(fallback);
    }
}

/// <summary>
/// Keeps multiple WinUI dialogs from racing `ContentDialog.ShowAsync`, which
/// can fail with "Only one content dialog can be open at a time."
/// when a confirmation, info, and form dialog are opened together.
/// </summary>
public static class ContentDialogQueue
{
    private static readonly SemaphoreSlim DialogGate = new(1, 1);

    public static async Task<ContentDialogResult> ShowAsync(ContentDialog dialog)
    {
        await DialogGate.WaitAsync();
        try
        {
            var appLock = AppLockService.Shared;
            // While the app is locked, no dialog is shown and None is returned; the handler below
            // hides an open dialog as soon as the app locks.
            if (appLock.IsLocked) return ContentDialogResult.None;
            EventHandler handler = (_, _) =>
            {
                if (appLock.IsLocked) dialog.Hide();
            };
            appLock.Changed += handler;
            try { return await dialog.ShowAsync(); }
            catch (COMException ex) when (ex.HResult == unchecked((int)0x80000019))
            {
                // The dialog can legitimately disappear if the app locks while
                // it waits for WinUI to open it. That is not a user cancel.
                return ContentDialogResult.None;
            }
            finally { appLock.Changed -= handler; }
        }
        finally
        {
            // The gate is released even when showing fails, so dialogs waiting in the queue are
            // not blocked.
            DialogGate.Release();
        }
    }
}
