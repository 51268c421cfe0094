namespace DraviNia.Services;

/// <summary>
/// Contents of settings.json, written and read by AppSettingsService; a missing or broken file
/// gives a new instance with the defaults.
/// </summary>
public sealed class AppSettings
{
    /// <summary>Desktop notifications for new messages; on unless the user turns them off.</summary>
    public bool NotificationsEnabled { get; set; } = true;

    /// <summary>Pop-up banners for those notifications; they only show while notifications are on.</summary>
    public bool NotificationBannersEnabled { get; set; } = true;
}
