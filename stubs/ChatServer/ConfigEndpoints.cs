namespace ChatServer;

/// <summary>
/// Chat server stand-in: endpoint discovery. The configuration names the address the request
/// reached, so the client keeps talking to this server.
/// </summary>
public static class ConfigEndpoints
{
    public static void MapConfigEndpoints(this WebApplication app)
    {
        app.MapGet("/api/client-config", (HttpRequest request, string? platform) => Api.Ok(new
        {
            baseUrl = $"{request.Scheme}://{request.Host}",
            refreshAfterSeconds = 300,
            sourcePlatform = platform ?? "windows",
            version = "1"
        }));
    }
}
