/*
 * Pairs a session token with the signed-in user's information.
 */
namespace DraviNia.Models;

public sealed record AuthenticatedSession(string Token, UserInfo User);
