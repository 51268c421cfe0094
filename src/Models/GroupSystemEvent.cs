/*
 * Immutable group event with name, message id, timestamp and JSON extras that default to an empty
 * object.
 */
using System.Text.Json.Nodes;

namespace DraviNia.Models;

public sealed class GroupSystemEvent
{
    public long GroupId { get; init; }
    public string EventName { get; init; } = "";
    public JsonObject Extra { get; init; } = new();
    public string MessageId { get; init; } = "";
    public long Timestamp { get; init; }
}
