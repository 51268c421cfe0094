namespace DraviNia.Models;

// Payloads (the envelope's data) that PelnorioApiClient returns; JSON keys are the camelCase
// property names.

public sealed class LoginResult
{
    public string? Token { get; set; }
    public UserInfo? User { get; set; }
}

/// <summary>QrImage is a PNG as base64 or as a data: URL.</summary>
public sealed class QrLoginResult
{
    public string? QrId { get; set; }
    public string? QrImage { get; set; }
}

/// <summary>Status is waiting, scanned, confirmed, rejected or expired; Token and User come with confirmed.</summary>
public sealed class QrStatusResult
{
    public string? Status { get; set; }
    public string? Token { get; set; }
    public UserInfo? User { get; set; }
}

public sealed class RtcTokenResult
{
    public string? AppId { get; set; }
    public string? ChannelId { get; set; }
    public string? CallerToken { get; set; }
    public string? CalleeToken { get; set; }
}

public sealed class BackupResult
{
    public string? BackupUrl { get; set; }
}

public sealed class PrivacySettingsResult
{
    public bool AllowPhoneSearch { get; set; }
    public bool AllowIdSearch { get; set; }
}
