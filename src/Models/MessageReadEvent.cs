/*
 * Lists the message ids one reader has read in a conversation.
 */
namespace DraviNia.Models;

public sealed class MessageReadEvent
{
    public long ConvId { get; init; }
    public long ReaderId { get; init; }
    public IReadOnlyList<string> MessageIds { get; init; } = Array.Empty<string>();
}
