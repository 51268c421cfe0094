namespace DraviNia.Services;

/// <summary>
/// Desktop notifications of the shell. The first commit's code only keeps one per shell; what it
/// shows is the notifications work's to add.
/// </summary>
public sealed class DesktopNotificationService
{
}
