namespace DraviNia.Services;

/// <summary>
/// This device's id: made at random on the first start and kept in %AppData%\DraviNia\device-id,
/// so the server can tell one account's devices apart and a call answered here is known as ours.
/// </summary>
public static class DeviceIdentity
{
    private static readonly Lazy<string> Id = new(Load);

    public static string GetDeviceId() => Id.Value;

    private static string Load()
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DraviNia", "device-id");
        try
        {
            var saved = File.ReadAllText(path).Trim();
            if (saved.Length > 0) return saved;
        }
        catch (Exception) { /* first start */ }

        var id = Guid.NewGuid().ToString("N");
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, id);
        }
        catch (Exception) { /* the id still holds for this run */ }
        return id;
    }
}
