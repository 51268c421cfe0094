namespace ChatServer;

/// <summary>
/// Chat server stand-in: the signed-in user's own account (profile, password, privacy, deletion).
/// </summary>
public static class UserEndpoints
{
    public sealed record NicknameRequest(string? Nickname);
    public sealed record AvatarRequest(string? Avatar);
    public sealed record PasswordRequest(string? OldPassword, string? NewPassword);
    public sealed record PrivacyRequest(bool AllowPhoneSearch, bool AllowIdSearch);

    public static void MapUserEndpoints(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();

        app.MapGet("/api/users/me", (HttpContext c) => state.Authorized(c, user => Api.Ok(user.ToInfo())));

        app.MapPut("/api/users/me/nickname", (NicknameRequest r, HttpContext c) => state.Authorized(c, user =>
        {
            if (string.IsNullOrWhiteSpace(r.Nickname)) return Api.Fail(400, "昵称不能为空");
            user.Nickname = r.Nickname.Trim();
            return Api.Ok();
        }));

        app.MapPut("/api/users/me/avatar", (AvatarRequest r, HttpContext c) => state.Authorized(c, user =>
        {
            if (!Uri.TryCreate(r.Avatar, UriKind.Absolute, out _)) return Api.Fail(400, "头像地址无效");
            user.Avatar = r.Avatar!;
            return Api.Ok();
        }));

        app.MapPut("/api/users/me/password", (PasswordRequest r, HttpContext c) => state.Authorized(c, user =>
        {
            if (user.PasswordHash != ServerState.Hash(r.OldPassword ?? "")) return Api.Fail(400, "原密码错误");
            if ((r.NewPassword ?? "").Length < 6) return Api.Fail(400, "密码至少 6 位");
            user.PasswordHash = ServerState.Hash(r.NewPassword!);
            return Api.Ok();
        }));

        app.MapGet("/api/users/me/privacy", (HttpContext c) => state.Authorized(c, user =>
            Api.Ok(new { allowPhoneSearch = user.AllowPhoneSearch, allowIdSearch = user.AllowIdSearch })));

        app.MapPut("/api/users/me/privacy", (PrivacyRequest r, HttpContext c) => state.Authorized(c, user =>
        {
            user.AllowPhoneSearch = r.AllowPhoneSearch;
            user.AllowIdSearch = r.AllowIdSearch;
            return Api.Ok();
        }));

        // Deleting the account also ends every session it had.
        app.MapDelete("/api/users/me", (HttpContext c) => state.Authorized(c, user =>
        {
            state.Users.Remove(user.UserId);
            foreach (var token in state.Tokens.Where(t => t.Value == user.UserId).Select(t => t.Key).ToList()) state.Tokens.Remove(token);
            return Api.Ok();
        }));
    }
}
