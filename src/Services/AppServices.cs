using DraviNia.ViewModels;

namespace DraviNia.Services;

/// <summary>
/// Shared instances that controls reach without having them handed in.
/// </summary>
public static class AppServices
{
    /// <summary>
    /// The signed-in shell's view model. The window that creates the shell sets it; a control whose
    /// ViewModel was never assigned falls back to it.
    /// </summary>
    public static ShellViewModel ShellVM { get; set; } = null!;
}
