namespace DraviNia.Models;

/// <summary>One sticker pack of the server's catalog (GET stickers).</summary>
public sealed class StickerPackResult
{
    public string PackId { get; set; } = "";
    public string PackName { get; set; } = "";
    public string? Cover { get; set; }
    public List<StickerItem> Stickers { get; set; } = new();
}
