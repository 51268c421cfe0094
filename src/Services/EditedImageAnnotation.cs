using Windows.Foundation;

namespace DraviNia.Services;

/// <summary>
/// One mark drawn on an image being edited. Points are fractions (0..1) of the image size: a doodle keeps every point,
/// a rectangle or arrow its start and end.
/// </summary>
public sealed class EditedImageAnnotation
{
    public EditedImageAnnotationKind Kind { get; set; }
    public Windows.UI.Color Color { get; set; }
    public double Thickness { get; set; }
    public List<Point> Points { get; } = new();
}
