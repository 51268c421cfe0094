namespace DraviNia.Models;

/// <summary>
/// A user's card as the signed-in user sees it (GET users/{id}): IsFriend and Remark are this
/// user's side of the friendship, IsBlocked whether this user has blacklisted them.
/// </summary>
public sealed class UserDetailResult
{
    public long UserId { get; set; }
    public string? Username { get; set; }
    public string? Nickname { get; set; }
    public string? Avatar { get; set; }
    public bool IsFriend { get; set; }
    public bool IsBlocked { get; set; }
    public string? Remark { get; set; }
}
