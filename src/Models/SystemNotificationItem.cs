using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace DraviNia.Models;

public sealed record SystemNotificationTextSegment(string Text, string? Link)
{
    public bool IsLink => !string.IsNullOrWhiteSpace(Link);

    public static SystemNotificationTextSegment TextOnly(string text) =>
        new(text, null);

    public static SystemNotificationTextSegment LinkSegment(string text, string link) =>
        new(text, link);
}

public sealed class SystemNotificationItem
{
    /// <summary>
    /// Group 1 matches an optional http(s) scheme, dot-separated host labels ending in a
    /// letters-only part, an optional 2-5 digit port, and a path that stops at whitespace, angle
    /// brackets, closing brackets or quotes.
    /// </summary>
    private static readonly Regex LinkRegex = new(
        @"(?i)\b((?:https?://)?(?:[a-z0-9](?:[a-z0-9-]{0,61}[a-z0-9])?\.)+[a-z]{2,}(?::\d{2,5})?(?:/[^\s<>\]})""']*)?)",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    public SystemNotificationItem(ChatMessage message)
    {
        Message = message;
        Title = "系统通知";
        Content = message.Content;
        if (!string.IsNullOrWhiteSpace(message.PayloadJson))
        {
            TryApplyPayload(message.PayloadJson);
        }

        // Runs after the payload, so a payload content of "" still ends with DisplayContent rather
        // than an empty body.
        if (string.IsNullOrWhiteSpace(Content))
        {
            Content = message.DisplayContent;
        }

        ContentSegments = BuildContentSegments(Content);
    }

    public ChatMessage Message { get; }
    public string Title { get; private set; }
    public string Content { get; private set; }
    public IReadOnlyList<string> Images { get; private set; } = Array.Empty<string>();
    public IReadOnlyList<SystemNotificationTextSegment> ContentSegments { get; }
    /// <summary>
    /// Timestamp is read as Unix milliseconds and shown in local time; zero or negative gives an
    /// empty label.
    /// </summary>
    public string TimeLabel =>
        Message.Timestamp <= 0 ? "" : DateTimeOffset.FromUnixTimeMilliseconds(Message.Timestamp).LocalDateTime.ToString("yyyy/MM/dd HH:mm");
    public bool HasContent => !string.IsNullOrWhiteSpace(Content);
    public bool HasImages => Images.Count > 0;
    public string? FirstLink => ContentSegments.FirstOrDefault(item => item.IsLink)?.Link;
    public bool HasLink => !string.IsNullOrWhiteSpace(FirstLink);

    /// <summary>
    /// A parse failure leaves the message's own content and the default title; "content" takes
    /// precedence over "text", and a present string, even an empty one, replaces Content.
    /// </summary>
    private void TryApplyPayload(string payloadJson)
    {
        try
        {
            using var document = JsonDocument.Parse(payloadJson);
            var root = document.RootElement;
            Title = ReadString(root, "title") ?? Title;
            Content = ReadString(root, "content") ?? ReadString(root, "text") ?? Content;
            Images = ReadStringList(root, "images");
        }
        catch
        {
            // Keep transport fallback content for malformed or old payloads.
        }
    }

    /// <summary>
    /// Numbers come back as their raw JSON text; null, booleans, objects and arrays count as
    /// absent.
    /// </summary>
    private static string? ReadString(JsonElement element, string propertyName) =>
        element.TryGetProperty(propertyName, out var value)
            ? value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Number => value.ToString(),
                _ => null
            }
            : null;

    private static IReadOnlyList<string> ReadStringList(JsonElement element, string propertyName)
    {
        if (!element.TryGetProperty(propertyName, out var value) || value.ValueKind != JsonValueKind.Array)
        {
            return Array.Empty<string>();
        }

        // Non-string entries are converted to JSON text first; only entries passing IsHttpUrl
        // remain, so a missing or non-array property gives an empty list.
        return value.EnumerateArray()
            .Select(item => item.ValueKind == JsonValueKind.String ? item.GetString() : item.ToString())
            .Where(IsHttpUrl)
            .Cast<string>()
            .ToArray();
    }

    private static IReadOnlyList<SystemNotificationTextSegment> BuildContentSegments(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return Array.Empty<SystemNotificationTextSegment>();
        }

        var segments = new List<SystemNotificationTextSegment>();
        var cursor = 0;
        // cursor marks the end of the text already emitted; a skipped match leaves it in place, so
        // that text joins the next plain segment.
        foreach (Match match in LinkRegex.Matches(text))
        {
            var raw = TrimTrailingPunctuation(match.Groups[1].Value, out var trailing);
            if (string.IsNullOrWhiteSpace(raw))
            {
                continue;
            }

            var normalized = NormalizeLink(raw);
            if (!IsHttpUrl(normalized))
            {
                continue;
            }

            var start = match.Groups[1].Index;
            if (start > cursor)
            {
                segments.Add(SystemNotificationTextSegment.TextOnly(text[cursor..start]));
            }

            // The displayed text stays raw, without an added scheme, while Link holds the
            // normalized URL.
            segments.Add(SystemNotificationTextSegment.LinkSegment(raw, normalized));

            if (!string.IsNullOrEmpty(trailing))
            {
                segments.Add(SystemNotificationTextSegment.TextOnly(trailing));
            }

            // Moving past the whole group, trailing punctuation included, keeps that punctuation
            // from being emitted twice.
            cursor = match.Groups[1].Index + match.Groups[1].Length;
        }

        if (cursor < text.Length)
        {
            segments.Add(SystemNotificationTextSegment.TextOnly(text[cursor..]));
        }

        return segments.Count == 0 ? new[] { SystemNotificationTextSegment.TextOnly(text) } : segments;
    }

    private static bool IsHttpUrl(string? value) =>
        Uri.TryCreate(value, UriKind.Absolute, out var uri) &&
        (string.Equals(uri.Scheme, "http", StringComparison.OrdinalIgnoreCase) ||
         string.Equals(uri.Scheme, "https", StringComparison.OrdinalIgnoreCase)) &&
        !string.IsNullOrWhiteSpace(uri.Host);

    private static string NormalizeLink(string link) =>
        link.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
        link.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            ? link
            : $"https://{link}";

    /// <summary>
    /// Walks back over punctuation: "a.com/x?!" returns "a.com/x" with trailing "?!"; an
    /// all-punctuation value returns empty and its match is skipped.
    /// </summary>
    private static string TrimTrailingPunctuation(string value, out string trailing)
    {
        var index = value.Length;
        while (index > 0 && IsTrailingPunctuation(value[index - 1]))
        {
            index--;
        }

        trailing = value[index..];
        return value[..index];
    }

    private static bool IsTrailingPunctuation(char ch) =>
        ch is '.' or ',' or '!' or '?' or ')' or ']' or '}' or '、' or '，' or '。' or '！' or '？' or '；' or '：' or '）' or '】' or ';' or ':';
}
