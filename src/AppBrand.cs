/*
 * Holds the app's display name and the relative path of its icon file.
 */
namespace DraviNia;

public static class AppBrand
{
    public const string DisplayName = "兔工通";
    public const string IconRelativePath = "Assets\\AppIcon\\AppIcon.ico";
}
