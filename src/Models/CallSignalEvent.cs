/*
 * Carries a typed call signalling message with a flat payload, where unset string fields default
 * to empty and unset numeric ids to zero. EffectiveMediaType maps the free-form MediaType string
 * to the enum, and the JSON payload stays reachable through Raw.
 */
using System;
using System.Text.Json;

namespace DraviNia.Models;

/// <summary>
/// Type names the signal, and its payload is a CallSignalData whatever the Type.
/// </summary>
public sealed record CallSignalEvent(string Type, CallSignalData Data);

public sealed class CallSignalData
{
    public string CallId { get; init; } = "";
    public long FromUid { get; init; }
    public long ToUid { get; init; }
    public long CallerUid { get; init; }
    public long CalleeUid { get; init; }
    public long PeerUid { get; init; }
    public long ByUid { get; init; }
    public string AppId { get; init; } = "";
    public string ChannelId { get; init; } = "";
    public string Token { get; init; } = "";
    public string TokenSelf { get; init; } = "";
    public string TokenPeer { get; init; } = "";
    public string CallerToken { get; init; } = "";
    public string CalleeToken { get; init; } = "";
    public string GslbServer { get; init; } = "";
    public string FromNick { get; init; } = "";
    public string ToNick { get; init; } = "";
    public string PeerNick { get; init; } = "";
    public string Reason { get; init; } = "";
    public string MediaType { get; init; } = "";
    public string DeviceId { get; init; } = "";
    public string FromDeviceId { get; init; } = "";
    public string AnsweredDeviceId { get; init; } = "";
    public string AnsweredPlatform { get; init; } = "";
    public long Timestamp { get; init; }
    /// <summary>
    /// Left unset, Raw is default(JsonElement), whose ValueKind is Undefined, so check it before
    /// reading.
    /// </summary>
    public JsonElement Raw { get; init; }

    /// <summary>
    /// Only "video", in any letter case, gives Video; empty, "audio" or any other value gives
    /// Audio.
    /// </summary>
    public CallMediaType EffectiveMediaType =>
        string.Equals(MediaType, "video", StringComparison.OrdinalIgnoreCase)
            ? CallMediaType.Video
            : CallMediaType.Audio;
}
