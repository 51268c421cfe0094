using System.Text.Json;
using DraviNia.Models;

namespace DraviNia.Services;

/// <summary>
/// Keeps the signed-in session (token and user together) in %AppData%\DraviNia\session.json, so a
/// later start can reuse it until logout clears it.
/// </summary>
public sealed class TokenStore
{
    private readonly string _directory = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "DraviNia");

    private string SessionFile => Path.Combine(_directory, "session.json");

    public async Task SaveAsync(string token, UserInfo user)
    {
        Directory.CreateDirectory(_directory);
        await File.WriteAllTextAsync(SessionFile + ".tmp", JsonSerializer.Serialize(new AuthenticatedSession(token, user), JsonOptions));
        File.Move(SessionFile + ".tmp", SessionFile, true);
    }

    /// <summary>Null when nothing usable is saved: no file, unreadable JSON, or no token or user.</summary>
    public async Task<AuthenticatedSession?> LoadAsync()
    {
        try
        {
            var session = JsonSerializer.Deserialize<AuthenticatedSession>(await File.ReadAllTextAsync(SessionFile), JsonOptions);
            return string.IsNullOrWhiteSpace(session?.Token) || session.User is null ? null : session;
        }
        catch
        {
            return null;
        }
    }

    public void Clear()
    {
        if (File.Exists(SessionFile)) File.Delete(SessionFile);
    }

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
}
