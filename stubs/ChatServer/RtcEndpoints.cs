using System.Security.Cryptography;
using System.Text;

namespace ChatServer;

/// <summary>
/// Chat server stand-in: RTC tokens for a 1:1 call. Each side gets its own token, signed with a key
/// made at start over app id, channel and uid; the RTC engine stand-in only checks one is present.
/// </summary>
public static class RtcEndpoints
{
    public const string AppId = "dravinia-rtc";
    private static readonly byte[] SigningKey = RandomNumberGenerator.GetBytes(32);

    public sealed record TokenRequest(string? ChannelId, long Uid, long PeerUid);

    public static void MapRtcEndpoints(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();

        app.MapPost("/api/rtc/token", (TokenRequest r, HttpContext c) => state.Authorized(c, user =>
        {
            if (r.Uid != user.UserId) return Api.Fail(403, "只能为自己申请通话凭证");
            if (!state.Users.ContainsKey(r.PeerUid) || r.PeerUid == user.UserId) return Api.Fail(400, "对方账号不存在");
            var channelId = string.IsNullOrWhiteSpace(r.ChannelId) ? $"call_{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}_{r.Uid}_{r.PeerUid}" : r.ChannelId;
            return Api.Ok(new { appId = AppId, channelId, callerToken = Sign(channelId, r.Uid), calleeToken = Sign(channelId, r.PeerUid) });
        }));
    }

    private static string Sign(string channelId, long uid) =>
        Convert.ToHexString(HMACSHA256.HashData(SigningKey, Encoding.UTF8.GetBytes($"{AppId}:{channelId}:{uid}"))).ToLowerInvariant();
}
