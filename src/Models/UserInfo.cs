namespace DraviNia.Models;

/// <summary>
/// A user as the server returns it. Nickname and Avatar are replaced locally after the server
/// accepted a change.
/// </summary>
public sealed class UserInfo
{
    public long UserId { get; set; }
    public string? Username { get; set; }
    public string? Nickname { get; set; }
    public string? Avatar { get; set; }

    /// <summary>Nickname first, then username, then "用户 {UserId}".</summary>
    public string DisplayName => !string.IsNullOrWhiteSpace(Nickname) ? Nickname
        : !string.IsNullOrWhiteSpace(Username) ? Username : $"用户 {UserId}";
}
