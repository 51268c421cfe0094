/*
 * Keeps one owner's conversation and message rows in a SQLite file and reads them back as
 * ConversationItem and ChatMessage objects. Every public method opens its own connection through
 * OpenAsync, which applies the schema the first time, and builds its statements through Command,
 * which binds $uid so each statement reads or writes only this owner's rows. Messages are keyed by
 * id and written again whenever they are seen. Deletions and clears leave per-message records and
 * a per-conversation time mark, which WithoutDeletedAsync checks when filtering messages from the
 * server. ExportBackupAsync and ImportBackupAsync move the same rows to and from one JSON file.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;
using DraviNia.Models;

namespace DraviNia.Services;

/// <summary>
/// Keeps one user's conversations and messages on this machine in SQLite, so the list and the
/// history show before the server answers. Rows are scoped to the owner, so one database file can
/// hold several users' chats (the same file as ConversationFolderStore).
/// </summary>
public sealed class LocalChatRepository
{
    /// <summary>
    /// Every primary key starts with owner_uid, so two owners can hold the same conv_id or msg_id
    /// in one file. The index follows the filter and order used by LoadMessagesAsync.
    /// chat_deleted_messages holds one row per removed message id, and chat_cleared_conversations
    /// holds one cleared_at time per conversation. Each statement uses IF NOT EXISTS, so running
    /// the script against an existing file changes nothing.
    /// </summary>
    private const string Schema = """
CREATE TABLE IF NOT EXISTS chat_conversations (
    owner_uid INTEGER NOT NULL,
    conv_id INTEGER NOT NULL,
    target_id INTEGER NOT NULL,
    is_group INTEGER NOT NULL,
    name TEXT NOT NULL,
    avatar_url TEXT NOT NULL,
    last_message TEXT NOT NULL,
    last_sender_name TEXT NOT NULL,
    last_status TEXT NOT NULL,
    last_is_mine INTEGER NOT NULL,
    unread INTEGER NOT NULL,
    is_muted INTEGER NOT NULL,
    is_pinned INTEGER NOT NULL,
    burn_seconds INTEGER NOT NULL,
    updated_at INTEGER NOT NULL,
    draft TEXT NOT NULL,
    PRIMARY KEY(owner_uid, conv_id)
);
CREATE TABLE IF NOT EXISTS chat_messages (
    owner_uid INTEGER NOT NULL,
    msg_id TEXT NOT NULL,
    conv_id INTEGER NOT NULL,
    from_uid INTEGER NOT NULL,
    to_uid INTEGER NOT NULL,
    msg_type TEXT NOT NULL,
    content TEXT NOT NULL,
    payload TEXT NOT NULL,
    reply_to TEXT NOT NULL,
    sender_name TEXT NOT NULL,
    timestamp INTEGER NOT NULL,
    status TEXT NOT NULL,
    is_mine INTEGER NOT NULL,
    PRIMARY KEY(owner_uid, msg_id)
);
CREATE INDEX IF NOT EXISTS idx_chat_messages_conv ON chat_messages(owner_uid, conv_id, timestamp);
CREATE TABLE IF NOT EXISTS chat_deleted_messages (owner_uid INTEGER NOT NULL, msg_id TEXT NOT NULL, PRIMARY KEY(owner_uid, msg_id));
CREATE TABLE IF NOT EXISTS chat_cleared_conversations (
    owner_uid INTEGER NOT NULL, conv_id INTEGER NOT NULL, cleared_at INTEGER NOT NULL, PRIMARY KEY(owner_uid, conv_id));
""";

    /// <summary>
    /// The order here fixes the ordinals 0..11 that ReadMessagesAsync reads and the VALUES order in
    /// SaveMessagesAsync, so all three must change together.
    /// </summary>
    private const string MessageColumns =
        "msg_id, conv_id, from_uid, to_uid, msg_type, content, payload, reply_to, sender_name, timestamp, status, is_mine";

    private readonly string _connectionString;
    private readonly long _ownerUid;
    private readonly SemaphoreSlim _schemaGate = new(1, 1);
    /// <summary>
    /// Read without the lock as a fast path, then checked again under _schemaGate by OpenAsync; it
    /// stays false after a failed schema run, so the next open tries again.
    /// </summary>
    private bool _schemaReady;

    /// <summary>
    /// Only stores its arguments; the database is not touched until the first call.
    /// </summary>
    public LocalChatRepository(string connectionString, long ownerUid)
    {
        _connectionString = connectionString;
        _ownerUid = ownerUid;
    }

    // ---------------- 会话 ----------------

    public async Task<List<ConversationItem>> LoadConversationsAsync()
    {
        await using var connection = await OpenAsync();
        // Pinned conversations come first, and within each group the most recently updated comes
        // first. The selected column order matches the reader ordinals below.
        await using var command = Command(connection, null, """
SELECT conv_id, target_id, is_group, name, avatar_url, last_message, last_sender_name, last_status, last_is_mine,
       unread, is_muted, is_pinned, burn_seconds, updated_at, draft
FROM chat_conversations WHERE owner_uid = $uid ORDER BY is_pinned DESC, updated_at DESC;
""");
        var conversations = new List<ConversationItem>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // Flags are stored as integers, so any nonzero value reads as true.
            conversations.Add(new ConversationItem
            {
                ConvId = reader.GetInt64(0),
                TargetId = reader.GetInt64(1),
                IsGroup = reader.GetInt64(2) != 0,
                Name = reader.GetString(3),
                AvatarUrl = reader.GetString(4),
                LastMessage = reader.GetString(5),
                LastMessageSenderName = reader.GetString(6),
                LastMessageStatus = reader.GetString(7),
                IsLastMessageMine = reader.GetInt64(8) != 0,
                Unread = reader.GetInt32(9),
                IsMuted = reader.GetInt64(10) != 0,
                IsPinned = reader.GetInt64(11) != 0,
                BurnSeconds = reader.GetInt32(12),
                UpdatedAt = reader.GetInt64(13),
                DraftText = reader.GetString(14)
            });
        }
        return conversations;
    }

    /// <summary>
    /// Writes every column, so the row always matches the object passed in. Because the update also
    /// copies unread, draft and the mute and pin flags, a stale object overwrites newer values.
    /// </summary>
    public async Task UpsertConversationAsync(ConversationItem conversation)
    {
        await using var connection = await OpenAsync();
        await using var command = Command(connection, null, """
INSERT INTO chat_conversations(owner_uid, conv_id, target_id, is_group, name, avatar_url, last_message, last_sender_name,
    last_status, last_is_mine, unread, is_muted, is_pinned, burn_seconds, updated_at, draft)
VALUES($uid, $conv, $target, $group, $name, $avatar, $last, $sender, $status, $mine, $unread, $muted, $pinned, $burn, $updated, $draft)
ON CONFLICT(owner_uid, conv_id) DO UPDATE SET
    target_id = excluded.target_id, is_group = excluded.is_group, name = excluded.name, avatar_url = excluded.avatar_url,
    last_message = excluded.last_message, last_sender_name = excluded.last_sender_name, last_status = excluded.last_status,
    last_is_mine = excluded.last_is_mine, unread = excluded.unread, is_muted = excluded.is_muted,
    is_pinned = excluded.is_pinned, burn_seconds = excluded.burn_seconds, updated_at = excluded.updated_at,
    draft = excluded.draft;
""");
        // $uid is already bound by Command, so only the remaining values are added here.
        command.Parameters.AddWithValue("$conv", conversation.ConvId);
        command.Parameters.AddWithValue("$target", conversation.TargetId);
        command.Parameters.AddWithValue("$group", conversation.IsGroup);
        command.Parameters.AddWithValue("$name", conversation.Name);
        command.Parameters.AddWithValue("$avatar", conversation.AvatarUrl);
        command.Parameters.AddWithValue("$last", conversation.LastMessage);
        command.Parameters.AddWithValue("$sender", conversation.LastMessageSenderName);
        command.Parameters.AddWithValue("$status", conversation.LastMessageStatus);
        command.Parameters.AddWithValue("$mine", conversation.IsLastMessageMine);
        command.Parameters.AddWithValue("$unread", conversation.Unread);
        command.Parameters.AddWithValue("$muted", conversation.IsMuted);
        command.Parameters.AddWithValue("$pinned", conversation.IsPinned);
        command.Parameters.AddWithValue("$burn", conversation.BurnSeconds);
        command.Parameters.AddWithValue("$updated", conversation.UpdatedAt);
        command.Parameters.AddWithValue("$draft", conversation.DraftText);
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>Removes the conversation together with its messages.</summary>
    public async Task DeleteConversationAsync(long convId)
    {
        await using var connection = await OpenAsync();
        // Both statements run from one command text, deleting messages first and the conversation
        // second. No ids are written to chat_deleted_messages here, so WithoutDeletedAsync will
        // not filter messages from this conversation afterwards.
        await using var command = Command(connection, null, """
DELETE FROM chat_messages WHERE owner_uid = $uid AND conv_id = $conv;
DELETE FROM chat_conversations WHERE owner_uid = $uid AND conv_id = $conv;
""");
        command.Parameters.AddWithValue("$conv", convId);
        await command.ExecuteNonQueryAsync();
    }

    // ---------------- 消息 ----------------

    public Task SaveMessageAsync(ChatMessage message) => SaveMessagesAsync([message]);

    /// <summary>
    /// Inserts or replaces by message id, so a message seen again (the server's ack, a history
    /// page, a status change) keeps one row with its latest state.
    /// </summary>
    public async Task SaveMessagesAsync(IEnumerable<ChatMessage> messages)
    {
        await using var connection = await OpenAsync();
        // All rows of a batch commit together. If a write throws before CommitAsync, disposing the
        // uncommitted transaction rolls back the whole batch.
        await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync();
        await using var command = Command(connection, transaction, $"""
INSERT OR REPLACE INTO chat_messages(owner_uid, {MessageColumns})
VALUES($uid, $id, $conv, $from, $to, $type, $content, $payload, $reply, $sender, $ts, $status, $mine);
""");
        // One command is reused for the whole batch, and only the parameter values change for each
        // message.
        var id = command.Parameters.Add("$id", SqliteType.Text);
        var conv = command.Parameters.Add("$conv", SqliteType.Integer);
        var from = command.Parameters.Add("$from", SqliteType.Integer);
        var to = command.Parameters.Add("$to", SqliteType.Integer);
        var type = command.Parameters.Add("$type", SqliteType.Text);
        var content = command.Parameters.Add("$content", SqliteType.Text);
        var payload = command.Parameters.Add("$payload", SqliteType.Text);
        var reply = command.Parameters.Add("$reply", SqliteType.Text);
        var sender = command.Parameters.Add("$sender", SqliteType.Text);
        var ts = command.Parameters.Add("$ts", SqliteType.Integer);
        var status = command.Parameters.Add("$status", SqliteType.Text);
        var mine = command.Parameters.Add("$mine", SqliteType.Integer);
        // INSERT OR REPLACE swaps in the whole row. A message id that appears twice in one batch
        // ends up holding the values of its last occurrence.
        foreach (var message in messages)
        {
            // Messages without an id cannot be told apart later, so they are not kept.
            if (string.IsNullOrWhiteSpace(message.MessageId))
                continue;
            id.Value = message.MessageId;
            conv.Value = message.ConvId;
            from.Value = message.FromUid;
            to.Value = message.ToUid;
            type.Value = message.MessageType;
            content.Value = message.Content;
            payload.Value = message.PayloadJson;
            reply.Value = message.ReplyToJson;
            sender.Value = message.SenderName;
            ts.Value = message.Timestamp;
            status.Value = message.Status;
            mine.Value = message.IsMine;
            await command.ExecuteNonQueryAsync();
        }
        await transaction.CommitAsync();
    }

    /// <summary>
    /// The newest limit messages before the cursor message (beforeTimestamp 0 = no cursor),
    /// oldest first, the order the chat shows them in. Messages of the same millisecond are told
    /// apart by id, so a page boundary between them loses none.
    /// </summary>
    public async Task<List<ChatMessage>> LoadMessagesAsync(long convId, long beforeTimestamp, int limit, string beforeId = "")
    {
        await using var connection = await OpenAsync();
        // This is keyset paging with (timestamp, msg_id) as the cursor. For example, if the
        // previous page's oldest message had timestamp 1000 and id "b", the next call passes 1000
        // and "b". It returns rows older than 1000 plus any row at exactly 1000 whose id sorts
        // before "b", such as "a". A beforeTimestamp of 0 or less disables the cursor.
        await using var command = Command(connection, null, $"""
SELECT {MessageColumns} FROM chat_messages
WHERE owner_uid = $uid AND conv_id = $conv
  AND ($before <= 0 OR timestamp < $before OR (timestamp = $before AND msg_id < $beforeId))
ORDER BY timestamp DESC, msg_id DESC LIMIT $limit;
""");
        command.Parameters.AddWithValue("$conv", convId);
        command.Parameters.AddWithValue("$before", beforeTimestamp);
        command.Parameters.AddWithValue("$beforeId", beforeId);
        command.Parameters.AddWithValue("$limit", limit);
        var messages = await ReadMessagesAsync(command);
        // The query takes the newest limit rows in descending order, and this reversal returns
        // them oldest first.
        messages.Reverse();
        return messages;
    }

    /// <summary>
    /// Messages whose text or payload contains the keyword, newest first; convId 0 searches every
    /// conversation. The caller matches the shown text again, since the payload holds JSON.
    /// </summary>
    public async Task<List<ChatMessage>> SearchMessagesAsync(long convId, string keyword, int limit)
    {
        await using var connection = await OpenAsync();
        // An empty keyword matches every row, so an empty search returns the newest limit
        // messages. The keyword is lowercased here, and the columns are lowercased in SQL before
        // instr compares them.
        await using var command = Command(connection, null, $"""
SELECT {MessageColumns} FROM chat_messages
WHERE owner_uid = $uid AND ($conv = 0 OR conv_id = $conv)
  AND ($keyword = '' OR instr(lower(content), $keyword) > 0 OR instr(lower(payload), $keyword) > 0)
ORDER BY timestamp DESC LIMIT $limit;
""");
        command.Parameters.AddWithValue("$conv", convId);
        // The keyword is trimmed, so a keyword made only of spaces behaves like an empty one.
        command.Parameters.AddWithValue("$keyword", keyword.Trim().ToLowerInvariant());
        command.Parameters.AddWithValue("$limit", limit);
        return await ReadMessagesAsync(command);
    }

    /// <summary>The messages not deleted or cleared here, so a server page does not bring them back.</summary>
    public async Task<List<ChatMessage>> WithoutDeletedAsync(IEnumerable<ChatMessage> messages)
    {
        await using var connection = await OpenAsync();
        // A message is dropped if its id has a deletion record, or if its conversation was cleared
        // at or after its timestamp. For example, with cleared_at 5000, messages at 4999 and 5000
        // are dropped and a message at 5001 is kept.
        await using var command = Command(connection, null, """
SELECT EXISTS(SELECT 1 FROM chat_deleted_messages WHERE owner_uid = $uid AND msg_id = $id)
    OR EXISTS(SELECT 1 FROM chat_cleared_conversations WHERE owner_uid = $uid AND conv_id = $conv AND cleared_at >= $ts);
""");
        var id = command.Parameters.Add("$id", SqliteType.Text);
        var conv = command.Parameters.Add("$conv", SqliteType.Integer);
        var ts = command.Parameters.Add("$ts", SqliteType.Integer);
        var kept = new List<ChatMessage>();
        foreach (var message in messages)
        {
            (id.Value, conv.Value, ts.Value) = (message.MessageId, message.ConvId, message.Timestamp);
            // The query runs once per message. EXISTS OR EXISTS yields an integer 0 or 1.
            if (Convert.ToInt64(await command.ExecuteScalarAsync()) == 0)
                kept.Add(message);
        }
        return kept;
    }

    public async Task DeleteMessagesAsync(IEnumerable<string> messageIds)
    {
        await using var connection = await OpenAsync();
        // Each id is removed from the messages table and recorded as deleted. The record stays
        // even if the id had no local row, so a later copy from the server is still filtered out.
        await using var command = Command(connection, null, "DELETE FROM chat_messages WHERE owner_uid = $uid AND msg_id = $id;"
            + " INSERT OR IGNORE INTO chat_deleted_messages(owner_uid, msg_id) VALUES($uid, $id);");
        var id = command.Parameters.Add("$id", SqliteType.Text);
        // Distinct avoids running both statements twice for a repeated id. INSERT OR IGNORE keeps
        // a single record when an id was already deleted earlier.
        foreach (var messageId in messageIds.Distinct())
        {
            id.Value = messageId;
            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>Also remembers the cleared ids and the newest one's time, so older history stays cleared too.</summary>
    public async Task ClearConversationMessagesAsync(long convId)
    {
        await using var connection = await OpenAsync();
        // The order matters here. The deletion records and the cleared_at time are both selected
        // from chat_messages before the final DELETE empties it. When the conversation has no
        // local messages, the time-mark SELECT returns no row, so no cleared_at is written or
        // changed.
        await using var command = Command(connection, null, """
INSERT OR IGNORE INTO chat_deleted_messages(owner_uid, msg_id) SELECT owner_uid, msg_id FROM chat_messages WHERE owner_uid = $uid AND conv_id = $conv;
INSERT OR REPLACE INTO chat_cleared_conversations(owner_uid, conv_id, cleared_at)
SELECT owner_uid, conv_id, timestamp FROM chat_messages WHERE owner_uid = $uid AND conv_id = $conv ORDER BY timestamp DESC LIMIT 1;
DELETE FROM chat_messages WHERE owner_uid = $uid AND conv_id = $conv;
""");
        command.Parameters.AddWithValue("$conv", convId);
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>Deletes every conversation and message this user keeps on this machine.</summary>
    public async Task ClearAllAsync()
    {
        await using var connection = await OpenAsync();
        // Only conversations and messages are removed. Deletion records and cleared_at marks stay
        // and keep filtering server messages.
        await using var command = Command(connection, null, """
DELETE FROM chat_messages WHERE owner_uid = $uid;
DELETE FROM chat_conversations WHERE owner_uid = $uid;
""");
        await command.ExecuteNonQueryAsync();
    }

    // ---------------- 备份 ----------------

    /// <summary>Writes all of this user's conversations and messages to one JSON file.</summary>
    public async Task ExportBackupAsync(string path)
    {
        // Conversations come through LoadConversationsAsync on its own connection, and messages
        // are read on a second connection ordered by conversation and then by time.
        var conversations = await LoadConversationsAsync();
        List<ChatMessage> messages;
        await using (var connection = await OpenAsync())
        await using (var command = Command(connection, null, $"SELECT {MessageColumns} FROM chat_messages WHERE owner_uid = $uid ORDER BY conv_id, timestamp;"))
        {
            messages = await ReadMessagesAsync(command);
        }

        // The camelCase names must match the BackupConversation and BackupMessage parameters for
        // import. The draft is not written, and version, ownerUid and exportedAt are not read back
        // by ImportBackupAsync.
        var backup = new
        {
            version = 1,
            ownerUid = _ownerUid,
            exportedAt = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
            conversations = conversations.Select(item => new
            {
                convId = item.ConvId,
                targetId = item.TargetId,
                isGroup = item.IsGroup,
                name = item.Name,
                avatar = item.AvatarUrl,
                lastMessage = item.LastMessage,
                lastMessageSenderName = item.LastMessageSenderName,
                lastMessageStatus = item.LastMessageStatus,
                isLastMessageMine = item.IsLastMessageMine,
                unread = item.Unread,
                isMuted = item.IsMuted,
                isPinned = item.IsPinned,
                burnSeconds = item.BurnSeconds,
                updatedAt = item.UpdatedAt
            }),
            messages = messages.Select(item => new
            {
                convId = item.ConvId,
                msgId = item.MessageId,
                fromUid = item.FromUid,
                toUid = item.ToUid,
                msgType = item.MessageType,
                content = item.Content,
                payload = item.PayloadJson,
                replyTo = item.ReplyToJson,
                senderName = item.SenderName,
                timestamp = item.Timestamp,
                status = item.Status,
                isMine = item.IsMine
            })
        };
        // Creating the directory lets the path point into a new folder. File.Create truncates an
        // existing file.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        await using var stream = File.Create(path);
        await JsonSerializer.SerializeAsync(stream, backup);
    }

    /// <summary>
    /// Replaces all of this user's conversations and messages with those of a file ExportBackupAsync
    /// wrote; a file that cannot be read leaves the local data as it was.
    /// </summary>
    public async Task ImportBackupAsync(string path)
    {
        BackupFile backup;
        await using (var stream = File.OpenRead(path))
        {
            // The Web defaults match JSON names to record parameters without regard to case.
            // Malformed JSON throws from the deserializer, and a literal null throws
            // InvalidDataException. Both happen before anything local is touched.
            backup = await JsonSerializer.DeserializeAsync<BackupFile>(stream, JsonSerializerOptions.Web)
                ?? throw new InvalidDataException("备份文件无效");
        }

        // The local rows are cleared only after the file has parsed. The inserts that follow each
        // open their own connection, unlike the single transaction used for messages.
        await ClearAllAsync();
        foreach (var item in backup.Conversations)
        {
            await UpsertConversationAsync(new ConversationItem
            {
                ConvId = item.ConvId, TargetId = item.TargetId, IsGroup = item.IsGroup, Name = item.Name, AvatarUrl = item.Avatar,
                LastMessage = item.LastMessage, LastMessageSenderName = item.LastMessageSenderName,
                LastMessageStatus = item.LastMessageStatus, IsLastMessageMine = item.IsLastMessageMine, Unread = item.Unread,
                IsMuted = item.IsMuted, IsPinned = item.IsPinned, BurnSeconds = item.BurnSeconds, UpdatedAt = item.UpdatedAt
            });
        }
        // All imported messages are written in one SaveMessagesAsync transaction. Entries with a
        // blank msgId are skipped there.
        await SaveMessagesAsync(backup.Messages.Select(item => new ChatMessage
        {
            ConvId = item.ConvId, MessageId = item.MsgId, FromUid = item.FromUid, ToUid = item.ToUid, MessageType = item.MsgType,
            Content = item.Content, PayloadJson = item.Payload, ReplyToJson = item.ReplyTo, SenderName = item.SenderName,
            Timestamp = item.Timestamp, Status = item.Status, IsMine = item.IsMine
        }));
    }

    /// <summary>
    /// Read only by ImportBackupAsync. The parameter names are what the JSON names must match.
    /// </summary>
    private sealed record BackupFile(List<BackupConversation> Conversations, List<BackupMessage> Messages);

    private sealed record BackupConversation(long ConvId, long TargetId, bool IsGroup, string Name, string Avatar, string LastMessage,
        string LastMessageSenderName, string LastMessageStatus, bool IsLastMessageMine, int Unread, bool IsMuted, bool IsPinned,
        int BurnSeconds, long UpdatedAt);

    private sealed record BackupMessage(long ConvId, string MsgId, long FromUid, long ToUid, string MsgType, string Content,
        string Payload, string ReplyTo, string SenderName, long Timestamp, string Status, bool IsMine);

    /// <summary>
    /// The caller's SELECT must list MessageColumns in order, because the values are read by
    /// position.
    /// </summary>
    private static async Task<List<ChatMessage>> ReadMessagesAsync(SqliteCommand command)
    {
        var messages = new List<ChatMessage>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            messages.Add(new ChatMessage
            {
                MessageId = reader.GetString(0),
                ConvId = reader.GetInt64(1),
                FromUid = reader.GetInt64(2),
                ToUid = reader.GetInt64(3),
                MessageType = reader.GetString(4),
                Content = reader.GetString(5),
                PayloadJson = reader.GetString(6),
                ReplyToJson = reader.GetString(7),
                SenderName = reader.GetString(8),
                Timestamp = reader.GetInt64(9),
                Status = reader.GetString(10),
                IsMine = reader.GetInt64(11) != 0
            });
        }
        return messages;
    }

    /// <summary>
    /// Binding $uid on every command is what keeps each statement scoped to this repository's
    /// owner. A null transaction leaves the statement in autocommit.
    /// </summary>
    private SqliteCommand Command(SqliteConnection connection, SqliteTransaction? transaction, string sql)
    {
        var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        command.Parameters.AddWithValue("$uid", _ownerUid);
        return command;
    }

    /// <summary>
    /// The caller owns the returned open connection and disposes it.
    /// </summary>
    private async Task<SqliteConnection> OpenAsync()
    {
        var connection = new SqliteConnection(_connectionString);
        try
        {
            await connection.OpenAsync();
            if (!_schemaReady)
            {
                // The schema ships with the code and is applied once per repository on first use.
                await _schemaGate.WaitAsync();
                try
                {
                    // Checked again under the gate, so concurrent first calls run the schema
                    // script only once.
                    if (!_schemaReady)
                    {
                        await using var command = connection.CreateCommand();
                        command.CommandText = Schema;
                        await command.ExecuteNonQueryAsync();
                        // This is set only after the script succeeds, so a failed run is retried
                        // on the next open.
                        _schemaReady = true;
                    }
                }
                finally { _schemaGate.Release(); }
            }
            return connection;
        }
        catch
        {
            // The connection never reaches the caller on failure, so it is disposed here before
            // the exception propagates.
            await connection.DisposeAsync();
            throw;
        }
    }
}
