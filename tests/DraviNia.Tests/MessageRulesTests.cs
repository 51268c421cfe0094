/*
 * Checks the display rules that ChatMessage derives from its type, payload, content, sender side,
 * status and timestamp. It also checks two private static helpers of MessageBubbleControl, reached
 * by reflection. One factory builds each message with the defaults of a received, incoming message
 * at timestamp zero, so each case names only the fields it varies. None of the checks creates a UI
 * element.
 */
using System.Reflection;
using DraviNia.Controls;
using DraviNia.Models;
using Xunit;

namespace DraviNia.Tests;

/// <summary>What a chat bubble shows follows from these message rules; none of them needs a WinUI object.</summary>
public sealed class MessageRulesTests
{
    /// <summary>
    /// The defaults describe an incoming received message, and timestamp 0 is the Unix epoch, far
    /// outside any recall window.
    /// </summary>
    private static ChatMessage Message(string type, string payload = "", string content = "", bool mine = false,
        string status = "received", long timestamp = 0) =>
        new() { MessageType = type, PayloadJson = payload, Content = content, IsMine = mine, Status = status, Timestamp = timestamp };

    [Fact]
    public void MessageKindFollowsTypeAliasesAttachmentAndWording()
    {
        var image = Message("photo", """{"url":"https://cdn.example/a.png","width":800,"height":600}""");
        Assert.True(image.IsImage);
        Assert.False(image.HasInlineText);
        Assert.Equal("[图片]", image.DisplayContent);
        // The same type without a payload is not an image, so the image kind needs the attachment
        // payload as well as the type.
        Assert.False(Message("image").IsImage);

        // A text message whose content holds the call wording in brackets counts as a call, and
        // the bracketed text without the brackets becomes the subtitle.
        var call = Message("text", """{"content":"[视频通话 01:02]"}""");
        Assert.True(call.IsCallMessage);
        Assert.Equal("视频通话", call.CallTitle);
        Assert.Equal("视频通话 01:02", call.CallSubtitle);
        // A call title can also come from the message type alone, with no payload at all.
        Assert.Equal("语音通话", Message("Voice_Call").CallTitle);

        // Recall wording in plain content turns a message into a system notice that cannot be
        // selected.
        var recalled = Message("text", content: "对方撤回了一条消息");
        Assert.True(recalled.IsSystemNotice);
        Assert.False(recalled.CanSelect);
        Assert.True(Message("system-global", """{"content":"群公告"}""").IsSystemNotice);
    }

    [Fact]
    public void StatusTextAndRetryFollowTheSendState()
    {
        Assert.Equal("发送中", Message("text", status: "sending").StatusLabel);
        Assert.Equal("未读", Message("text", status: "sent").StatusLabel);
        Assert.Equal("已读", Message("text", status: "read").StatusLabel);
        // A status with no known label is shown as the raw status string.
        Assert.Equal("queued", Message("text", status: "queued").StatusLabel);

        var failedFile = Message("file", """{"url":"https://cdn.example/a.pdf","name":"a.pdf"}""", mine: true, status: "failed");
        Assert.Equal("发送失败", failedFile.StatusLabel);
        Assert.True(failedFile.CanRetry);
        // Retry applies to a failed attachment of one's own; a failed text message cannot be
        // retried.
        Assert.False(Message("text", content: "hi", mine: true, status: "failed").CanRetry);
    }

    [Fact]
    public void OwnSentMessagesCanBeRecalledForFiveMinutes()
    {
        // Local helper that returns Unix milliseconds for a moment that many minutes ago.
        long MinutesAgo(int minutes) => DateTimeOffset.Now.AddMinutes(-minutes).ToUnixTimeMilliseconds();
        // Four minutes old is inside the window and six minutes is outside it; failed, incoming
        // and epoch-stamped messages are not recallable.
        Assert.True(Message("text", content: "hi", mine: true, status: "sent", timestamp: MinutesAgo(4)).CanRecall);
        Assert.False(Message("text", content: "hi", mine: true, status: "sent", timestamp: MinutesAgo(6)).CanRecall);
        Assert.False(Message("text", content: "hi", mine: true, status: "failed", timestamp: MinutesAgo(1)).CanRecall);
        Assert.False(Message("text", content: "hi", mine: false, status: "received", timestamp: MinutesAgo(1)).CanRecall);
        Assert.False(Message("text", content: "hi", mine: true, status: "sent").CanRecall);

        // Sent while shown: the recall option appears.
        var sending = Message("text", content: "hi", mine: true, status: "sending", timestamp: MinutesAgo(0));
        var raised = new List<string?>();
        sending.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        // Moving from sending to sent must raise PropertyChanged for CanRecall, or a bubble
        // already on screen would keep hiding the option.
        sending.Status = "sent";
        Assert.Contains(nameof(ChatMessage.CanRecall), raised);
    }

    [Fact]
    public void MentionsAreReadFromNestedPayloadAndMergedById()
    {
        // The data field is itself a JSON string holding the mention list. Its two entries name
        // user 42 once by a string uid and once by a numeric userId with a nickname, and atAll
        // adds an all-members mention.
        var message = Message("text",
            """{"content":"@Tom 看一下 @全体成员","data":"{\"mentions\":[{\"uid\":\"42\"},{\"userId\":42,\"nickname\":\"Tom\"}]}","atAll":true}""");
        Assert.Equal("@Tom 看一下 @全体成员", message.TextContent);
        // Sorting by UserId puts the all-members entry, id -1, first, and the two user-42 entries
        // come out as one that carries the nickname.
        Assert.Equal([new MessageMention(-1, "全体成员"), new MessageMention(42, "Tom")],
            message.Mentions.OrderBy(item => item.UserId).ToArray());
        // An unparsable payload yields no mentions rather than an exception.
        Assert.Empty(Message("text", "{broken").Mentions);
    }

    [Fact]
    public void BubbleFoldsLongTextAndPicksTheAttachmentAction()
    {
        // The helpers are private, so they are looked up by name; if either is renamed, GetMethod
        // returns null and the test throws.
        var isLongText = typeof(MessageBubbleControl).GetMethod("IsLongText", BindingFlags.NonPublic | BindingFlags.Static)!;
        // Thirteen lines fold and twelve do not, with either line ending. 281 wide characters fold
        // while 560 ASCII letters do not, so the two kinds of character are not counted alike.
        Assert.True((bool)isLongText.Invoke(null, [string.Join("\r\n", Enumerable.Repeat("a", 13))])!);
        Assert.False((bool)isLongText.Invoke(null, [string.Join("\n", Enumerable.Repeat("a", 12))])!);
        Assert.True((bool)isLongText.Invoke(null, [new string('字', 281)])!);
        Assert.False((bool)isLongText.Invoke(null, [new string('a', 560)])!);

        var action = typeof(MessageBubbleControl).GetMethod("GetAttachmentAction", BindingFlags.NonPublic | BindingFlags.Static)!;
        // The returned value is compared through ToString, so these cases pin the names Open,
        // Retry and Ignore.
        string ActionFor(ChatMessage? message) => action.Invoke(null, [message])!.ToString()!;
        const string file = """{"url":"https://cdn.example/a.pdf","name":"a.pdf"}""";
        Assert.Equal("Open", ActionFor(Message("file", file)));
        Assert.Equal("Retry", ActionFor(Message("file", file, mine: true, status: "failed")));
        var uploading = Message("file", file, mine: true, status: "failed");
        uploading.IsUploadingAttachment = true;
        // An upload in progress overrides the failed state, and a message still sending or without
        // an attachment offers no action.
        Assert.Equal("Ignore", ActionFor(uploading));
        Assert.Equal("Ignore", ActionFor(Message("file", file, mine: true, status: "sending")));
        Assert.Equal("Ignore", ActionFor(Message("text", content: "hi")));

        // A local path counts as the attachment only for the file this side is sending.
        var local = Path.GetTempFileName();
        // JsonSerializer quotes and escapes the temp path, so backslashes survive inside the JSON
        // payload.
        var payload = $$"""{"url":{{System.Text.Json.JsonSerializer.Serialize(local)}},"name":"a.pdf"}""";
        Assert.Equal(local, Message("file", payload, mine: true, status: "sending").LocalAttachmentPath);
        // The same local path on an incoming message does not count as a downloaded attachment.
        Assert.False(Message("file", payload).IsAttachmentDownloaded);
        File.Delete(local);
    }
}
