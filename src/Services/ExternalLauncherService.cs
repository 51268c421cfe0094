using Windows.Storage;
using Windows.System;

namespace DraviNia.Services;

/// <summary>Opens files, links and folders with the apps the system has for them.</summary>
public sealed class ExternalLauncherService
{
    /// <summary>A local file opens in its default app; anything else is launched as a URI.</summary>
    public async Task OpenUriAsync(string target)
    {
        var launched = File.Exists(target)
            ? await Launcher.LaunchFileAsync(await StorageFile.GetFileFromPathAsync(Path.GetFullPath(target)))
            : await Launcher.LaunchUriAsync(new Uri(target));
        if (!launched) throw new InvalidOperationException("系统没有可以打开它的应用");
    }

    /// <summary>Opens the folder holding the file, with the file selected.</summary>
    public async Task ShowInFolderAsync(string path)
    {
        var fullPath = Path.GetFullPath(path);
        var options = new FolderLauncherOptions();
        if (File.Exists(fullPath)) options.ItemsToSelect.Add(await StorageFile.GetFileFromPathAsync(fullPath));
        if (!await Launcher.LaunchFolderPathAsync(Path.GetDirectoryName(fullPath), options))
            throw new InvalidOperationException("无法打开文件夹");
    }
}
