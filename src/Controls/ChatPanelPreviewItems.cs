using Microsoft.UI.Xaml.Data;

namespace DraviNia.Controls;

/// <summary>
/// One row of the send-files confirmation list. The row template binds Name, Size and Extension
/// through runtime bindings, so the type is public and bindable.
/// </summary>
[Bindable]
public sealed class DroppedFilePreview
{
    public DroppedFilePreview(string name, string size, string extension)
    {
        Name = name;
        Size = size;
        Extension = extension;
    }

    public string Name { get; }
    public string Size { get; }
    public string Extension { get; }
}

/// <summary>
/// One thumbnail of the send-images confirmation grid. Path is the path it was made from, so a
/// click can be matched back to the list of images being sent.
/// </summary>
[Bindable]
public sealed class ImagePreviewItem
{
    public ImagePreviewItem(string path)
    {
        Path = path;
        Name = System.IO.Path.GetFileName(path);
        // The paths come from disk (drop, paste, clipboard save), so they are absolute file paths.
        Uri = System.Uri.TryCreate(path, System.UriKind.Absolute, out var uri) ? uri : null;
    }

    public string Path { get; }
    public string Name { get; }
    public System.Uri? Uri { get; }
}
