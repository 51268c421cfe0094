namespace DraviNia.Services;

/// <summary>
/// Contents of settings.json, written and read by AppSettingsService; a missing or broken file
/// gives a new instance with the defaults.
/// </summary>
public sealed class AppSettings
{
}
