namespace DraviNia.Services;

/// <summary>
/// Identifies this device to the server (realtime sign-in, which device answered a call): a random id created on first
/// use and kept in %LocalAppData%\DraviNia\device-id.
/// </summary>
public static class DeviceIdentity
{
    private static readonly Lazy<string> Id = new(() =>
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DraviNia", "device-id");
        try
        {
            var stored = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
            if (stored.Length > 0) return stored;
            var created = "win-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, created);
            return created;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Without a writable folder the id still holds for this run.
            return "win-" + Guid.NewGuid().ToString("N");
        }
    });

    public static string GetDeviceId() => Id.Value;
}
