namespace DraviNia.Models;

/// <summary>
/// Описывает заявку на открытие вложения пользователем.
/// </summary>
/// <param name="Message">Исходное сообщение с вложением.</param>
/// <param name="Progress">
/// Получает ход подготовки файла, если он задан.
/// </param>
public sealed record AttachmentOpenRequest(
    ChatMessage Message,
    IProgress<double>? Progress = null);
