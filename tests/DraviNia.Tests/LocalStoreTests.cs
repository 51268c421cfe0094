/*
 * Exercises the on-disk stores for the app lock, chat background and per-conversation scroll
 * position, each pointed at a JSON file inside a temporary folder. Most tests write through one
 * instance and then build a second on the same path to stand for a restart, so what they check is
 * what survived in the file. The view-model test goes through AppLockSettingsViewModel to see how
 * service refusals and checks reach its Status text.
 */
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.ViewModels;
using Xunit;

namespace DraviNia.Tests;

/// <summary>The local stores that keep settings and per-conversation state on this machine.</summary>
public sealed class LocalStoreTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty folder, and
    /// Dispose removes it recursively afterwards.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("dravinia-tests-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task AppLockPasswordLocksAndUnlocksAcrossRestarts()
    {
        var path = Path.Combine(_folder, "app-lock.json");
        var service = new AppLockService(path);
        // The test expects this five-character password to be refused with ArgumentException,
        // while the next call, with an empty current password, sets one.
        await Assert.ThrowsAsync<ArgumentException>(() => service.SetPasswordAsync("", "12345"));
        await service.SetPasswordAsync("", "secret-1");

        // A second service on the same path stands for a restart: it starts locked, and a wrong
        // password throws without unlocking it.
        var restarted = new AppLockService(path);
        Assert.True(restarted.IsLocked);
        await Assert.ThrowsAsync<ArgumentException>(() => restarted.UnlockAsync("wrong-pw"));
        Assert.True(restarted.IsLocked);
        await restarted.UnlockAsync("secret-1");
        Assert.False(restarted.IsLocked);
    }

    [Fact]
    public async Task AppLockSettingsCheckTheConfirmationAndShowTheServiceErrors()
    {
        var service = new AppLockService(Path.Combine(_folder, "app-lock.json"));
        var settings = new AppLockSettingsViewModel(service) { NewPassword = "secret-1", ConfirmPassword = "secret-2" };
        await settings.SaveCommand.ExecuteAsync(null);
        Assert.Equal("两次输入的密码不一致", settings.Status);
        settings.ConfirmPassword = "secret-1";
        await settings.SaveCommand.ExecuteAsync(null);
        Assert.True(settings.IsEnabled);

        settings.CurrentPassword = "wrong-pw";
        await settings.DisableCommand.ExecuteAsync(null);
        Assert.Equal("密码不正确，请重新输入。", settings.Status);
        Assert.True(service.IsEnabled);
    }

    [Fact]
    public void CorruptAppLockFileKeepsTheAppLocked()
    {
        var path = Path.Combine(_folder, "app-lock.json");
        // Unparsable content must leave the lock enabled and locked, so a damaged file does not
        // open the app.
        File.WriteAllText(path, "{not json");
        var service = new AppLockService(path);
        Assert.True(service.IsEnabled);
        Assert.True(service.IsLocked);
    }

    [Fact]
    public async Task ChatBackgroundChoiceIsSavedAndUnknownIdsFallBack()
    {
        var path = Path.Combine(_folder, "chat-background.json");
        var store = new ChatBackgroundStore(path);
        await store.SelectAsync("mint");
        await store.SetPatternStrengthAsync(80);
        var reloaded = new ChatBackgroundStore(path);
        Assert.Equal("mint", reloaded.PresetId);
        // The test expects 50 to read back after 80 was set, so the stored strength is not simply
        // the argument passed.
        Assert.Equal(50, reloaded.Settings.PatternStrength);

        // A file that names no known preset falls back to the white preset.
        File.WriteAllText(path, "\"no-such-preset\"");
        Assert.Equal("white", new ChatBackgroundStore(path).PresetId);
    }

    [Fact]
    public void ScrollStateIsFlushedToDiskAndInvalidOffsetsAreDropped()
    {
        var path = Path.Combine(_folder, "scroll.json");
        var store = new ConversationScrollStore(path);
        store.Set(42, new ConversationScrollState("m1", 12.5, 300, false, 1000));
        // A NaN offset makes the entry invalid: after Flush and a reload, Get returns null for it,
        // while the valid entry comes back equal field by field.
        store.Set(43, new ConversationScrollState("m2", double.NaN, 0, true));
        store.Flush();

        var reloaded = new ConversationScrollStore(path);
        Assert.Equal(new ConversationScrollState("m1", 12.5, 300, false, 1000), reloaded.Get(42));
        Assert.Null(reloaded.Get(43));
    }
}
