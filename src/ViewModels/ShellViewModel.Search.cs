using System.Text.Json;
using DraviNia.Models;
using DraviNia.Utilities;

namespace DraviNia.ViewModels;

public sealed partial class ShellViewModel
{
    private const int MaxMessageSearchResults = 500;

    /// <summary>
    /// Messages whose shown text or file name contains the keyword (all messages for a blank one),
    /// newest first, from this machine and the server; convId 0 searches every conversation.
    /// </summary>
    public async Task<IReadOnlyList<ChatMessage>> SearchMessagesAsync(long convId, string keyword)
    {
        keyword = keyword.Trim();
        var found = new Dictionary<string, ChatMessage>(StringComparer.Ordinal);
        foreach (var message in await _chatRepository.SearchMessagesAsync(convId, keyword, MaxMessageSearchResults))
            found[message.MessageId] = message;
        try
        {
            foreach (var message in await _api.SearchMessagesAsync(keyword, convId, _sessionCts.Token))
                found.TryAdd(message.MessageId, WithOwner(message));
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Offline, only what this machine holds is searched.
            AddEvent("SEARCH failed: " + exception.Message);
        }

        return found.Values
            .Where(message => message.ConvId != SystemNotificationConversationId && !message.IsSystemNotice)
            .Where(message => keyword.Length == 0
                || message.TextContent.Contains(keyword, StringComparison.OrdinalIgnoreCase)
                || message.DisplayContent.Contains(keyword, StringComparison.OrdinalIgnoreCase)
                || (message.HasAttachment && message.AttachmentFileName.Contains(keyword, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(message => message.Timestamp)
            .Take(MaxMessageSearchResults)
            .ToList();
    }

    /// <summary>The private chat with a friend, existing or new (not yet in the list).</summary>
    public ConversationItem GetFriendConversation(FriendItem friend) => EnsureFriendConversation(friend);

    /// <summary>Sends a copy of each message, in order, to each conversation, as a new message of mine.</summary>
    public async Task ForwardMessagesAsync(IReadOnlyList<ChatMessage> messages, IReadOnlyList<ConversationItem> targets)
    {
        if (CurrentUser is null)
            return;
        foreach (var conversation in targets)
        {
            if (!Conversations.Contains(conversation))
            {
                Conversations.Add(conversation);
                UpdateConversationInFilteredList(conversation);
            }
            foreach (var original in messages.Where(message => message.CanForward))
            {
                var copy = new ChatMessage
                {
                    ConvId = conversation.ConvId,
                    MessageId = MessageIdGenerator.Generate(CurrentUser.UserId),
                    FromUid = CurrentUser.UserId,
                    ToUid = conversation.TargetId > 0 ? conversation.TargetId : conversation.ConvId,
                    MessageType = original.MessageType,
                    Content = original.Content,
                    PayloadJson = WithoutBurnSeconds(original.PayloadJson),
                    SenderName = CurrentUser.DisplayName,
                    Timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
                    Status = "sending",
                    IsMine = true
                };
                await PublishOutgoingMessageAsync(copy);
            }
        }
        ShowInfo($"已转发到 {targets.Count} 个会话");
    }

    /// <summary>A forwarded copy follows the target chat's own settings, so the original's timer is dropped.</summary>
    private static string WithoutBurnSeconds(string payloadJson)
    {
        if (string.IsNullOrWhiteSpace(payloadJson))
            return payloadJson;
        try
        {
            using var document = JsonDocument.Parse(payloadJson);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                return payloadJson;
            var fields = document.RootElement.EnumerateObject()
                .Where(item => item.Name is not ("burnSeconds" or "burn_seconds" or "burnTime" or "burn_time" or "senderName"))
                .ToDictionary(item => item.Name, item => item.Value.Clone());
            return JsonSerializer.Serialize(fields);
        }
        catch (JsonException)
        {
            return payloadJson;
        }
    }
}
