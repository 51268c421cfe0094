/*
 * Scroll position of a conversation, anchored to one message's offset.
 */
namespace DraviNia.Models;

public sealed record ConversationScrollState(
    string AnchorMessageId,
    double AnchorTop,
    double VerticalOffset,
    bool WasAtBottom,
    long AnchorTimestamp = 0);
