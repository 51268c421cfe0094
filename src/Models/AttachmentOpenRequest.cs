namespace DraviNia.Models;

/// <summary>
/// A user's request to open an attachment.
/// </summary>
/// <param name="Message">The message that carries the attachment.</param>
/// <param name="Progress">
/// Receives the progress of preparing the file, when given.
/// </param>
public sealed record AttachmentOpenRequest(
    ChatMessage Message,
    IProgress<double>? Progress = null);
