/*
 * Keeps one owner's conversation folders and the conversation-to-folder assignments in two SQLite
 * tables, and exposes the committed state as an immutable snapshot. InitializeAsync creates the
 * tables and loads the first snapshot. Each public change goes through WriteAsync, which holds a
 * single-entry semaphore, runs the change in a transaction, commits, and then rereads the
 * snapshot. Validation reads the snapshot before any change, so checks such as the 30-folder cap
 * and duplicate names are judged against the last committed state. Every statement is built by
 * Command, which binds $uid to the owner, so no operation reaches other owners' rows.
 */
using System.Threading;
using System.Collections.ObjectModel;
using Microsoft.Data.Sqlite;
using DraviNia.Models;

namespace DraviNia.Services;

public sealed class ConversationFolderStore
{
    private readonly string _connectionString;
    private readonly long _ownerUid;
    /// <summary>
    /// Serializes InitializeAsync and every write, so Snapshot is only replaced by one caller at a
    /// time and validation never sees a half-applied change.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public ConversationFolderStore(string connectionString, long ownerUid)
    {
        _connectionString = connectionString;
        _ownerUid = ownerUid;
        // Starts empty so validation has a snapshot to read before InitializeAsync has loaded the
        // stored one.
        Snapshot = ConversationFolderSnapshot.Empty;
    }

    public ConversationFolderSnapshot Snapshot { get; private set; }

    public async Task InitializeAsync()
    {
        await _gate.WaitAsync();
        try
        {
            await using var connection = await OpenAsync();
            await using var command = connection.CreateCommand();
            // The NOCASE collation on name, with UNIQUE(owner_uid, name), lets the database reject
            // case-only duplicates as ValidateName does. The primary key on (owner_uid, conv_id)
            // lets a conversation sit in at most one folder.
            command.CommandText = """
CREATE TABLE IF NOT EXISTS conversation_folders (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    owner_uid INTEGER NOT NULL,
    name TEXT NOT NULL COLLATE NOCASE,
    sort_order INTEGER NOT NULL,
    UNIQUE(owner_uid, name)
);
CREATE TABLE IF NOT EXISTS conversation_folder_members (
    owner_uid INTEGER NOT NULL,
    conv_id INTEGER NOT NULL,
    folder_id INTEGER NOT NULL,
    PRIMARY KEY(owner_uid, conv_id)
);
CREATE INDEX IF NOT EXISTS idx_conversation_folder_members_folder
    ON conversation_folder_members(owner_uid, folder_id);
""";
            await command.ExecuteNonQueryAsync();
            await ReadSnapshotAsync(connection);
        }
        finally { _gate.Release(); }
    }

    public async Task<long> CreateAsync(string name)
    {
        // Set inside the write callback; it keeps 0 if validation throws, but then the exception
        // leaves the method first.
        var id = 0L;
        await WriteAsync(async (connection, transaction) =>
        {
            name = ValidateName(name);
            if (Snapshot.Folders.Count >= 30) throw new InvalidOperationException("最多可以创建 30 个分组。");
            await using var command = Command(connection, transaction,
                """
INSERT INTO conversation_folders(owner_uid, name, sort_order)
VALUES($uid, $name, $sort);
SELECT last_insert_rowid();
""");
            command.Parameters.AddWithValue("$name", name);
            // New folders go last: with three folders ordered 0, 1 and 2, the new one gets
            // sort_order 3.
            command.Parameters.AddWithValue("$sort", Snapshot.Folders.Count);
            // The trailing SELECT in the same command returns the rowid just inserted on this
            // connection, which becomes the new folder's id.
            id = (long)(await command.ExecuteScalarAsync())!;
        });
        return id;
    }

    public Task RenameAsync(long id, string name) => WriteAsync(async (connection, transaction) =>
    {
        RequireFolder(id);
        // Passing the id lets a folder keep its own name, for instance to change only its letter
        // case.
        name = ValidateName(name, id);
        await using var command = Command(connection, transaction, "UPDATE conversation_folders SET name = $name WHERE owner_uid = $uid AND id = $id;");
        command.Parameters.AddWithValue("$id", id);
        command.Parameters.AddWithValue("$name", name);
        await command.ExecuteNonQueryAsync();
    });

    public Task DeleteAsync(long id) => WriteAsync(async (connection, transaction) =>
    {
        RequireFolder(id);
        // Member rows are removed before the folder row so no assignment points at a missing
        // folder.
        await using (var command = Command(connection, transaction,
            """
DELETE FROM conversation_folder_members WHERE owner_uid = $uid AND folder_id = $id;
DELETE FROM conversation_folders WHERE owner_uid = $uid AND id = $id;
"""))
        {
            command.Parameters.AddWithValue("$id", id);
            await command.ExecuteNonQueryAsync();
        }
        // Renumbers the remaining folders 0..n-1 in their current order, so deleting the middle of
        // three leaves orders 0 and 1 with no gap.
        await SaveOrderAsync(connection, transaction, Snapshot.Folders.Where(folder => folder.Id != id).ToList());
    });

    public Task MoveAsync(long id, int direction) => WriteAsync(async (connection, transaction) =>
    {
        RequireFolder(id);
        var folders = Snapshot.Folders.ToList();
        var index = folders.FindIndex(folder => folder.Id == id);
        // Only the sign of direction counts, and the clamp keeps the target in range. For [A, B,
        // C], moving B by -5 gives target 0 and [B, A, C]. Moving A by -1 gives target 0, so A
        // swaps with itself and the orders are just rewritten.
        var target = Math.Clamp(index + Math.Sign(direction), 0, folders.Count - 1);
        (folders[index], folders[target]) = (folders[target], folders[index]);
        await SaveOrderAsync(connection, transaction, folders);
    });

    public Task AssignAsync(IEnumerable<long> conversationIds, long? folderId)
    {
        // Built before the gate is taken, and duplicates are dropped so each conversation is
        // written once.
        var ids = conversationIds.Distinct().ToArray();
        return WriteAsync(async (connection, transaction) =>
        {
            // A null folder means unassign. Conversation ids are not checked, only the target
            // folder.
            if (folderId is not null) RequireFolder(folderId.Value);
            await using var command = Command(connection, transaction,
                folderId is null
                    ? "DELETE FROM conversation_folder_members WHERE owner_uid = $uid AND conv_id = $conv;"
                    : """
INSERT INTO conversation_folder_members(owner_uid, conv_id, folder_id)
VALUES($uid, $conv, $folder)
ON CONFLICT(owner_uid, conv_id) DO UPDATE SET folder_id = excluded.folder_id;
""");
            // One prepared command is reused for every id; only $conv changes between runs.
            var conv = command.Parameters.Add("$conv", SqliteType.Integer);
            if (folderId is not null) command.Parameters.AddWithValue("$folder", folderId.Value);
            foreach (var id in ids)
            {
                conv.Value = id;
                await command.ExecuteNonQueryAsync();
            }
        });
    }

    private string ValidateName(string name, long? exceptId = null)
    {
        name = name.Trim();
        // Length is checked after trimming, so a name of only spaces is rejected as empty.
        if (name.Length is < 1 or > 20 || name.Any(char.IsControl))
            throw new InvalidOperationException("分组名称请输入 1–20 个字符，不含换行。");
        // Two reserved names are refused outright, whatever the existing folders are called.
        if (name is "全部" or "访客") throw new InvalidOperationException("这是系统分组名称，请换一个名称。");
        if (Snapshot.Folders.Any(folder => folder.Id != exceptId && string.Equals(folder.Name, name, StringComparison.OrdinalIgnoreCase)))
            throw new InvalidOperationException("已存在同名分组，请换一个名称。");
        return name;
    }

    private void RequireFolder(long id)
    {
        if (Snapshot.Folders.Any(folder => folder.Id == id)) return;
        throw new InvalidOperationException("分组不存在，请重新选择。");
    }

    private async Task WriteAsync(Func<SqliteConnection, SqliteTransaction, Task> action)
    {
        await _gate.WaitAsync();
        try
        {
            await using var connection = await OpenAsync();
            // If the action throws, the transaction is disposed without a commit, so its changes
            // roll back and Snapshot keeps its old value.
            await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync();
            await action(connection, transaction);
            await transaction.CommitAsync();
            // Rereading after the commit keeps Snapshot equal to what the database now holds.
            await ReadSnapshotAsync(connection);
        }
        finally { _gate.Release(); }
    }

    private async Task SaveOrderAsync(SqliteConnection connection, SqliteTransaction transaction, IReadOnlyList<ConversationFolder> folders)
    {
        await using var command = Command(connection, transaction, "UPDATE conversation_folders SET sort_order = $sort WHERE owner_uid = $uid AND id = $id;");
        var id = command.Parameters.Add("$id", SqliteType.Integer);
        var sort = command.Parameters.Add("$sort", SqliteType.Integer);
        for (var index = 0; index < folders.Count; index++)
        {
            id.Value = folders[index].Id;
            // The sort order is the list position, so the caller's list order fully decides the
            // stored order.
            sort.Value = index;
            await command.ExecuteNonQueryAsync();
        }
    }

    private async Task ReadSnapshotAsync(SqliteConnection connection)
    {
        var folders = new List<ConversationFolder>();
        var assignments = new Dictionary<long, long>();
        // Sorting by id as well as sort_order gives a fixed order if two folders ever share a
        // sort_order.
        await using (var command = Command(connection, null, "SELECT id, name, sort_order FROM conversation_folders WHERE owner_uid = $uid ORDER BY sort_order, id;"))
        await using (var reader = await command.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync()) folders.Add(new(reader.GetInt64(0), reader.GetString(1), reader.GetInt32(2)));
        }
        await using (var command = Command(connection, null,
            """
SELECT m.conv_id, m.folder_id FROM conversation_folder_members m
INNER JOIN conversation_folders f ON f.id = m.folder_id AND f.owner_uid = m.owner_uid
WHERE m.owner_uid = $uid;
"""))
        await using (var reader = await command.ExecuteReaderAsync())
        {
            while (await reader.ReadAsync()) assignments[reader.GetInt64(0)] = reader.GetInt64(1);
        }
        Snapshot = new ConversationFolderSnapshot(folders.AsReadOnly(), new ReadOnlyDictionary<long, long>(assignments));
    }

    private SqliteCommand Command(SqliteConnection connection, SqliteTransaction? transaction, string sql)
    {
        var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        // Every command gets the owner parameter, whether or not its SQL uses it.
        command.Parameters.AddWithValue("$uid", _ownerUid);
        return command;
    }

    private async Task<SqliteConnection> OpenAsync()
    {
        // On success the caller owns and must dispose the connection. On failure it is disposed
        // here before the exception goes on.
        var connection = new SqliteConnection(_connectionString);
        try
        {
            await connection.OpenAsync();
            return connection;
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
    }
}
