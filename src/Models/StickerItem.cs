/*
 * Describes one sticker in a pack, defaulting to an animated 512 by 512 webp image.
 */
namespace DraviNia.Models;

public sealed class StickerItem
{
    public string PackId { get; set; } = "";
    public string PackName { get; set; } = "";
    public string StickerId { get; set; } = "";
    public string Url { get; set; } = "";
    public string? Cover { get; set; }
    public int Width { get; set; } = 512;
    public int Height { get; set; } = 512;
    public string Format { get; set; } = "webp";
    public bool Animated { get; set; } = true;

    /// <summary>
    /// Previews use Cover when it is non-blank, else Url; Label prefers PackName over PackId.
    /// </summary>
    public string PreviewUrl => string.IsNullOrWhiteSpace(Cover) ? Url : Cover;
    public string Label => $"{(string.IsNullOrWhiteSpace(PackName) ? PackId : PackName)} {StickerId}";
}
