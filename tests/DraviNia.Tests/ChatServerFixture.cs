using ChatServer;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.ViewModels;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DraviNia.Tests;

/// <summary>
/// Hosts the chat server stand-in on a free 127.0.0.1 port and points the app at it the way the
/// README describes: %AppData% (XDG_CONFIG_HOME here) holds DraviNia/endpoint.json naming the
/// server, which ClientEndpointService reads after the fixed config host fails.
/// </summary>
public sealed class ChatServerFixture : IAsyncLifetime
{
    public const string InviteCode = "DRAVINIA";
    private static int _phoneSeed = 10000000;
    private WebApplication _app = null!;

    public string AppData { get; } = Directory.CreateTempSubdirectory("dravinia-tests").FullName;
    public string BaseUrl { get; private set; } = "";
    public string EndpointCachePath => Path.Combine(AppData, "DraviNia", "endpoint.json");
    public ServerState State => _app.Services.GetRequiredService<ServerState>();

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        _app = ChatServerHost.Create(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning", "--InviteCode", InviteCode]);
        await _app.StartAsync();
        BaseUrl = _app.Urls.Single();
        // The OSS SDK stand-in sends uploads to the server's object store; %LocalAppData% (media caches) goes to AppData.
        Environment.SetEnvironmentVariable("OSS_ENDPOINT", BaseUrl + "/oss");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", AppData);
        Directory.CreateDirectory(Path.GetDirectoryName(EndpointCachePath)!);
        File.WriteAllText(EndpointCachePath, $$$"""{"code":200,"message":"ok","data":{"baseUrl":"{{{BaseUrl}}}"}}""");
    }

    public async Task DisposeAsync()
    {
        await _app.DisposeAsync();
        Directory.Delete(AppData, true);
    }

    public PelnorioApiClient NewApi(string? token = null) =>
        new(new ClientEndpointService(EndpointCachePath), new Uri("https://config.example")) { Token = token };

    public static string NewPhone() => "139" + Interlocked.Increment(ref _phoneSeed);

    /// <summary>A newly registered user with a unique name.</summary>
    public Task<AuthenticatedSession> NewUserAsync() =>
        RegisterAsync("u" + Guid.NewGuid().ToString("N")[..10], NewPhone());

    /// <summary>The composition MainWindow uses after a login, without a window (work runs inline).</summary>
    public ShellViewModel NewShell(AuthenticatedSession session, string? endpointCache = null, TokenStore? tokens = null) =>
        new(session, NewApi(), new ClientEndpointService(endpointCache ?? EndpointCachePath), tokens ?? new TokenStore(), new UiDispatcher(null));

    /// <summary>A started shell whose realtime socket is connected.</summary>
    public async Task<ShellViewModel> StartShellAsync(AuthenticatedSession session)
    {
        var shell = NewShell(session);
        await shell.StartAsync();
        await Until(() => shell.IsConnected);
        return shell;
    }

    /// <summary>Waits up to 5 s for the condition, then asserts it.</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++) await Task.Delay(25);
        Assert.True(condition());
    }

    /// <summary>Reads the code the server "sent", as the user would read the SMS.</summary>
    public string SmsCode(string purpose, string phone)
    {
        lock (State.Gate) return State.SmsCodes[$"{purpose}:{phone}"].Code;
    }

    /// <summary>Registers through RegisterViewModel (SMS code included) and returns its session.</summary>
    public async Task<AuthenticatedSession> RegisterAsync(string username, string phone, string password = "secret1")
    {
        using var vm = new RegisterViewModel(NewApi())
        {
            Username = username, Phone = phone, InviteCode = InviteCode, Password = password, ConfirmPassword = password
        };
        AuthenticatedSession? session = null;
        vm.RegisterSucceeded += (_, s) => session = s;
        await vm.SendCodeCommand.ExecuteAsync(null);
        vm.SmsCode = SmsCode("register", phone);
        await vm.RegisterCommand.ExecuteAsync(null);
        return session ?? throw new InvalidOperationException(vm.Status);
    }
}

[CollectionDefinition("server")]
public sealed class ServerCollection : ICollectionFixture<ChatServerFixture>;
