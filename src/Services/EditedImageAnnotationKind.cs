/*
 * Kinds of marks that can be drawn on an edited image.
 */
namespace DraviNia.Services;

public enum EditedImageAnnotationKind
{
    Doodle,
    Rectangle,
    Arrow,
}
