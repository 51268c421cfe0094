/*
 * Tests run the shell view model against a shared chat server fixture. A session saved in a
 * TokenStore starts the shell, which takes the user from the server and writes it back to the
 * store. Logout clears the store. Disposing the shell signs out its detached chat windows. A token
 * removed on the server raises SessionExpired with a notice.
 */
using DraviNia.Services;
using DraviNia.ViewModels;
using Xunit;

namespace DraviNia.Tests;

/// <summary>The start: a signed-in session opens the shell as MainWindow builds it; logout and a refused token end it.</summary>
[Collection("server")]
public sealed class StartTests(ChatServerFixture server)
{

    [Fact]
    public async Task SavedSessionOpensTheShellWithTheServersUserAndLogoutClearsIt()
    {
        // The login page's register dialog signs in; MainWindow keeps the session for later starts.
        var session = await server.RegisterAsync("s" + Guid.NewGuid().ToString("N")[..10], ChatServerFixture.NewPhone());
        var tokens = new TokenStore();
        await tokens.SaveAsync(session.Token, session.User);
        // Renaming after the save makes the stored user stale, so the later asserts show that
        // StartAsync fetches the user from the server.
        await server.NewApi(session.Token).UpdateNicknameAsync("新昵称", CancellationToken.None);

        var saved = await tokens.LoadAsync();
        using var shell = server.NewShell(saved!, tokens: tokens);
        var loggedOut = false;
        shell.LogoutRequested += (_, _) => loggedOut = true;
        await shell.StartAsync();
        Assert.Equal("新昵称", shell.CurrentUserName);
        Assert.Equal("新昵称", (await tokens.LoadAsync())!.User.Nickname);

        await shell.LogoutAsync();
        Assert.True(loggedOut);
        Assert.Null(await tokens.LoadAsync());
    }

    [Fact]
    public async Task LeavingTheShellSignsOutItsDetachedChatWindows()
    {
        using var shell = await server.StartShellAsync(await server.NewUserAsync());
        using var detached = shell.CreateDetachedChatViewModel();
        var closed = false;
        detached.LogoutRequested += (_, _) => closed = true;
        await detached.StartAsync();

        // Disposing alone, without LogoutAsync, must raise the detached view model's
        // LogoutRequested.
        shell.Dispose();
        Assert.True(closed);
    }

    [Fact]
    public async Task ATokenTheServerRefusesEndsTheSessionWithANotice()
    {
        var session = await server.RegisterAsync("s" + Guid.NewGuid().ToString("N")[..10], ChatServerFixture.NewPhone());
        // The token is removed under the state's Gate lock, so the server refuses it the way it
        // would refuse a lapsed session.
        lock (server.State.Gate) server.State.Tokens.Remove(session.Token);
        using var shell = server.NewShell(session);
        string? notice = null;
        shell.SessionExpired += (_, text) => notice = text;

        await shell.StartAsync();
        Assert.Equal("登录已失效，请重新登录", notice);
    }
}
