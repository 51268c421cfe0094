/*
 * Holds the one HttpClient behind every call of the chat server client and the SendAsync method
 * the endpoint methods go through. Each request carries the caller's cancellation token in its
 * options for DynamicEndpointHandler, a Bearer header once Token is set, and a JSON body when one
 * is given. SendAsync reads the {code, message, data} envelope and returns data only when both the
 * HTTP status and the code say success. Otherwise it throws InvalidOperationException with the
 * server's message, or a fixed message for expired login or other statuses.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using DraviNia.Models;

namespace DraviNia.Services;

/// <summary>
/// HTTP client of the chat server. Paths are relative to {initialBase}/api/, which
/// DynamicEndpointHandler moves onto the line ClientEndpointService selected. Replies use the
/// envelope {code, message, data}; a failure throws InvalidOperationException carrying the
/// server's message, which callers show as it is.
/// </summary>
public sealed partial class PelnorioApiClient
{
    /// <summary>
    /// Web defaults write camelCase names and read case-insensitively, so new { phone } goes out as
    /// "phone" and a reply field "code" fills Code.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _http;

    public PelnorioApiClient(ClientEndpointService endpoints, Uri initialBase)
    {
        // Redirects are not followed: a 3xx reply reaches SendAsync, fails IsSuccessStatusCode and
        // throws.
        _http = new HttpClient(new DynamicEndpointHandler(endpoints, initialBase, new HttpClientHandler { AllowAutoRedirect = false }))
        {
            // The leading slash puts api at the root of the host, and the trailing slash keeps it
            // when relative paths are joined: "auth/login" resolves to {host}/api/auth/login.
            BaseAddress = new Uri(initialBase, "/api/")
        };
    }

    /// <summary>Bearer token of the signed-in session; whoever holds the session sets it.</summary>
    public string? Token { get; set; }

    // ---------------- 注册 / 登录 / 找回密码 ----------------

    public Task SendRegisterSmsCodeAsync(string phone, string inviteCode, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Post, "auth/sms/register", new { phone, inviteCode }, token);

    /// <summary>
    /// All seven fields go out in one body.
    /// </summary>
    public Task RegisterAsync(string username, string password, string phone, string smsCode, string inviteCode,
        string email, string nickname, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Post, "auth/register",
            new { username, password, phone, smsCode, inviteCode, email, nickname }, token);

    /// <summary>
    /// A successful reply without data gives an empty LoginResult rather than null.
    /// </summary>
    public async Task<LoginResult> LoginAsync(string username, string password, CancellationToken token) =>
        await SendAsync<LoginResult>(HttpMethod.Post, "auth/login", new { username, password }, token).ConfigureAwait(false)
        ?? new LoginResult();

    public Task SendResetPasswordSmsCodeAsync(string phone, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Post, "auth/sms/reset-password", new { phone }, token);

    public Task ResetPasswordAsync(string phone, string code, string newPassword, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Post, "auth/reset-password", new { phone, code, newPassword }, token);

    public Task<QrLoginResult?> CreateQrAsync(CancellationToken token) =>
        SendAsync<QrLoginResult>(HttpMethod.Post, "auth/qr", null, token);

    public Task<QrStatusResult?> GetQrStatusAsync(string qrId, CancellationToken token) =>
        SendAsync<QrStatusResult>(HttpMethod.Get, $"auth/qr/{Uri.EscapeDataString(qrId)}", null, token);

    /// <summary>
    /// qrId is escaped before it is placed in the path, as in GetQrStatusAsync.
    /// </summary>
    public Task PreparePcLoginAsync(string qrId, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"auth/qr/{Uri.EscapeDataString(qrId)}/prepare", null, token);

    // ---------------- 当前账号 ----------------

    public Task<UserInfo?> GetMeAsync(CancellationToken token) =>
        SendAsync<UserInfo>(HttpMethod.Get, "users/me", null, token);

    public Task UpdateNicknameAsync(string nickname, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Put, "users/me/nickname", new { nickname }, token);

    /// <summary>
    /// The body field is named avatar, not avatarUrl.
    /// </summary>
    public Task UpdateAvatarAsync(string avatarUrl, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Put, "users/me/avatar", new { avatar = avatarUrl }, token);

    public Task ChangePasswordAsync(string oldPassword, string newPassword, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Put, "users/me/password", new { oldPassword, newPassword }, token);

    public Task DeleteAccountAsync(CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Delete, "users/me", null, token);

    /// <summary>
    /// Unlike most single-object calls, a reply without data throws instead of returning null.
    /// </summary>
    public async Task<PrivacySettingsResult> GetPrivacySettingsAsync(CancellationToken token) =>
        await SendAsync<PrivacySettingsResult>(HttpMethod.Get, "users/me/privacy", null, token).ConfigureAwait(false)
        ?? throw new InvalidOperationException("服务端没有返回隐私设置");

    /// <summary>Both flags are always sent together.</summary>
    public Task UpdatePrivacySettingsAsync(bool allowPhoneSearch, bool allowIdSearch, CancellationToken token) =>
        SendAsync<JsonElement>(HttpMethod.Put, "users/me/privacy", new { allowPhoneSearch, allowIdSearch }, token);

    // ---------------- 群 / 通话 ----------------

    public async Task<List<GroupMemberItem>> GetGroupMembersAsync(long groupId, CancellationToken token) =>
        await SendAsync<List<GroupMemberItem>>(HttpMethod.Get, $"groups/{groupId}/members", null, token).ConfigureAwait(false)
        ?? new List<GroupMemberItem>();

    /// <summary>
    /// Channel, own uid and peer uid are posted together; null when no data comes back.
    /// </summary>
    public Task<RtcTokenResult?> GetRtcTokenAsync(string channelId, long uid, long peerUid, CancellationToken token) =>
        SendAsync<RtcTokenResult>(HttpMethod.Post, "rtc/token", new { channelId, uid, peerUid }, token);

    private async Task<T?> SendAsync<T>(HttpMethod method, string path, object? body, CancellationToken token)
    {
        using var request = new HttpRequestMessage(method, path);
        // The caller's token is passed to DynamicEndpointHandler through the request options under
        // its CallerToken key.
        request.Options.Set(DynamicEndpointHandler.CallerToken, token);
        // Without a Token no header is sent, so login and registration work before sign-in.
        if (!string.IsNullOrWhiteSpace(Token)) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
        // With no body the request has no content; null members of a body are written as JSON
        // null, not left out.
        if (body is not null) request.Content = JsonContent.Create(body, options: JsonOptions);
        // Error statuses do not throw here; network failures and cancellation propagate from
        // SendAsync unchanged.
        using var response = await _http.SendAsync(request, token).ConfigureAwait(false);
        ApiResponse<T>? result = null;
        // A body that is not JSON, or is empty, leaves result null: a 401 then throws the
        // login-expired text, and a 500 with an envelope throws the envelope's message.
        try { result = await response.Content.ReadFromJsonAsync<ApiResponse<T>>(JsonOptions, token).ConfigureAwait(false); }
        catch (JsonException) { /* not an envelope; reported below */ }
        // Success needs both an HTTP success status and envelope code 200, as in OssUploadApi.
        if (!response.IsSuccessStatusCode || result?.Code != 200)
            throw new InvalidOperationException(result?.Message ?? (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden
                ? "登录已失效，请重新登录"
                : $"服务器暂时无法处理请求（{(int)response.StatusCode}）"));
        // Reaching here means Code was 200, so result is not null; Data may still be null, which
        // callers turn into an empty list or null.
        return result.Data;
    }

    /// <summary>
    /// The reply envelope shared by every endpoint.
    /// </summary>
    private sealed class ApiResponse<T>
    {
        /// <summary>
        /// 200 is the only code treated as success.
        /// </summary>
        public int Code { get; set; }
        public string? Message { get; set; }
        /// <summary>
        /// Null when the reply has no data field.
        /// </summary>
        public T? Data { get; set; }
    }
}
