/*
 * Holds the chat appearance settings: background preset, bubble palette and pattern strength. The
 * constructor loads them from a JSON file, which may hold either a bare string or a full settings
 * object. Updates go through one semaphore-guarded path that normalizes the new value, writes it
 * to disk, replaces Settings and then raises Changed. Ids are passed through
 * ChatBackgroundPreset.Find and ChatBubblePalette.Find, and the returned Id is kept.
 */
using System.Text.Json;
using DraviNia.Models;

namespace DraviNia.Services;

/// <summary>
/// The default strength of 22 lies inside the 0–50 range that Normalize enforces.
/// </summary>
public sealed record ChatAppearanceSettings(string PresetId = "white", string BubblePaletteId = "blue", int PatternStrength = 22);

/// <summary>Stores the selected local chat appearance and saves it asynchronously.</summary>
public sealed class ChatBackgroundStore
{
    public static ChatBackgroundStore Shared { get; } = new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DraviNia", "chat-background.json"));

    private readonly string _path;
    /// <summary>
    /// Lets only one update read Settings, write the temp file and publish at a time, so concurrent
    /// setters cannot overwrite each other's changes.
    /// </summary>
    private readonly SemaphoreSlim _saveGate = new(1, 1);

    public string PresetId => Settings.PresetId;
    public ChatAppearanceSettings Settings { get; private set; } = new();
    public event EventHandler? Changed;

    public ChatBackgroundStore(string path)
    {
        _path = path;
        // IO, access and JSON errors leave the defaults in place, but any other exception reaches
        // the caller.
        try
        {
            if (!File.Exists(path)) return;
            var text = File.ReadAllText(path);
            using var document = JsonDocument.Parse(text);
            // A bare JSON string becomes the preset id and keeps the default palette and strength;
            // a null string falls back to "white".
            var loaded = document.RootElement.ValueKind == JsonValueKind.String
                ? new ChatAppearanceSettings(document.RootElement.GetString() ?? "white")
                : JsonSerializer.Deserialize<ChatAppearanceSettings>(text) ?? new();
            Settings = Normalize(loaded);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException) { }
    }

    public Task SelectAsync(string presetId) => UpdateAsync(settings => settings with { PresetId = presetId });
    public Task SelectBubbleAsync(string paletteId) => UpdateAsync(settings => settings with { BubblePaletteId = paletteId });
    public Task SetPatternStrengthAsync(int strength) => UpdateAsync(settings => settings with { PatternStrength = strength });
    public Task ResetAsync() => UpdateAsync(_ => new());

    private async Task UpdateAsync(Func<ChatAppearanceSettings, ChatAppearanceSettings> update)
    {
        await _saveGate.WaitAsync();
        try
        {
            var updated = Normalize(update(Settings));
            // Record equality compares the normalized values, so setting strength 80 when it is
            // already 50 writes nothing and raises no event.
            if (updated == Settings) return;
            var directory = Path.GetDirectoryName(Path.GetFullPath(_path))!;
            Directory.CreateDirectory(directory);
            var json = JsonSerializer.Serialize(updated);
            // The JSON is written to a temp file and then moved over the target, so a reader never
            // sees a half-written file.
            await File.WriteAllTextAsync(_path + ".tmp", json);
            File.Move(_path + ".tmp", _path, true);
            // Settings changes only after the file is saved; if the write throws, the exception
            // reaches the caller and Settings keeps its old value.
            Settings = updated;
            Changed?.Invoke(this, EventArgs.Empty);
        }
        finally { _saveGate.Release(); }
    }

    /// <summary>
    /// Example: a strength of -5 becomes 0 and 73 becomes 50.
    /// </summary>
    private static ChatAppearanceSettings Normalize(ChatAppearanceSettings value) => new(
        ChatBackgroundPreset.Find(value.PresetId).Id,
        ChatBubblePalette.Find(value.BubblePaletteId).Id,
        Math.Clamp(value.PatternStrength, 0, 50));
}
