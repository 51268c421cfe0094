/*
 * Mentioned user and display name; a negative UserId sets IsAll.
 */
namespace DraviNia.Models;

public sealed record MessageMention(long UserId, string DisplayName)
{
    public bool IsAll => UserId < 0;
}
