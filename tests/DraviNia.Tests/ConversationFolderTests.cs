/*
 * Tests ConversationFolderStore against a SQLite file in a temporary folder that Dispose deletes.
 * Each store is bound to one user id and must be initialized before use. A second store opened on
 * the same file reloads what the first one wrote. Snapshot exposes the user's folders in display
 * order and the conversation-to-folder assignments. The tests check trimming, ordering, isolation
 * between users, cleanup on delete, and which names and targets are refused.
 */
using DraviNia.Services;
using Microsoft.Data.Sqlite;
using Xunit;

namespace DraviNia.Tests;

/// <summary>Conversation folders kept per user in the local SQLite file.</summary>
public sealed class ConversationFolderTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("dravinia-folders-").FullName;

    /// <summary>
    /// Pooling is off so that no pooled connection keeps the database file open when Dispose
    /// deletes the folder.
    /// </summary>
    private string ConnectionString => $"Data Source={Path.Combine(_folder, "chat.db")};Pooling=False";

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task FoldersAreCreatedAssignedAndOrderedPerUser()
    {
        var store = new ConversationFolderStore(ConnectionString, 1);
        await store.InitializeAsync();
        var work = await store.CreateAsync(" 工作 ");
        var family = await store.CreateAsync("家人");
        // A repeated conversation id in the list is accepted.
        await store.AssignAsync([100, 100, 200], work);
        // Moving the newer folder up by one puts it ahead of the older one; the order holds after
        // reopening.
        await store.MoveAsync(family, -1);

        var reopened = new ConversationFolderStore(ConnectionString, 1);
        await reopened.InitializeAsync();
        Assert.Equal(["家人", "工作"], reopened.Snapshot.Folders.Select(folder => folder.Name));
        Assert.Equal(work, reopened.Snapshot.Assignments[200]);

        var otherUser = new ConversationFolderStore(ConnectionString, 2);
        await otherUser.InitializeAsync();
        // Folders belong to one user, so user 2 sees none of user 1's folders.
        Assert.Empty(otherUser.Snapshot.Folders);

        await reopened.DeleteAsync(work);
        // Deleting a folder also drops the assignments that pointed to it.
        Assert.False(reopened.Snapshot.Assignments.ContainsKey(100));
    }

    [Fact]
    public async Task InvalidFolderNamesAndTargetsAreRefused()
    {
        var store = new ConversationFolderStore(ConnectionString, 1);
        await store.InitializeAsync();
        await store.CreateAsync("Work");
        // Duplicate names are compared without regard to case.
        await Assert.ThrowsAsync<InvalidOperationException>(() => store.CreateAsync("work"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => store.CreateAsync("全部"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => store.CreateAsync("a\nb"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => store.AssignAsync([1], 999));
        // All four refusals left the store unchanged, holding only the first folder.
        Assert.Single(store.Snapshot.Folders);
    }
}
