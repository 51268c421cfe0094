// Stand-in for Win2D (Microsoft.Graphics.Canvas), which is not served and is a GPU renderer. It holds only the types and
// members src/Services/EditedImageRenderService.cs uses, enough for that code to run its own logic (sizes, rotation,
// transform, annotation geometry). It draws nothing: LoadAsync reads only the pixel size from a PNG, JPEG, GIF or BMP
// header, the drawing session keeps its transform and ignores the draw calls, and SaveAsync writes a transparent PNG of
// the target's pixel size.
using System.IO.Compression;
using System.Numerics;
using Windows.Foundation;
using Windows.UI;

namespace Microsoft.Graphics.Canvas;

public enum CanvasBitmapFileFormat
{
    Auto,
    Bmp,
    Png,
    Jpeg,
    Tiff,
    Gif,
    JpegXR,
}

public sealed class CanvasDevice
{
    private static readonly CanvasDevice Shared = new();

    public static CanvasDevice GetSharedDevice() => Shared;
}

public class CanvasBitmap : IDisposable
{
    protected CanvasBitmap(Size size, float dpi)
    {
        Size = size;
        Dpi = dpi;
    }

    /// <summary>Size in device-independent pixels (pixels × 96 / Dpi).</summary>
    public Size Size { get; }

    public float Dpi { get; }

    public static async Task<CanvasBitmap> LoadAsync(CanvasDevice device, string fileName)
    {
        var header = new byte[64 * 1024];
        int length;
        await using (var file = File.OpenRead(fileName))
            length = await file.ReadAtLeastAsync(header, header.Length, throwOnEndOfStream: false);
        var (width, height) = ReadPixelSize(header.AsSpan(0, length));
        return new CanvasBitmap(new Size(width, height), 96);
    }

    private static (int Width, int Height) ReadPixelSize(ReadOnlySpan<byte> h)
    {
        if (h.Length >= 24 && h[0] == 0x89 && h[1] == 'P' && h[2] == 'N' && h[3] == 'G')
            return (BigEndian(h[16..]), BigEndian(h[20..]));
        if (h.Length >= 10 && h[0] == 'G' && h[1] == 'I' && h[2] == 'F')
            return (h[6] | h[7] << 8, h[8] | h[9] << 8);
        if (h.Length >= 26 && h[0] == 'B' && h[1] == 'M')
            return (BitConverter.ToInt32(h[18..]), Math.Abs(BitConverter.ToInt32(h[22..])));
        if (h.Length >= 4 && h[0] == 0xFF && h[1] == 0xD8)
        {
            // Walks the JPEG segments up to the first start-of-frame marker, which holds height then width.
            for (var i = 2; i + 9 < h.Length && h[i] == 0xFF;)
            {
                var marker = h[i + 1];
                if (marker is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC)
                    return (h[i + 7] << 8 | h[i + 8], h[i + 5] << 8 | h[i + 6]);
                i += 2 + (h[i + 2] << 8 | h[i + 3]);
            }
        }
        throw new NotSupportedException("无法读取图片尺寸。");
    }

    private static int BigEndian(ReadOnlySpan<byte> b) => b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3];

    public void Dispose()
    {
    }
}

public sealed class CanvasRenderTarget : CanvasBitmap
{
    public CanvasRenderTarget(CanvasDevice device, float width, float height, float dpi)
        : base(new Size(width, height), dpi)
    {
    }

    public CanvasDrawingSession CreateDrawingSession() => new();

    public async Task SaveAsync(string fileName, CanvasBitmapFileFormat fileFormat)
    {
        var pixelWidth = Math.Max(1, (int)Math.Round(Size.Width * Dpi / 96));
        var pixelHeight = Math.Max(1, (int)Math.Round(Size.Height * Dpi / 96));
        await File.WriteAllBytesAsync(fileName, TransparentPng(pixelWidth, pixelHeight));
    }

    private static byte[] TransparentPng(int width, int height)
    {
        using var output = new MemoryStream();
        output.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
        var header = new byte[13];
        WriteBigEndian(header, 0, width);
        WriteBigEndian(header, 4, height);
        header[8] = 8; // bit depth
        header[9] = 6; // RGBA
        WriteChunk(output, "IHDR", header);
        using (var pixels = new MemoryStream())
        {
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest, leaveOpen: true))
            {
                var row = new byte[1 + width * 4]; // filter byte 0, then all-zero (transparent) pixels
                for (var y = 0; y < height; y++) zlib.Write(row);
            }
            WriteChunk(output, "IDAT", pixels.ToArray());
        }
        WriteChunk(output, "IEND", []);
        return output.ToArray();
    }

    private static void WriteChunk(Stream output, string type, byte[] data)
    {
        var buffer = new byte[12 + data.Length];
        WriteBigEndian(buffer, 0, data.Length);
        for (var i = 0; i < 4; i++) buffer[4 + i] = (byte)type[i];
        data.CopyTo(buffer, 8);
        var crc = 0xFFFFFFFFu;
        foreach (var b in buffer.AsSpan(4, 4 + data.Length))
        {
            crc ^= b;
            for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
        }
        WriteBigEndian(buffer, 8 + data.Length, (int)~crc);
        output.Write(buffer);
    }

    private static void WriteBigEndian(byte[] buffer, int offset, int value)
    {
        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)value;
    }
}

/// <summary>Keeps the transform; the draw calls draw nothing (see the top of this file).</summary>
public sealed class CanvasDrawingSession : IDisposable
{
    public Matrix3x2 Transform { get; set; } = Matrix3x2.Identity;

    public void Clear(Color color)
    {
    }

    public void DrawImage(CanvasBitmap image)
    {
    }

    public void DrawLine(Vector2 point0, Vector2 point1, Color color, float strokeWidth)
    {
    }

    public void DrawRectangle(float x, float y, float w, float h, Color color, float strokeWidth)
    {
    }

    public void Dispose()
    {
    }
}
