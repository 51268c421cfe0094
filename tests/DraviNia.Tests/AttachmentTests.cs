/*
 * Tests the attachment round trip against the shared test server. A random file is written under
 * the fixture's app data folder, uploaded through the API client's direct upload, downloaded back
 * over plain http and compared by SHA-256. HttpUrl moves each returned https address onto the
 * fixture's http base, because only that listener runs. The cache test clears the local cache
 * first, so both media services must download, then checks the freed byte count against the two
 * uploads. SyncProgress collects progress reports synchronously, so the order assertions see every
 * value.
 */
using System.Security.Cryptography;
using DraviNia.Services;
using Xunit;

namespace DraviNia.Tests;

/// <summary>
/// Uploads through OssDirectUploader and the OSS SDK stand-in, downloads, the media cache and its clearing. The server
/// names uploaded files by its https address, which the tests do not run; they fetch the same path over http.
/// </summary>
[Collection("server")]
public sealed class AttachmentTests(ChatServerFixture server)
{
    /// <summary>
    /// Shorthand so each call can pass CancellationToken.None as plain None; no test here cancels.
    /// </summary>
    private static readonly CancellationToken None = CancellationToken.None;

    /// <summary>
    /// Keeps only the path and query of the returned address and puts them after the http base: an
    /// address ending in /oss/a/photo.png becomes BaseUrl followed by /oss/a/photo.png.
    /// </summary>
    private string HttpUrl(string url) => server.BaseUrl + new Uri(url).PathAndQuery;

    private string NewFile(string name, long size)
    {
        // Each file gets its own fresh GUID folder, so the theory cases and the download subfolder
        // never collide and the test can delete the whole folder afterwards.
        var path = Path.Combine(Directory.CreateDirectory(Path.Combine(server.AppData, "uploads", Guid.NewGuid().ToString("N"))).FullName, name);
        using var file = File.Create(path);
        var buffer = new byte[1 << 20];
        // Writes in 1 MiB chunks and trims the last one. For 100 MiB + 1 the loop runs 101 times
        // and the final write is 1 byte. Random content makes a byte-exact hash match meaningful.
        for (long left = size; left > 0; left -= buffer.Length)
        {
            Random.Shared.NextBytes(buffer);
            file.Write(buffer, 0, (int)Math.Min(left, buffer.Length));
        }
        return path;
    }

    private static string Hash(string path)
    {
        using var file = File.OpenRead(path);
        // Hashes the whole stream and returns uppercase hex, so two files compare equal only when
        // their bytes match.
        return Convert.ToHexString(SHA256.HashData(file));
    }

    /// <summary>Up to 100 MiB goes up in one PUT, a larger file in 8 MiB parts; both come back byte for byte.</summary>
    [Theory]
    [InlineData("photo.png", "image", 300_000L)]
    [InlineData("archive.zip", "file", 100L * 1024 * 1024 + 1)]
    public async Task UploadedFileDownloadsWithTheSameBytes(string name, string type, long size)
    {
        // The user name is prefixed with the type, so the two theory cases register distinct
        // users, and NewPhone gives each a unique number.
        var session = await server.RegisterAsync("up" + type, ChatServerFixture.NewPhone());
        var source = NewFile(name, size);

        var url = await server.NewApi(session.Token).UploadDirectAsync(source, type, None);

        // The https address is only checked for its scheme and for ending in the original file
        // name. It is fetched through HttpUrl instead.
        Assert.StartsWith("https://", url);
        Assert.EndsWith("/" + name, url);
        var reports = new List<double>();
        // The download goes to a subfolder of the upload folder. The single-file check below then
        // sees only the target, and the final delete removes both folders.
        var target = Path.Combine(Path.GetDirectoryName(source)!, "downloaded", name);
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        await new AttachmentDownloadService().SaveAsync(HttpUrl(url!), target, new SyncProgress(reports.Add), None);
        Assert.Equal(Hash(source), Hash(target));
        // The last report must be 1, and the reports must never decrease: the list sorted
        // ascending must equal the list as received.
        Assert.Equal(1, reports[^1]);
        Assert.Equal(reports.Order(), reports);
        // Exactly one file in the target folder means no temporary or partial file is left beside
        // the download.
        Assert.Single(Directory.GetFiles(Path.GetDirectoryName(target)!));
        Directory.Delete(Path.GetDirectoryName(source)!, true);
    }

    [Fact]
    public async Task RefusedGrantFailsTheUpload()
    {
        var session = await server.RegisterAsync("uprefused", ChatServerFixture.NewPhone());
        var source = NewFile("tool.exe", 1000);

        // A type the server refuses and an invalid token each surface as
        // InvalidOperationException, and the client's message text is checked exactly.
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => server.NewApi(session.Token).UploadDirectAsync(source, "program", None));
        Assert.Equal("不支持的上传类型", refused.Message);
        var signedOut = await Assert.ThrowsAsync<InvalidOperationException>(() => server.NewApi("not-a-token").UploadDirectAsync(source, "file", None));
        Assert.Equal("登录已失效或没有上传权限，请重新登录后重试", signedOut.Message);
    }

    [Fact]
    public async Task MediaCacheDownloadsOnceAndClearingReportsTheFreedBytes()
    {
        var session = await server.RegisterAsync("upcache", ChatServerFixture.NewPhone());
        var api = server.NewApi(session.Token);
        var image = HttpUrl((await api.UploadDirectAsync(NewFile("cat.jpg", 50_000), "image", None))!);
        var video = HttpUrl((await api.UploadDirectAsync(NewFile("clip.mp4", 70_000), "video", None))!);
        // Clearing first empties caches left by earlier tests, so the byte count asserted later
        // covers only these two downloads.
        await new LocalCacheService().ClearAsync(None);

        var imageUri = await MediaImageCacheService.GetCachedImageUriAsync(image);
        // TryGetCachedVideoUri only looks in the cache and does not download, so it reports a miss
        // before the fetch.
        Assert.False(MediaVideoCacheService.TryGetCachedVideoUri(video, out _));
        var reports = new List<double>();
        var videoUri = await MediaVideoCacheService.GetCachedVideoUriAsync(video, new SyncProgress(reports.Add));

        Assert.True(imageUri!.IsFile && videoUri!.IsFile);
        Assert.Equal(1, reports[^1]);
        Assert.True(MediaVideoCacheService.TryGetCachedVideoUri(video, out var cached) && cached == videoUri);
        // 50,000 + 70,000 = 120,000 bytes. The cleared size equals the two files, so each was
        // cached once at full size.
        Assert.Equal(120_000, await new LocalCacheService().ClearAsync(None));
        Assert.False(File.Exists(imageUri.LocalPath) || File.Exists(videoUri.LocalPath));
        // A path with nothing behind it yields null rather than an exception.
        Assert.Null(await MediaImageCacheService.GetCachedImageUriAsync(server.BaseUrl + "/oss/dravinia/missing.png"));
    }

    [Fact]
    public async Task StickerCatalogComesInPacksWithCachedImages()
    {
        var session = await server.RegisterAsync("upsticker", ChatServerFixture.NewPhone());

        var stickers = await new StickerCatalogService(server.NewApi(session.Token)).GetStickersAsync(None);

        Assert.NotEmpty(stickers);
        // Every sticker must carry the default pack id and pack name together.
        Assert.All(stickers, sticker => Assert.Equal(("default", "默认"), (sticker.PackId, sticker.PackName)));
        var uri = await StickerImageCacheService.GetCachedImageUriAsync(stickers[0].PreviewUrl);
        Assert.True(uri!.IsFile && File.Exists(uri.LocalPath));
    }

    /// <summary>Reports on the calling thread, so the list is complete when the download returns.</summary>
    private sealed class SyncProgress(Action<double> report) : IProgress<double>
    {
        /// <summary>
        /// Calls the callback directly instead of posting to a context the way Progress&lt;T&gt;
        /// does, so every report arrives before SaveAsync returns.
        /// </summary>
        public void Report(double value) => report(value);
    }
}
