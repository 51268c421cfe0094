namespace ChatServer;

/// <summary>
/// Chat server stand-in: builds the in-memory app. Each feature maps its routes in its own
/// *Endpoints.cs file; add one line below for a new one.
/// </summary>
public static class ChatServerHost
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSingleton(sp => new ServerState(sp.GetRequiredService<IConfiguration>()));
        var app = builder.Build();
        app.MapConfigEndpoints();
        app.MapAuthEndpoints();
        app.MapUserEndpoints();
        app.MapUploadEndpoints();
        app.MapStickerEndpoints();
        app.MapRealtimeEndpoints();
        app.MapAppEndpoints();
        app.MapNoticeEndpoints();
        app.MapChatEndpoints();
        app.MapContactEndpoints();
        app.MapGroupEndpoints();
        app.MapRtcEndpoints();
        return app;
    }
}

/// <summary>Replies in the client's envelope {code, message, data}; code 200 means success.</summary>
public static class Api
{
    public static IResult Ok(object? data = null) => Results.Json(new { code = 200, message = "ok", data });

    public static IResult Fail(int code, string message) => Results.Json(new { code, message, data = (object?)null }, statusCode: code);

    public static IResult Unauthorized() => Fail(401, "登录已失效，请重新登录");
}
