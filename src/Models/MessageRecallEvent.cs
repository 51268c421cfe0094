/*
 * Describes a recalled message in a conversation; Content yields a fixed recall notice, prefixed
 * with ActorName when that is not blank.
 */
namespace DraviNia.Models;

public sealed class MessageRecallEvent
{
    public long ConvId { get; init; }
    public string MessageId { get; init; } = "";
    public long ActorUid { get; init; }
    public string ActorName { get; init; } = "";
    public bool IsGroup { get; init; }
    public long Timestamp { get; init; }

    public string Content =>
        string.IsNullOrWhiteSpace(ActorName) ? "撤回了一条消息" : $"{ActorName} 撤回了一条消息";
}
