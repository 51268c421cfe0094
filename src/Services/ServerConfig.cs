namespace DraviNia.Services;

/// <summary>
/// Host that server-relative attachment paths ("/...") are resolved against; no trailing slash.
/// </summary>
public static class ServerConfig
{
    public static string ApiHost { get; set; } = string.Empty;
}
