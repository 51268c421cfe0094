using System.Net.Http.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Dispatching;
using System.Text.Json;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Pickers;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;
using WinRT.Interop;

namespace DraviNia.ViewModels;

public sealed partial class ShellViewModel : ObservableObject, IDisposable
{
    // ---------------- 聊天记录备份 ----------------

    /// <summary>
    /// 将当前账号的全部聊天记录导出为 JSON 文件并上传备份。
    /// 返回备份下载链接。
    /// </summary>
    public async Task<string?> BackupChatHistoryAsync()
    {
        if (CurrentUser == null)
        {
            throw new InvalidOperationException("请先登录后再备份聊天记录。");
        }

        var tempDir = Path.GetTempPath();
        var fileName = $"pelnorio-chat-backup-{CurrentUser.UserId}-{DateTimeOffset.Now:yyyyMMddHHmmss}.json";
        var exportPath = Path.Combine(tempDir, fileName);

        try
        {
            await _chatRepository.ExportBackupAsync(exportPath);

            var result = await _api.UploadBackupAsync(exportPath, _sessionCts.Token);
            ShowInfo("聊天记录已备份");
            return result?.BackupUrl;
        }
        finally
        {
            // The exported copy of the whole history is not kept once it is uploaded or failed.
            File.Delete(exportPath);
        }
    }

    /// <summary>
    /// 用备份文件替换当前账号的本地聊天记录，然后重新加载会话列表。
    /// </summary>
    public async Task RestoreChatHistoryAsync(string backupPath)
    {
        await _chatRepository.ImportBackupAsync(backupPath);
        ResetSelectedConversation();
        Conversations.Clear();
        await LoadLocalConversationsAsync();
        ShowInfo("聊天记录已恢复");
    }

    // ---------------- 群成员（@ 提及） ----------------

    private async Task LoadMentionMembersAsync(long groupId)
    {
        var token = _sessionCts.Token;
        var userId = CurrentUser?.UserId;
        try
        {
            var members = await _api.GetGroupMembersAsync(groupId, token);
            if (token.IsCancellationRequested || CurrentUser?.UserId != userId)
            {
                return;
            }

            _mentionMembers.Clear();
            _mentionMembers.AddRange(members);
            _mentionMembersGroupId = groupId;
            OnPropertyChanged(nameof(CurrentMentionMembers));
        }
        finally
        {
            if (_mentionMembersLoadingGroupId == groupId)
            {
                _mentionMembersLoadTask = null;
                _mentionMembersLoadingGroupId = 0;
            }
        }
    }

    // ---------------- 打开好友私聊 ----------------

    public async Task OpenFriendChatAsync(long friendId)
    {
        if (CurrentUser == null || friendId <= 0)
        {
            return;
        }

        var conversation = Conversations.FirstOrDefault(item => !item.IsGroup && item.TargetId == friendId);
        if (conversation == null)
        {
            var friend = Contacts.FirstOrDefault(item => item.FriendId == friendId);
            conversation = friend == null
                ? new ConversationItem
                {
                    ConvId = ConvIdUtil.BuildPrivate(CurrentUser.UserId, friendId),
                    TargetId = friendId,
                    IsGroup = false,
                    Name = "好友",
                    LastMessage = "点击开始聊天",
                    UpdatedAt = DateTimeOffset.Now.ToUnixTimeMilliseconds()
                }
                : EnsureFriendConversation(friend);

            if (!Conversations.Contains(conversation))
            {
                Conversations.Add(conversation);
            }
        }

        ActiveSection = "chat";
        await SelectConversationAsync(conversation);
    }

    // ---------------- 图片尺寸 ----------------

    private static async Task<(int Width, int Height)> GetImageSizeAsync(string filePath)
    {
        try
        {
            var file = await StorageFile.GetFileFromPathAsync(filePath);
            using var stream = await file.OpenReadAsync();
            var decoder = await BitmapDecoder.CreateAsync(stream);
            return ((int)decoder.PixelWidth, (int)decoder.PixelHeight);
        }
        catch
        {
            return (0, 0);
        }
    }

    // ---------------- 通话记录消息 ----------------

    private async Task AddCallRecordMessageAsync(int durationSeconds, string content, bool fromMe)
    {
        if (CurrentUser == null || CallState.PeerUid <= 0)
        {
            return;
        }

        var convId = ConvIdUtil.BuildPrivate(CurrentUser.UserId, CallState.PeerUid);
        var payload = new
        {
            callId = CallState.CallId,
            channelId = CallState.ChannelId,
            mediaType = CallState.MediaType == CallMediaType.Video ? "video" : "audio",
            durationSeconds,
            content
        };

        var message = new ChatMessage
        {
            MessageId = MessageIdGenerator.Generate(CurrentUser.UserId),
            ConvId = convId,
            FromUid = fromMe ? CurrentUser.UserId : CallState.PeerUid,
            ToUid = fromMe ? CallState.PeerUid : CurrentUser.UserId,
            MessageType = CallState.MediaType == CallMediaType.Video ? "video_call" : "voice_call",
            Content = content,
            PayloadJson = JsonSerializer.Serialize(payload),
            Timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
            Status = "sent",
            IsMine = fromMe
        };

        var conversation = Conversations.FirstOrDefault(item => item.ConvId == convId);
        if (conversation != null)
        {
            EnrichMessageSender(message, conversation, true);
            conversation.LastMessage = message.DisplayContent;
            conversation.UpdatedAt = message.Timestamp;
            UpdateConversationLastMessageState(conversation, message);
            UpdateConversationInFilteredList(conversation);
            await _chatRepository.UpsertConversationAsync(conversation);
        }

        if (SelectedConversation?.ConvId == convId)
        {
            AddMessageToCurrentView(message);
        }

        await _chatRepository.SaveMessageAsync(message);
        NotifyConversationListStateChanged();
    }
}
