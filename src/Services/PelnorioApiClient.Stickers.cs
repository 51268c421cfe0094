/*
 * Fetches the sticker packs through SendAsync; a reply without data gives an empty list.
 */
using DraviNia.Models;

namespace DraviNia.Services;

public sealed partial class PelnorioApiClient
{
    public async Task<List<StickerPackResult>> GetStickerPacksAsync(CancellationToken token) =>
        await SendAsync<List<StickerPackResult>>(HttpMethod.Get, "stickers", null, token).ConfigureAwait(false)
        ?? new List<StickerPackResult>();
}
