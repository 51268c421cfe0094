using DraviNia.Models;

namespace DraviNia.Services;

/// <summary>The server's sticker catalog as one list; StickerPanelControl groups it into packs by PackId.</summary>
public sealed class StickerCatalogService
{
    private readonly PelnorioApiClient _api;

    public StickerCatalogService(PelnorioApiClient api)
    {
        _api = api;
    }

    /// <summary>Every sticker in catalog order, each carrying its pack's id and name.</summary>
    public async Task<IReadOnlyList<StickerItem>> GetStickersAsync(CancellationToken cancellationToken)
    {
        var packs = await _api.GetStickerPacksAsync(cancellationToken).ConfigureAwait(false);
        foreach (var pack in packs)
        {
            foreach (var sticker in pack.Stickers)
            {
                if (string.IsNullOrWhiteSpace(sticker.PackId)) sticker.PackId = pack.PackId;
                if (string.IsNullOrWhiteSpace(sticker.PackName)) sticker.PackName = pack.PackName;
            }
        }
        return packs.SelectMany(pack => pack.Stickers).ToList();
    }
}
