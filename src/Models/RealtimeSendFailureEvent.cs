/*
 * Reports a failed send for one message: the reason, the text to show, and whether contacts need
 * syncing.
 */
namespace DraviNia.Models;

public sealed class RealtimeSendFailureEvent
{
    public string MessageId { get; init; } = "";
    public long ActorUid { get; init; }
    public string Reason { get; init; } = "";
    public string SystemText { get; init; } = "";
    public bool ShouldSyncContacts { get; init; }
}
