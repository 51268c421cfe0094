namespace ChatServer;

/// <summary>
/// Chat server stand-in: the sticker catalog, one built-in pack whose images are blank placeholder PNGs served here.
/// </summary>
public static class StickerEndpoints
{
    private static readonly byte[] BlankPng = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR4nGNgYGBgAAAABQABpfZFQAAAAABJRU5ErkJggg==");

    public static void MapStickerEndpoints(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();

        app.MapGet("/api/stickers", (HttpContext c) => state.Authorized(c, _ =>
        {
            var host = $"{c.Request.Scheme}://{c.Request.Host}";
            var stickers = Enumerable.Range(1, 8).Select(i => new
            {
                packId = "default", packName = "默认", stickerId = i.ToString(), url = $"{host}/stickers/default/{i}.png",
                cover = $"{host}/stickers/default/{i}.png", width = 128, height = 128, format = "png", animated = false
            }).ToList();
            return Api.Ok(new[] { new { packId = "default", packName = "默认", cover = stickers[0].cover, stickers } });
        }));

        app.MapGet("/stickers/{packId}/{file}", (string packId, string file) => Results.File(BlankPng, "image/png"));
    }
}
