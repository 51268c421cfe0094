/*
 * Guards the app behind an optional local password whose PBKDF2-SHA256 salt and hash are stored as
 * JSON in one file. The constructor loads that file. It starts locked when a credential is enabled
 * or the file cannot be read. Lock can run at any time. UnlockAsync, SetPasswordAsync and
 * DisableAsync are serialized by one semaphore, and each checks the password through VerifyAsync,
 * which imposes a cooldown after repeated failures. Saved changes go through a temporary file and
 * are announced through the Changed event.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;

namespace DraviNia.Services;

/// <summary>Local app-lock boundary with PBKDF2-SHA256 credentials.</summary>
public sealed class AppLockService
{
    /// <summary>
    /// The shared instance uses app-lock.json in a DraviNia subfolder of the roaming
    /// application-data folder.
    /// </summary>
    public static AppLockService Shared { get; } = new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "DraviNia", "app-lock.json"));

    private const int Iterations = 600_000;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly string _path;
    private Credential _credential = new(false, "", "");
    /// <summary>
    /// Set when the file exists but cannot be read or validated; it forces IsEnabled to true and
    /// makes VerifyAsync always throw, so the app stays locked.
    /// </summary>
    private bool _invalidConfiguration;
    private int _failures;
    private DateTimeOffset _retryAfter;
    /// <summary>
    /// Lock increments this so that an unlock whose verification spans a re-lock can be detected
    /// and rejected.
    /// </summary>
    private int _lockVersion;
    public event EventHandler? Changed;
    public bool IsEnabled => _invalidConfiguration || _credential.Enabled;
    public bool IsLocked { get; private set; }

    public AppLockService(string path)
    {
        _path = path;
        try
        {
            if (File.Exists(path))
            {
                _credential = JsonSerializer.Deserialize<Credential>(File.ReadAllText(path)) ?? throw new JsonException();
                // An enabled credential needs a salt and a hash that each decode to 32 bytes; bad
                // Base64 raises FormatException, which the catch below handles.
                if (_credential.Enabled && (Convert.FromBase64String(_credential.Salt).Length != 32 ||
                    Convert.FromBase64String(_credential.Hash).Length != 32)) throw new JsonException();
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or FormatException or ArgumentException)
        {
            _invalidConfiguration = true;
        }
        IsLocked = IsEnabled;
    }

    /// <summary>
    /// Lock takes no gate, so it can interrupt an unlock or a settings change already in progress;
    /// those methods recheck the version or lock state afterwards.
    /// </summary>
    public void Lock()
    {
        if (!IsEnabled) return;
        _lockVersion++;
        IsLocked = true;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public async Task UnlockAsync(string password)
    {
        await _gate.WaitAsync();
        try
        {
            if (!IsLocked) return;
            var version = _lockVersion;
            await VerifyAsync(password);
            if (version != _lockVersion)
                throw new InvalidOperationException("应用已重新锁定，请再次输入密码。");
            IsLocked = false;
            Changed?.Invoke(this, EventArgs.Empty);
        }
        finally { _gate.Release(); }
    }

    public async Task SetPasswordAsync(string currentPassword, string newPassword)
    {
        if (string.IsNullOrWhiteSpace(newPassword) || newPassword.Length is < 6 or > 64)
            throw new ArgumentException("密码需要 6–64 个字符，不能全部为空格。");
        await _gate.WaitAsync();
        try
        {
            EnsureUnlocked();
            // Setting the first password needs no current password. While the file is unreadable,
            // IsEnabled is true and verification throws, so no password can be set.
            if (IsEnabled) await VerifyAsync(currentPassword);
            var salt = RandomNumberGenerator.GetBytes(32);
            var hash = await DeriveAsync(newPassword, salt);
            try
            {
                // This is checked again because Lock may have run during the slow key derivation.
                EnsureUnlocked();
                var credential = new Credential(true, Convert.ToBase64String(salt), Convert.ToBase64String(hash));
                await SaveAsync(credential);
                // The credential is assigned only after the save succeeds, so a failed write keeps
                // the old credential in effect.
                _credential = credential;
                Changed?.Invoke(this, EventArgs.Empty);
            }
            finally { CryptographicOperations.ZeroMemory(hash); }
        }
        finally { _gate.Release(); }
    }

    public async Task DisableAsync(string password)
    {
        await _gate.WaitAsync();
        try
        {
            EnsureUnlocked();
            if (!IsEnabled) return;
            await VerifyAsync(password);
            EnsureUnlocked();
            var credential = new Credential(false, "", "");
            await SaveAsync(credential);
            _credential = credential;
            IsLocked = false;
            Changed?.Invoke(this, EventArgs.Empty);
        }
        finally { _gate.Release(); }
    }

    private void EnsureUnlocked()
    {
        if (IsLocked) throw new InvalidOperationException("请先解锁应用，再修改应用锁设置。");
    }

    private async Task VerifyAsync(string password)
    {
        if (_invalidConfiguration)
            throw new InvalidOperationException("应用锁配置无法读取，请联系维护人员恢复本机配置。");
        // Worked case: with 12.3 seconds of cooldown left, the message shows 13; Math.Max keeps
        // the shown value at 1 or more.
        if (DateTimeOffset.UtcNow < _retryAfter)
            throw new InvalidOperationException($"尝试次数过多，请在 {Math.Max(1, (int)Math.Ceiling((_retryAfter - DateTimeOffset.UtcNow).TotalSeconds))} 秒后重试。");
        // Over-length input is rejected before any derivation and does not count as a failed
        // attempt.
        if (password.Length > 64)
            throw new ArgumentException("密码不正确。");
        var hash = await DeriveAsync(password, Convert.FromBase64String(_credential.Salt));
        try
        {
            if (!CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(_credential.Hash)))
            {
                // The fifth wrong password in a row resets the counter and starts a 30-second
                // cooldown; both the counter and the cooldown live only in memory.
                if (++_failures >= 5)
                {
                    _failures = 0;
                    _retryAfter = DateTimeOffset.UtcNow.AddSeconds(30);
                    throw new InvalidOperationException("连续输错 5 次，请在 30 秒后重试。");
                }
                throw new ArgumentException("密码不正确，请重新输入。");
            }
            _failures = 0;
        }
        finally { CryptographicOperations.ZeroMemory(hash); }
    }

    private static Task<byte[]> DeriveAsync(string password, byte[] salt) => Task.Run(() =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32));

    private async Task SaveAsync(Credential credential)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
        await File.WriteAllTextAsync(_path + ".tmp", JsonSerializer.Serialize(credential));
        // If Lock ran during the write, this throws before the move and the existing credential
        // file is left unchanged.
        EnsureUnlocked();
        File.Move(_path + ".tmp", _path, true);
    }

    private sealed record Credential(bool Enabled, string Salt, string Hash);
}
