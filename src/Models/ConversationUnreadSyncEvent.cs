/*
 * Maps conversation ids to unread counts; defaults to an empty map.
 */
namespace DraviNia.Models;

public sealed class ConversationUnreadSyncEvent
{
    public IReadOnlyDictionary<long, int> UnreadByConversation { get; init; } = new Dictionary<long, int>();
}
