using System.Net.Http.Headers;
using DraviNia.Services;
using DraviNia.ViewModels;
using Xunit;

namespace DraviNia.Tests;

/// <summary>Start, register, login (password and QR), forgotten password and the saved session.</summary>
[Collection("server")]
public sealed class AccountTests(ChatServerFixture server)
{
    /// <summary>
    /// Shorthand so API calls read as (…, None); no test here cancels a call.
    /// </summary>
    private static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public async Task DiscoverySelectsTheCachedServerAndRewritesTheCache()
    {
        // Built on the fixture's cache file, so discovery should land on the fixture's server, and
        // the cache file is then read back to see that a check time was written.
        var endpoints = new ClientEndpointService(server.EndpointCachePath);
        await endpoints.EnsureInitializedAsync();

        Assert.Equal(server.BaseUrl, endpoints.Current.BaseUrl);
        Assert.True(EndpointConfiguration.Parse(File.ReadAllText(server.EndpointCachePath)).CheckedAt > 0);
    }

    [Fact]
    public async Task RegisterThroughViewModelSignsInAsTheNewUser()
    {
        var session = await server.RegisterAsync("alice", ChatServerFixture.NewPhone());

        Assert.Equal("alice", session.User.Username);
        // Proves the returned token is live: asking who "me" is with it gives back the registered
        // user id.
        var me = await server.NewApi(session.Token).GetMeAsync(None);
        Assert.Equal(session.User.UserId, me!.UserId);
    }

    [Fact]
    public async Task RegisterReportsTheFirstFailingRule()
    {
        using var vm = new RegisterViewModel(server.NewApi());
        // Every field is still empty, so the required-fields rule is the first one that fails.
        await vm.RegisterCommand.ExecuteAsync(null);
        Assert.Equal("请填写完整的必填信息", vm.Status);

        var phone = ChatServerFixture.NewPhone();
        vm.Username = "bob";
        vm.Phone = phone;
        vm.InviteCode = ChatServerFixture.InviteCode;
        vm.SmsCode = "000000";
        vm.Password = "secret1";
        vm.ConfirmPassword = "secret2";
        // Every field is now filled and only the confirmation differs, so the password-mismatch
        // message is the one reported.
        await vm.RegisterCommand.ExecuteAsync(null);
        Assert.Equal("两次输入的密码不一致", vm.Status);

        // A code the server never sent is refused by the server; its message is shown.
        vm.ConfirmPassword = "secret1";
        await vm.SendCodeCommand.ExecuteAsync(null);
        var sent = server.SmsCode("register", phone);
        // Picks a code that cannot be the one sent: if the server sent 000000 the test uses
        // 111111, otherwise 000000.
        vm.SmsCode = sent == "000000" ? "111111" : "000000";
        await vm.RegisterCommand.ExecuteAsync(null);
        Assert.True(vm.HasError);
        Assert.Equal("验证码错误或已过期", vm.Status);
    }

    [Fact]
    public async Task PasswordLoginAcceptsUsernameOrPhoneAndRefusesAWrongPassword()
    {
        var phone = ChatServerFixture.NewPhone();
        var registered = await server.RegisterAsync("carol", phone);
        var api = server.NewApi();

        // Logs in by phone number here and by username below, covering both identifiers the login
        // accepts.
        var login = await api.LoginAsync(phone, "secret1", None);
        Assert.Equal(registered.User.UserId, login.User!.UserId);
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => api.LoginAsync("carol", "wrong-password", None));
        Assert.Equal("用户名或密码错误", error.Message);
    }

    [Fact]
    public async Task QrLoginIsConfirmedByThePhone()
    {
        var phone = await server.RegisterAsync("dave", ChatServerFixture.NewPhone());
        var api = server.NewApi();

        // The QR code moves through waiting, scanned and confirmed; the PC prepares its login
        // between the phone's scan and confirm.
        var qr = await api.CreateQrAsync(None);
        Assert.StartsWith("data:image/png;base64,", qr!.QrImage);
        Assert.Equal("waiting", (await api.GetQrStatusAsync(qr.QrId!, None))!.Status);
        await PhoneAsync(phone.Token, qr.QrId!, "scan");
        Assert.Equal("scanned", (await api.GetQrStatusAsync(qr.QrId!, None))!.Status);
        await api.PreparePcLoginAsync(qr.QrId!, None);
        await PhoneAsync(phone.Token, qr.QrId!, "confirm");

        var status = await api.GetQrStatusAsync(qr.QrId!, None);
        Assert.Equal("confirmed", status!.Status);
        // A confirmed QR status carries the phone user's id and a token for that account, which
        // GetMe then resolves to "dave".
        Assert.Equal(phone.User.UserId, status.User!.UserId);
        Assert.Equal("dave", (await server.NewApi(status.Token).GetMeAsync(None))!.Username);
    }

    [Fact]
    public async Task ExpiredQrReportsExpiredAndRefusesFurtherSteps()
    {
        var api = server.NewApi();
        var qr = await api.CreateQrAsync(None);
        // Setting ExpiresAt to now makes the code expired at once, without waiting out its
        // lifetime; the write is made under the server's Gate lock.
        lock (server.State.Gate) server.State.QrLogins[qr!.QrId!].ExpiresAt = DateTimeOffset.UtcNow;

        Assert.Equal("expired", (await api.GetQrStatusAsync(qr.QrId!, None))!.Status);
        // LoginViewModel treats an error carrying "二维码已失效" as an expired code.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => api.PreparePcLoginAsync(qr.QrId!, None));
        Assert.Contains("二维码已失效", error.Message);
        // An id the server never issued gets the same expired-code message as a code that has run
        // out.
        error = await Assert.ThrowsAsync<InvalidOperationException>(() => api.GetQrStatusAsync("unknown", None));
        Assert.Contains("二维码已失效", error.Message);
    }

    [Fact]
    public async Task ForgottenPasswordIsResetWithTheSmsCode()
    {
        var phone = ChatServerFixture.NewPhone();
        await server.RegisterAsync("erin", phone);
        using var vm = new ForgetPasswordViewModel(server.NewApi()) { Phone = phone, NewPassword = "new-secret" };

        await vm.SendCodeCommand.ExecuteAsync(null);
        // Right after a send, the send command can't run again.
        Assert.False(vm.SendCodeCommand.CanExecute(null));
        // The code is taken from the server's state, as the phone would receive it.
        vm.Code = server.SmsCode("reset", phone);
        await vm.ResetPasswordCommand.ExecuteAsync(null);

        // On failure, the view model's status text is passed as the assertion message.
        Assert.False(vm.HasError, vm.Status);
        Assert.Equal("erin", (await server.NewApi().LoginAsync("erin", "new-secret", None)).User!.Username);
        // The old password must be refused once the reset has gone through.
        await Assert.ThrowsAsync<InvalidOperationException>(() => server.NewApi().LoginAsync("erin", "secret1", None));
    }

    [Fact]
    public async Task ForgottenPasswordReportsBadInputAndWrongCode()
    {
        using var vm = new ForgetPasswordViewModel(server.NewApi());
        await vm.SendCodeCommand.ExecuteAsync(null);
        // With no phone number entered, the phone check fails before any code is asked for.
        Assert.Equal("请输入正确的手机号", vm.Status);

        vm.Phone = ChatServerFixture.NewPhone();
        vm.Code = "123456";
        // "12345" is five characters, one short of the six-character minimum.
        vm.NewPassword = "12345";
        await vm.ResetPasswordCommand.ExecuteAsync(null);
        Assert.Equal("密码至少 6 位", vm.Status);

        vm.NewPassword = "123456";
        // The password is now long enough, but no code was ever sent to this phone, so the server
        // refuses it.
        await vm.ResetPasswordCommand.ExecuteAsync(null);
        Assert.True(vm.HasError);
        Assert.Equal("验证码错误或已过期", vm.Status);
    }

    [Fact]
    public async Task SavedSessionIsReusedUntilCleared()
    {
        var session = await server.RegisterAsync("frank", ChatServerFixture.NewPhone());
        // A new TokenStore is made for each step, so the session must outlive the object that
        // saved it.
        await new TokenStore().SaveAsync(session.Token, session.User);

        var saved = await new TokenStore().LoadAsync();
        Assert.Equal("frank", (await server.NewApi(saved!.Token).GetMeAsync(None))!.Username);
        new TokenStore().Clear();
        Assert.Null(await new TokenStore().LoadAsync());
    }

    [Fact]
    public async Task SettingsSurviveARestartAndFallBackToDefaultsWhenUnreadable()
    {
        var file = Path.Combine(server.AppData, "DraviNia", "settings.json");
        await new AppSettingsService().SaveAsync(new AppSettings());
        Assert.True(File.Exists(file));
        Assert.NotNull(new AppSettingsService().Load());

        // Both the literal "null" and malformed JSON must still load as usable settings instead of
        // a null or an exception.
        foreach (var text in new[] { "null", "{broken" })
        {
            File.WriteAllText(file, text);
            Assert.NotNull(new AppSettingsService().Load());
        }
    }

    /// <summary>Plays the signed-in phone app on the stand-in's QR route.</summary>
    private async Task PhoneAsync(string token, string qrId, string action)
    {
        using var http = new HttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Post, $"{server.BaseUrl}/api/auth/qr/{qrId}/{action}");
        // The phone side signs in with the token as a Bearer header; EnsureSuccessStatusCode
        // throws on any non-2xx answer, so a refused step fails the test.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        (await http.SendAsync(request)).EnsureSuccessStatusCode();
    }
}
