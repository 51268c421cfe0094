/*
 * Immutable system event in a one-to-one or group conversation, naming the involved users by uid,
 * the event, its content and message id.
 */
namespace DraviNia.Models;

public sealed class ConversationSystemEvent
{
    public long ConvId { get; init; }
    public long TargetUid { get; init; }
    public long ActorUid { get; init; }
    public long GuestUid { get; init; }
    public long OwnerUid { get; init; }
    public bool IsGroup { get; init; }
    public long Timestamp { get; init; }
    public string EventName { get; init; } = "";
    public string Content { get; init; } = "";
    public string MessageId { get; init; } = "";
}
