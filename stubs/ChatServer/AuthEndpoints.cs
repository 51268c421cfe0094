/*
 * Maps the account routes onto the shared ServerState. The SMS, registration, login and
 * password-reset handlers, the QR poll and the QR prepare handler do all their checks and writes
 * inside a lock on state.Gate. Each SMS flow issues its code under its own purpose key ("register"
 * or "reset") and passes the same key and phone to TakeSms. A QR login moves from waiting to
 * scanned, which records the scanning user, and then to confirmed with a fresh token only when
 * that same user confirms. Reject works from waiting or scanned, and the poll hands out token and
 * user only once the login is confirmed.
 */
using System.Text.RegularExpressions;
using QRCoder;

namespace ChatServer;

/// <summary>
/// Chat server stand-in: registration with an SMS code (printed, not sent), password login, QR
/// login with routes that play the phone app (scan, confirm, reject), and password reset.
/// </summary>
public static class AuthEndpoints
{
    public sealed record SmsRequest(string? Phone, string? InviteCode);
    public sealed record RegisterRequest(string? Username, string? Password, string? Phone, string? SmsCode,
        string? InviteCode, string? Email, string? Nickname);
    public sealed record LoginRequest(string? Username, string? Password);
    public sealed record ResetRequest(string? Phone, string? Code, string? NewPassword);

    private static bool IsPhone(string? phone) => phone is not null && Regex.IsMatch(phone, @"^1[3-9]\d{9}$");

    public static void MapAuthEndpoints(this WebApplication app)
    {
        var state = app.Services.GetRequiredService<ServerState>();

        app.MapPost("/api/auth/sms/register", (SmsRequest r) =>
        {
            lock (state.Gate)
            {
                if (!IsPhone(r.Phone)) return Api.Fail(400, "手机号格式不正确");
                if (!state.InviteCodes.Contains(r.InviteCode ?? "")) return Api.Fail(400, "邀请码无效");
                if (state.FindUser(r.Phone!) is not null) return Api.Fail(409, "该手机号已注册");
                state.IssueSms("register", r.Phone!);
                return Api.Ok();
            }
        });

        app.MapPost("/api/auth/register", (RegisterRequest r) =>
        {
            lock (state.Gate)
            {
                if (string.IsNullOrWhiteSpace(r.Username) || !IsPhone(r.Phone)) return Api.Fail(400, "请填写完整的必填信息");
                if ((r.Password ?? "").Length < 6) return Api.Fail(400, "密码至少 6 位");
                if (!state.InviteCodes.Contains(r.InviteCode ?? "")) return Api.Fail(400, "邀请码无效");
                if (state.FindUser(r.Username) is not null || state.FindUser(r.Phone!) is not null)
                    return Api.Fail(409, "用户名或手机号已被注册");
                if (!state.TakeSms("register", r.Phone!, r.SmsCode)) return Api.Fail(400, "验证码错误或已过期");
                return Api.Ok(state.AddUser(r.Username, r.Password!, r.Phone!, r.Email, r.Nickname).ToInfo());
            }
        });

        app.MapPost("/api/auth/login", (LoginRequest r) =>
        {
            lock (state.Gate)
            {
                var user = state.FindUser(r.Username ?? "");
                if (user is null || user.PasswordHash != ServerState.Hash(r.Password ?? "")) return Api.Fail(400, "用户名或密码错误");
                return Api.Ok(new { token = state.IssueToken(user.UserId), user = user.ToInfo() });
            }
        });

        app.MapPost("/api/auth/sms/reset-password", (SmsRequest r) =>
        {
            lock (state.Gate)
            {
                if (!IsPhone(r.Phone)) return Api.Fail(400, "手机号格式不正确");
                if (state.FindUser(r.Phone!) is null) return Api.Fail(404, "该手机号未注册");
                state.IssueSms("reset", r.Phone!);
                return Api.Ok();
            }
        });

        app.MapPost("/api/auth/reset-password", (ResetRequest r) =>
        {
            lock (state.Gate)
            {
                if ((r.NewPassword ?? "").Length < 6) return Api.Fail(400, "密码至少 6 位");
                var user = IsPhone(r.Phone) ? state.FindUser(r.Phone!) : null;
                if (user is null || !state.TakeSms("reset", r.Phone!, r.Code)) return Api.Fail(400, "验证码错误或已过期");
                user.PasswordHash = ServerState.Hash(r.NewPassword!);
                return Api.Ok();
            }
        });

        app.MapPost("/api/auth/qr", () =>
        {
            var qrId = Guid.NewGuid().ToString("N");
            var png = PngByteQRCodeHelper.GetQRCode($"dravinia://qr-login/{qrId}", QRCodeGenerator.ECCLevel.M, 8);
            lock (state.Gate) state.QrLogins[qrId] = new QrLogin { QrId = qrId, ExpiresAt = DateTimeOffset.UtcNow + state.QrLifetime };
            return Api.Ok(new { qrId, qrImage = "data:image/png;base64," + Convert.ToBase64String(png) });
        });

        app.MapGet("/api/auth/qr/{qrId}", (string qrId) =>
        {
            lock (state.Gate)
            {
                if (!state.QrLogins.TryGetValue(qrId, out var qr)) return Api.Fail(404, "二维码已失效");
                var confirmed = qr.CurrentStatus == "confirmed";
                return Api.Ok(new
                {
                    status = qr.CurrentStatus,
                    token = confirmed ? qr.Token : null,
                    user = confirmed && state.Users.TryGetValue(qr.UserId, out var user) ? user.ToInfo() : null
                });
            }
        });

        // The desktop announces itself once the code is scanned, so the phone can show what it is
        // about to sign in.
        app.MapPost("/api/auth/qr/{qrId}/prepare", (string qrId) =>
        {
            lock (state.Gate)
            {
                if (!state.QrLogins.TryGetValue(qrId, out var qr) || qr.CurrentStatus == "expired") return Api.Fail(410, "二维码已失效");
                if (qr.CurrentStatus != "scanned") return Api.Fail(409, "二维码尚未被扫描");
                qr.Prepared = true;
                return Api.Ok();
            }
        });

        // Stand-in for the signed-in phone app: action is scan, confirm or reject.
        app.MapPost("/api/auth/qr/{qrId}/{action}", (string qrId, string action, HttpContext context) =>
            state.Authorized(context, user =>
            {
                if (!state.QrLogins.TryGetValue(qrId, out var qr) || qr.CurrentStatus == "expired") return Api.Fail(410, "二维码已失效");
                switch (action, qr.CurrentStatus)
                {
                    case ("scan", "waiting"):
                        qr.Status = "scanned";
                        qr.UserId = user.UserId;
                        return Api.Ok();
                    case ("confirm", "scanned") when qr.UserId == user.UserId:
                        qr.Status = "confirmed";
                        qr.Token = state.IssueToken(user.UserId);
                        return Api.Ok();
                    case ("reject", "waiting" or "scanned"):
                        qr.Status = "rejected";
                        return Api.Ok();
                    default:
                        return Api.Fail(409, "二维码状态不允许此操作");
                }
            }));
    }
}
