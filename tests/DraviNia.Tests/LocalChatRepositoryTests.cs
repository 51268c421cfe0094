/*
 * Checks LocalChatRepository, the local SQLite store of messages and conversations kept per
 * account. A single test follows the store through paging, updates, search, deletion, a JSON
 * backup and clearing. Its second test covers SingleInstanceService, where a second instance is
 * refused and instead asks the first to activate.
 */
using System.Text.Json;
using DraviNia.Models;
using DraviNia.Services;
using Xunit;

namespace DraviNia.Tests;

/// <summary>The local chat store and the single-instance guard.</summary>
public sealed class LocalChatRepositoryTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("dravinia-tests-").FullName;

    public void Dispose()
    {
        // Pooled SQLite connections are cleared first so that none keeps the file open while the
        // folder is deleted.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }

    private string ConnectionString => "Data Source=" + Path.Combine(_folder, "chat.db");

    private static ChatMessage Text(long convId, string id, long ts, string text) =>
        new() { ConvId = convId, MessageId = id, FromUid = 1, ToUid = 2, MessageType = "text", Content = text, Timestamp = ts, Status = "sent", IsMine = true };

    [Fact]
    public async Task HistoryPagesBackwardsPerOwnerAndKeepsTheLatestState()
    {
        var mine = new LocalChatRepository(ConnectionString, 1);
        // Stores messages m1 to m25 with timestamps 1001 to 1025.
        await mine.SaveMessagesAsync(Enumerable.Range(1, 25).Select(i => Text(7, "m" + i, 1000 + i, "hello " + i)));
        var ack = Text(7, "m25", 1025, "hello 25");
        ack.Status = "read";
        // Saving an existing message id again replaces its state; here the status changes to
        // "read".
        await mine.SaveMessageAsync(ack);
        await mine.UpsertConversationAsync(new ConversationItem { ConvId = 7, TargetId = 2, Name = "Bob", Unread = 3, DraftText = "draft" });

        var latest = await mine.LoadMessagesAsync(7, 0, 20);
        // A before-timestamp of 0 returns the newest page in ascending order: the 20 newest are m6
        // to m25.
        Assert.Equal(["m6", "m25"], new[] { latest[0].MessageId, latest[^1].MessageId });
        Assert.Equal("read", latest[^1].Status);
        // Paging from m6's timestamp 1006 returns only the five older messages, m1 to m5.
        var older = await mine.LoadMessagesAsync(7, latest[0].Timestamp, 20);
        Assert.Equal(5, older.Count);
        Assert.Equal("draft", Assert.Single(await mine.LoadConversationsAsync()).DraftText);

        // Another account on the same machine sees none of it.
        var other = new LocalChatRepository(ConnectionString, 2);
        Assert.Empty(await other.LoadConversationsAsync());
        Assert.Empty(await other.LoadMessagesAsync(7, 0, 20));

        var hits = await mine.SearchMessagesAsync(7, "HELLO 2", 50);
        // The search ignores case and matches substrings.
        Assert.Equal(7, hits.Count); // hello 2, 20..25
        await mine.DeleteMessagesAsync(["m20", "m21"]);
        // A conversation id of 0 searches every conversation; two of the seven hits are now
        // deleted.
        Assert.Equal(5, (await mine.SearchMessagesAsync(0, "hello 2", 50)).Count);

        var backup = Path.Combine(_folder, "backup.json");
        await mine.ExportBackupAsync(backup);
        using (var document = JsonDocument.Parse(File.ReadAllText(backup)))
        {
            // The backup holds the 23 messages left after the deletion.
            Assert.Equal(23, document.RootElement.GetProperty("messages").GetArrayLength());
            Assert.Equal("Bob", document.RootElement.GetProperty("conversations")[0].GetProperty("name").GetString());
        }

        await mine.ClearAllAsync();
        Assert.Empty(await mine.LoadConversationsAsync());
        Assert.Empty(await mine.LoadMessagesAsync(7, 0, 20));
    }

    [Fact]
    public async Task SecondInstanceIsRefusedAndActivatesTheFirst()
    {
        using var primary = new SingleInstanceService();
        var activated = new TaskCompletionSource();
        primary.ActivationRequested += (_, _) => activated.TrySetResult();
        // The first instance to start becomes the primary.
        Assert.True(primary.TryStartPrimary());

        using (var second = new SingleInstanceService())
            Assert.False(second.TryStartPrimary());
        // The static notify call reaches the running primary, which raises ActivationRequested.
        await SingleInstanceService.NotifyPrimaryAsync();
        await activated.Task.WaitAsync(TimeSpan.FromSeconds(10));

        // The primary is disposed early, ahead of its using scope, so that a new instance can
        // become primary.
        primary.Dispose();
        using var next = new SingleInstanceService();
        Assert.True(next.TryStartPrimary());
    }
}
