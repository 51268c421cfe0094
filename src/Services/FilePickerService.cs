using System.Runtime.InteropServices;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace DraviNia.Services;

/// <summary>
/// System file pickers, owned by the app's active window (call them on the UI thread). Each returns the chosen path,
/// or null when the user cancels.
/// </summary>
public sealed class FilePickerService
{
    public async Task<string?> PickImageFilePathAsync()
    {
        var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.PicturesLibrary, ViewMode = PickerViewMode.Thumbnail };
        foreach (var extension in new[] { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp" }) picker.FileTypeFilter.Add(extension);
        InitializeWithWindow.Initialize(picker, GetActiveWindow());
        return (await picker.PickSingleFileAsync())?.Path;
    }

    /// <summary>The picker adds the extension; a suggested name that already ends in it is shown without it.</summary>
    public async Task<string?> PickSaveFilePathAsync(string suggestedFileName, string fileTypeLabel, string extension)
    {
        var picker = new FileSavePicker
        {
            SuggestedStartLocation = PickerLocationId.Downloads,
            SuggestedFileName = string.Equals(Path.GetExtension(suggestedFileName), extension, StringComparison.OrdinalIgnoreCase)
                ? Path.GetFileNameWithoutExtension(suggestedFileName)
                : suggestedFileName
        };
        picker.FileTypeChoices.Add(fileTypeLabel, new List<string> { extension });
        InitializeWithWindow.Initialize(picker, GetActiveWindow());
        return (await picker.PickSaveFileAsync())?.Path;
    }

    public Task<string?> PickSavePngFilePathAsync(string suggestedFileName) =>
        PickSaveFilePathAsync(suggestedFileName, "PNG 图片 (*.png)", ".png");

    [DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();
}
