using System.Security.Cryptography;
using System.Text;

namespace ChatServer;

/// <summary>
/// Chat server stand-in: every piece of data lives here, in memory, guarded by the one lock Gate.
/// Each feature keeps its own collections in a further partial file.
/// </summary>
public sealed partial class ServerState
{
    public readonly object Gate = new();
    public Dictionary<long, User> Users { get; } = new();
    public Dictionary<string, long> Tokens { get; } = new();
    /// <summary>Issued SMS codes by "{purpose}:{phone}"; a code is used up when it is accepted.</summary>
    public Dictionary<string, SmsCode> SmsCodes { get; } = new();
    public Dictionary<string, QrLogin> QrLogins { get; } = new();
    public HashSet<string> InviteCodes { get; }
    public TimeSpan QrLifetime { get; set; }
    private long _lastUserId = 10000;

    public ServerState(IConfiguration config)
    {
        InviteCodes = new(StringComparer.OrdinalIgnoreCase) { config["InviteCode"] ?? "DRAVINIA" };
        QrLifetime = TimeSpan.FromSeconds(config.GetValue("QrLifetimeSeconds", 180));
        Console.WriteLine($"[chat-server] invite code: {string.Join(", ", InviteCodes)}");
    }

    /// <summary>Runs the handler under Gate with the user behind the bearer token, or answers 401.</summary>
    public IResult Authorized(HttpContext context, Func<User, IResult> handler)
    {
        var header = context.Request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : "";
        lock (Gate)
        {
            return Tokens.TryGetValue(token, out var id) && Users.TryGetValue(id, out var user) ? handler(user) : Api.Unauthorized();
        }
    }

    // The members below expect the caller to hold Gate.
    public User AddUser(string username, string password, string phone, string? email, string? nickname)
    {
        var user = new User
        {
            UserId = ++_lastUserId, Username = username, Phone = phone, Email = email ?? "",
            Nickname = string.IsNullOrWhiteSpace(nickname) ? username : nickname, PasswordHash = Hash(password)
        };
        Users[user.UserId] = user;
        return user;
    }

    public User? FindUser(string account) => Users.Values.FirstOrDefault(u =>
        string.Equals(u.Username, account, StringComparison.OrdinalIgnoreCase) || u.Phone == account);

    public string IssueToken(long userId)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        Tokens[token] = userId;
        return token;
    }

    /// <summary>Stands in for the SMS gateway: the code is printed instead of sent.</summary>
    public void IssueSms(string purpose, string phone)
    {
        var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
        SmsCodes[$"{purpose}:{phone}"] = new SmsCode(code, DateTimeOffset.UtcNow.AddMinutes(5));
        Console.WriteLine($"[sms] {purpose} {phone}: {code}");
    }

    public bool TakeSms(string purpose, string phone, string? code)
    {
        var key = $"{purpose}:{phone}";
        if (!SmsCodes.TryGetValue(key, out var sms) || sms.Code != code || sms.ExpiresAt < DateTimeOffset.UtcNow) return false;
        SmsCodes.Remove(key);
        return true;
    }

    public static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
}

public sealed class User
{
    public long UserId { get; init; }
    public string Username { get; init; } = "";
    public string Phone { get; init; } = "";
    public string Email { get; init; } = "";
    public string Nickname { get; set; } = "";
    public string Avatar { get; set; } = "";
    public string PasswordHash { get; set; } = "";
    public bool AllowPhoneSearch { get; set; } = true;
    public bool AllowIdSearch { get; set; } = true;

    public object ToInfo() => new { userId = UserId, username = Username, nickname = Nickname, avatar = Avatar };
}

public sealed record SmsCode(string Code, DateTimeOffset ExpiresAt);

public sealed class QrLogin
{
    public string QrId { get; init; } = "";
    public DateTimeOffset ExpiresAt { get; set; }
    public string Status { get; set; } = "waiting";
    public long UserId { get; set; }
    public string? Token { get; set; }
    public bool Prepared { get; set; }

    /// <summary>A code not yet confirmed or rejected expires at ExpiresAt.</summary>
    public string CurrentStatus => Status is "waiting" or "scanned" && DateTimeOffset.UtcNow >= ExpiresAt ? "expired" : Status;
}
