/*
 * Stores an AppSettings object as indented JSON in a per-user application-data folder, using
 * web-style property naming. Loading returns default settings when the file is absent, when
 * reading or parsing throws, or when the JSON is null.
 */
using System.Text.Json;

namespace DraviNia.Services;

public sealed class AppSettingsService
{
    private readonly string _directory = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "DraviNia");

    private string SettingsFile => Path.Combine(_directory, "settings.json");

    public AppSettings Load()
    {
        if (!File.Exists(SettingsFile))
        {
            return new AppSettings();
        }

        try
        {
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsFile), JsonOptions) ?? new AppSettings();
        }
        catch
        {
            return new AppSettings();
        }
    }

    public async Task SaveAsync(AppSettings settings)
    {
        // The folder must exist before writing, because WriteAllTextAsync throws if it is missing;
        // CreateDirectory does nothing when the folder is already there.
        Directory.CreateDirectory(_directory);
        var text = JsonSerializer.Serialize(settings, JsonOptions);
        await File.WriteAllTextAsync(SettingsFile, text);
    }

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };
}
