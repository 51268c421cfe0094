/*
 * Handles the signed-in user's account and profile, chat attachments and one-to-one call control
 * and signaling. Profile changes go to the server first; only then is the local CurrentUser
 * changed and passed through UpdateCurrentUserAsync, which raises property changes, reloads the
 * avatar and saves the user with the session token. Attachments are opened, shown in a folder,
 * saved or copied through a shared download-path and file-name scheme. Calls keep their state in
 * the shared _callState, keyed by CallId. Outgoing invites and incoming realtime signals run on
 * the UI dispatcher and check that CallId, so a late or stale signal or attempt does not disturb a
 * newer call.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AlibabaCloud.OSS.V2;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Security.Cryptography.Core;

namespace DraviNia.ViewModels;

public sealed partial class ShellViewModel : ObservableObject, IDisposable
{
    private readonly PelnorioApiClient _api;
    private readonly TokenStore _tokenStore;
    private readonly RealtimeClient _realtime;
    private readonly LocalChatRepository _chatRepository;
    private readonly UiDispatcher _dispatcher;
    private readonly FilePickerService _filePicker;
    private readonly ClipboardImageService _clipboardImage;
    private readonly ClipboardAttachmentService _clipboardAttachment;
    private readonly QrCodeService _qrCodeService;
    private readonly AttachmentDownloadService _attachmentDownload;
    private readonly ExternalLauncherService _launcher;
    private readonly DesktopNotificationService _notifications;
    private readonly AppSettingsService _settingsService;
    private readonly LocalCacheService _cacheService;
    private readonly AvatarCacheService _avatarCache;
    private readonly StickerCatalogService _stickerCatalog;
    private readonly UpdateDownloadService _updateDownload;
    private readonly bool _isDetachedChatWindow;
    private int _conversationOpenVersion;
    private CancellationTokenSource? _callTimerCts;
    private CancellationTokenSource? _incomingCallCts;
    private CancellationTokenSource? _outgoingCallCts;
    private nint _remoteVideoHwnd;
    private nint _localVideoHwnd;
    private nint _configuredRemoteVideoHwnd;
    private nint _configuredLocalVideoHwnd;
    private long _configuredRemoteVideoUid;
    private ConversationFolderStore? _conversationFolderStore;
    private const int MaxConversationSearchResults = 20;
    public const long FriendRequestsTrayConversationId = -1001L;
    private UserInfo? _currentUser;
    private ImageSource? _currentUserAvatarImage;
    private ConversationItem? _selectedConversation;
    private ChatMessage? _replyToMessage;
    private GroupMemberItem? _selectedMentionSuggestion;
    private bool _isConnected;
    private bool _isInfoOpen;
    private bool _isLoadingConversations;
    private bool _isReconnecting;
    private bool _isSending;
    private bool _isUploading;
    private bool _isEmojiPanelOpen;
    private bool _isStickerPanelOpen;
    private bool _isMessageSelectionMode;
    private int _systemNotificationUnread;
    private int _friendRequestUnread;
    private long _mentionMembersGroupId;
    private Task? _mentionMembersLoadTask;
    private long _mentionMembersLoadingGroupId;
    private bool _isLoadingGuestVisitorInfo;
    private bool _isLoadingContacts;
    private bool _isLoadingGroups;
    private bool _isLoadingOlderMessages;
    private bool _hasOlderMessages;
    private bool _isRestoringComposerDraft;
    private bool _suppressMessageFilterRefresh;
    private bool _isAutoReconnectScheduled;
    private long _groupNoticeRevision;
    private const int InitialMessageLoadLimit = 20;
    private const int OlderMessagePageSize = 20;
    private const long MentionAllUserId = -1;
    private const string MentionAllName = "全体成员";
    private int _activeAttachmentUploads;

    public async Task DeleteCurrentAccountAsync(CancellationToken cancellationToken)
    {
        // Uses the caller's token rather than the session token. If the server call throws, the
        // exception reaches the caller and the stored token and session stay as they were.
        await _api.DeleteAccountAsync(cancellationToken);
        ShowInfo("账号已注销");
        // The token store is cleared before LogoutRequested is raised, so handlers of that event
        // already see no saved session.
        _tokenStore.Clear();
        LogoutRequested?.Invoke(this, EventArgs.Empty);
    }

    public async Task ClearLocalCacheAsync()
    {
        // Clearing is refused while an upload is running; the user gets a notice and nothing is
        // deleted.
        if (IsUploading)
        {
            ShowInfo("文件上传中，请稍后再清理缓存");
            return;
        }

        try
        {
            // The service reports how many bytes it freed, and FormatBytes turns that number into
            // readable text for the notice.
            var releasedBytes = await _cacheService.ClearAsync(_sessionCts.Token);
            ShowInfo("缓存已清理：" + FormatBytes(releasedBytes));
        }
        catch (OperationCanceledException)
        {
            ShowInfo("缓存清理已取消");
        }
        catch (Exception exception)
        {
            ShowInfo("缓存清理失败：" + exception.Message);
        }
    }

    public async Task ChangePasswordAsync(string oldPassword, string newPassword)
    {
        // There is no catch here: a rejected old password or a network failure reaches the caller
        // as an exception, and no success notice is shown.
        await _api.ChangePasswordAsync(oldPassword, newPassword, _sessionCts.Token);
        ShowInfo("密码已修改");
    }

    public async Task<UserInfo?> RefreshCurrentUserAsync()
    {
        // When the server returns null, nothing local changes, no notice is shown and the method
        // returns null.
        var user = await _api.GetMeAsync(_sessionCts.Token);
        if (user is not null)
        {
            await UpdateCurrentUserAsync(user);
            ShowInfo("个人资料已刷新");
        }
        return user;
    }

    public async Task UpdateNicknameAsync(string nickname)
    {
        // The local nickname changes only after the server call succeeds. The same CurrentUser
        // object is changed in place and then passed through UpdateCurrentUserAsync so bindings
        // refresh and the stored copy is saved again.
        await _api.UpdateNicknameAsync(nickname, _sessionCts.Token);
        if (CurrentUser is not null)
        {
            CurrentUser.Nickname = nickname;
            await UpdateCurrentUserAsync(CurrentUser);
        }
        ShowInfo("昵称已更新");
    }

    public async Task<string?> PickAndUpdateAvatarAsync()
    {
        var filePath = await _filePicker.PickImageFilePathAsync();
        // A blank path means the picker was dismissed, and the method returns null without any
        // server call.
        if (string.IsNullOrWhiteSpace(filePath))
            return null;

        // The upload must return the new image URL. A blank URL is an error, because
        // UpdateAvatarAsync needs that URL.
        var avatarUrl = await _api.UploadDirectAsync(filePath, "avatar", _sessionCts.Token);
        if (string.IsNullOrWhiteSpace(avatarUrl))
            throw new InvalidOperationException("头像上传成功，但服务端没有返回头像地址。");

        await _api.UpdateAvatarAsync(avatarUrl, _sessionCts.Token);
        if (CurrentUser is not null)
        {
            CurrentUser.Avatar = avatarUrl;
            await UpdateCurrentUserAsync(CurrentUser);
        }
        ShowInfo("头像已更新");
        return avatarUrl;
    }

    private async Task UpdateCurrentUserAsync(UserInfo user)
    {
        // CurrentUserName and AvatarInitial are raised by hand because they are computed from
        // CurrentUser and would not refresh otherwise.
        CurrentUser = user;
        OnPropertyChanged(nameof(CurrentUserName));
        OnPropertyChanged(nameof(AvatarInitial));
        await LoadCurrentUserAvatarAsync(user.Avatar);
        // The user is saved only when a session token exists, so the stored token and the stored
        // profile stay together.
        if (!string.IsNullOrWhiteSpace(_sessionToken))
            await _tokenStore.SaveAsync(_sessionToken, user);
    }

    private async Task LoadCurrentUserAvatarAsync(string? avatarUrl)
    {
        // The URL is trimmed before use, so the cache lookup and the later check on the dispatcher
        // compare the same form of the URL.
        var normalizedUrl = avatarUrl?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(normalizedUrl))
        {
            SetCurrentUserAvatar(null, string.Empty);
            return;
        }

        // _avatarImagesByUrl holds loaded images keyed by trimmed URL, so changing back to an
        // earlier avatar needs no new fetch.
        if (_avatarImagesByUrl.TryGetValue(normalizedUrl, out var cachedImage))
        {
            SetCurrentUserAvatar(cachedImage, normalizedUrl);
            return;
        }

        try
        {
            var image = await _avatarCache.GetAvatarAsync(normalizedUrl, _sessionCts.Token);
            _avatarImagesByUrl[normalizedUrl] = image;
            // The image is applied only if the user's avatar still equals this URL. A slower load
            // for an older avatar therefore cannot overwrite a newer one that finished first.
            await _dispatcher.RunAsync(() =>
            {
                if (string.Equals(CurrentUser?.Avatar?.Trim(), normalizedUrl, StringComparison.Ordinal))
                    SetCurrentUserAvatar(image, normalizedUrl);
            });
        }
        catch
        {
            // Any failure, cancellation included, clears the image but keeps the URL on the user's
            // own messages.
            SetCurrentUserAvatar(null, normalizedUrl);
        }
    }

    private void SetCurrentUserAvatar(ImageSource? image, string avatarUrl)
    {
        _currentUserAvatarImage = image;
        OnPropertyChanged(nameof(CurrentUserAvatarImage));
        RefreshMineMessageAvatars(avatarUrl, image);
    }

    /// <summary>
    /// Applies the user's current avatar URL and image to every message the user sent.
    /// </summary>
    private void RefreshMineMessageAvatars(string avatarUrl, ImageSource? image)
    {
        foreach (var message in Messages.Where(static item => item.IsMine))
        {
            message.SenderAvatarUrl = avatarUrl;
            message.SenderAvatarImage = image;
        }

        // The second loop covers messages that are only in FilteredMessages, so each own message
        // is updated once. Contains scans Messages once for each filtered item.
        foreach (var message in FilteredMessages.Where(item => item.IsMine && !Messages.Contains(item)))
        {
            message.SenderAvatarUrl = avatarUrl;
            message.SenderAvatarImage = image;
        }
    }

    private async Task OpenAttachmentAsync(object? parameter)
    {
        // The parameter is either an AttachmentOpenRequest, which carries a progress sink, or a
        // bare ChatMessage with no progress.
        var request = parameter as AttachmentOpenRequest;
        var message = request?.Message ?? parameter as ChatMessage;
        if (message is null || string.IsNullOrWhiteSpace(message.AttachmentUrl))
            return;

        try
        {
            var localPath = await EnsureAttachmentLocalAsync(message, request?.Progress);
            if (string.IsNullOrWhiteSpace(localPath))
                return;

            await _launcher.OpenUriAsync(localPath);
            // The burn countdown starts only after the file has been handed to the launcher, so a
            // failed download or launch does not start it.
            StartBurnCountdown(message);
        }
        catch (OperationCanceledException)
        {
            ShowInfo("附件下载已取消");
        }
        catch (Exception exception)
        {
            ShowInfo("打开附件失败：" + exception.Message);
        }
    }

    /// <summary>
    /// Gates the open command: it checks HasAttachment on either parameter shape, while
    /// OpenAttachmentAsync itself checks AttachmentUrl.
    /// </summary>
    private static bool CanOpenAttachmentParameter(object? parameter)
    {
        return parameter switch
        {
            AttachmentOpenRequest { Message.HasAttachment: true } => true,
            ChatMessage { HasAttachment: true } => true,
            _ => false
        };
    }

    private async Task<string?> EnsureAttachmentLocalAsync(ChatMessage message, IProgress<double>? progress, bool forceRedownload = false)
    {
        if (string.IsNullOrWhiteSpace(message.AttachmentUrl))
            return null;

        var cachePath = BuildAttachmentDownloadPath(message);
        // A cached file counts as present only when it is longer than zero bytes, so an empty file
        // left behind is downloaded again. A cache hit reports progress 1 at once.
        if (!forceRedownload && File.Exists(cachePath) && new FileInfo(cachePath).Length > 0)
        {
            message.CachedAttachmentPath = cachePath;
            progress?.Report(1);
            return cachePath;
        }

        ShowInfo("正在下载附件...");
        // With forceRedownload the old file is deleted first, so the download always writes a new
        // copy.
        if (forceRedownload && File.Exists(cachePath))
            File.Delete(cachePath);

        await _attachmentDownload.SaveAsync(message.AttachmentUrl, cachePath, progress, _sessionCts.Token);
        message.CachedAttachmentPath = cachePath;
        ShowInfo("附件已下载：" + Path.GetFileName(cachePath));
        return cachePath;
    }

    /// <summary>
    /// Builds a fixed cache path from the message, so opening the same attachment again finds the
    /// earlier download.
    /// </summary>
    private string BuildAttachmentDownloadPath(ChatMessage message)
    {
        var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var downloadsRoot = Path.Combine(userProfile, "Downloads");
        var fallbackRoot = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // Uses the user's Downloads folder when it exists and falls back to Documents.
        var rootPath = Directory.Exists(downloadsRoot) ? downloadsRoot : fallbackRoot;
        var pelnorioRoot = Path.Combine(rootPath, "Pelnorio", "已下载");
        Directory.CreateDirectory(pelnorioRoot);

        var safeFileName = SanitizeFileName(message.AttachmentFileName);
        // The prefix is the message id, or the timestamp when the id is blank, so two attachments
        // with the same name do not collide. For example, id abc with report.pdf gives
        // abc_report.pdf.
        var safePrefix = SanitizeFileName(string.IsNullOrWhiteSpace(message.MessageId) ? message.Timestamp.ToString() : message.MessageId);
        return Path.Combine(pelnorioRoot, safePrefix + "_" + safeFileName);
    }

    private async Task SaveAttachmentAsync(object? parameter)
    {
        if (parameter is not ChatMessage message || string.IsNullOrWhiteSpace(message.AttachmentUrl))
            return;

        try
        {
            var suggestedFileName = BuildAttachmentSaveFileName(message);
            var preferredExtension = ResolveAttachmentSaveExtension(message, suggestedFileName);
            // The suggested name and the filter label share one extension, so the dialog's filter
            // matches the proposed name.
            var savePath = await _filePicker.PickSaveFilePathAsync(
                suggestedFileName,
                BuildAttachmentFileTypeLabel(message, preferredExtension),
                preferredExtension);
            if (string.IsNullOrWhiteSpace(savePath))
                return;

            await SaveAttachmentToPathAsync(message, savePath);

            ShowInfo("附件已下载：" + savePath);
        }
        catch (OperationCanceledException)
        {
            ShowInfo("下载附件已取消");
        }
        catch (Exception exception)
        {
            ShowInfo("下载附件失败：" + exception.Message);
        }
    }

    private async Task SaveAttachmentToPathAsync(ChatMessage message, string destinationPath)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);

        var sourcePath = message.LocalAttachmentPath;
        // A local source file, such as one this client attached itself, is copied instead of
        // downloaded. Only this download path records CachedAttachmentPath.
        if (!string.IsNullOrWhiteSpace(sourcePath) && File.Exists(sourcePath))
        {
            // Paths are compared in full, ignoring case. Copying a file onto itself would let
            // File.Create truncate the source before it is read.
            if (!Path.GetFullPath(sourcePath).Equals(Path.GetFullPath(destinationPath), StringComparison.OrdinalIgnoreCase))
                await CopyLocalAttachmentAsync(sourcePath, destinationPath, _sessionCts.Token);
            return;
        }

        ShowInfo("正在保存附件...");
        await _attachmentDownload.SaveAsync(message.AttachmentUrl, destinationPath, null, _sessionCts.Token);
        message.CachedAttachmentPath = destinationPath;
    }

    private static async Task CopyLocalAttachmentAsync(string sourcePath, string destinationPath, CancellationToken cancellationToken)
    {
        await using var source = File.OpenRead(sourcePath);
        // File.Create overwrites any existing file at the destination, which the save dialog has
        // already let the user confirm.
        await using var destination = File.Create(destinationPath);
        await source.CopyToAsync(destination, cancellationToken);
    }

    private static string BuildAttachmentSaveFileName(ChatMessage message)
    {
        var fileName = SanitizeFileName(message.AttachmentFileName);
        var extension = ResolveAttachmentSaveExtension(message, fileName);
        // An extension is added only when the name has none. For example, an image named photo
        // with no model extension becomes photo.png.
        if (!Path.HasExtension(fileName))
            return fileName + extension;

        return fileName;
    }

    /// <summary>
    /// Picks the extension in this order: the file name's own extension, then the message's
    /// AttachmentExtension, then a default by message type (.png, .mp4, otherwise .bin).
    /// </summary>
    private static string ResolveAttachmentSaveExtension(ChatMessage message, string fileName)
    {
        var pathExtension = Path.GetExtension(fileName);
        if (!string.IsNullOrWhiteSpace(pathExtension))
            return pathExtension;

        var modelExtension = message.AttachmentExtension;
        if (!string.IsNullOrWhiteSpace(modelExtension))
            return modelExtension;

        return message.NormalizedMessageType switch
        {
            "image" => ".png",
            "video" => ".mp4",
            _ => ".bin"
        };
    }

    private static string BuildAttachmentFileTypeLabel(ChatMessage message, string extension)
    {
        var label = message.NormalizedMessageType switch
        {
            "image" => "图片",
            "video" => "视频",
            "file" => "附件",
            _ => "文件"
        };
        // Produces a dialog label such as the image label followed by (*.png), using the extension
        // that was resolved.
        return $"{label} (*{extension})";
    }

    private async Task ShowAttachmentInFolderAsync(object? parameter)
    {
        if (parameter is not ChatMessage message || !message.HasAttachment)
            return;

        try
        {
            // The folder view needs the file on disk, so the attachment is downloaded first when
            // it is not cached.
            var localPath = await EnsureAttachmentLocalAsync(message, null);
            if (string.IsNullOrWhiteSpace(localPath))
                return;
            await _launcher.ShowInFolderAsync(localPath);
        }
        catch (OperationCanceledException)
        {
            ShowInfo("附件下载已取消");
        }
        catch (Exception exception)
        {
            ShowInfo("打开文件夹失败：" + exception.Message);
        }
    }

    /// <summary>
    /// Runs synchronously and returns a completed task so it matches the async command signature.
    /// </summary>
    private Task CopyMessageAsync(object? parameter)
    {
        if (parameter is not ChatMessage message || string.IsNullOrWhiteSpace(message.TextContent))
            return Task.CompletedTask;

        var package = new DataPackage();
        package.SetText(message.TextContent);
        Clipboard.SetContent(package);
        ShowInfo("消息文本已复制");
        return Task.CompletedTask;
    }

    private async Task CopyImageAsync(object? parameter)
    {
        if (parameter is not ChatMessage { IsImage: true } message || string.IsNullOrWhiteSpace(message.AttachmentUrl))
            return;

        try
        {
            await _clipboardAttachment.CopyImageAsync(message.AttachmentUrl, _sessionCts.Token);
            ShowInfo("图片已复制");
        }
        catch (OperationCanceledException)
        {
            ShowInfo("复制图片已取消");
        }
        catch (Exception exception)
        {
            ShowInfo("复制图片失败：" + exception.Message);
        }
    }

    private Task CopyAttachmentAsync(object? parameter)
    {
        if (parameter is not ChatMessage message || string.IsNullOrWhiteSpace(message.AttachmentUrl))
            return Task.CompletedTask;

        // Puts the attachment URL on the clipboard as text, not the file itself.
        var package = new DataPackage();
        package.SetText(message.AttachmentUrl);
        Clipboard.SetContent(package);
        ShowInfo("附件链接已复制");
        return Task.CompletedTask;
    }

    public CallState CallState => _callState;

    /// <summary>
    /// Calls are one-to-one only: group, guest and system-notification conversations are excluded,
    /// and so is any time a call is already active.
    /// </summary>
    public bool CanStartCall =>
        IsConnected &&
        CurrentUser is not null &&
        SelectedConversation is not null &&
        !SelectedConversation.IsGroup &&
        !SelectedConversation.IsGuest &&
        !SelectedConversation.IsSystemNotification &&
        !CallState.IsActive;

    private async Task StartAudioCallAsync()
    {
        await StartOutgoingCallAsync(CallMediaType.Audio);
    }

    private async Task StartVideoCallAsync()
    {
        await StartOutgoingCallAsync(CallMediaType.Video);
    }

    private async Task StartOutgoingCallAsync(CallMediaType mediaType)
    {
        // Starts empty so the catch blocks can tell whether this attempt ever took over
        // _callState.
        var callId = string.Empty;
        try
        {
            if (!CanStartCall || CurrentUser is null || SelectedConversation is null)
            {
                ShowInfo("当前会话不能发起通话");
                return;
            }

            var peerUid = SelectedConversation.TargetId;
            var peerName = SelectedConversation.DisplayName;
            var myUid = CurrentUser.UserId;
            var myName = CurrentUser.DisplayName;
            var deviceId = DeviceIdentity.GetDeviceId();
            // The channel id joins the current Unix milliseconds with both user ids, for example
            // call_<ms>_12_34. The server may replace it later.
            var channelId = $"call_{DateTimeOffset.Now.ToUnixTimeMilliseconds()}_{myUid}_{peerUid}";
            callId = Guid.NewGuid().ToString("N");

            // The call state is reset and filled before any await, and the ringtone starts before
            // the token request, so the user sees and hears the call at once.
            _callState.Reset();
            _callState.Phase = CallPhase.Outgoing;
            _callState.MediaType = mediaType;
            _callState.CallId = callId;
            _callState.ChannelId = channelId;
            _callState.PeerUid = peerUid;
            _callState.PeerName = peerName;
            _callState.Status = "正在准备通话...";
            _callState.SpeakerOn = mediaType == CallMediaType.Video;
            NotifyCallStateChanged();
            _callRingtone.PlayLoop();

            var rtcToken = await _api.GetRtcTokenAsync(channelId, myUid, peerUid, _sessionCts.Token);
            if (rtcToken is null || string.IsNullOrWhiteSpace(rtcToken.AppId))
                throw new InvalidOperationException("RTC Token 获取失败");
            // The token request awaits, and during it the user may cancel or another call may
            // replace the state. If this callId no longer owns the state, or the phase has moved
            // on, the attempt ends silently.
            if (!string.Equals(_callState.CallId, callId, StringComparison.Ordinal) ||
                _callState.Phase != CallPhase.Outgoing)
            {
                return;
            }

            // A channel id returned by the server replaces the local one, and the invite below
            // uses the server's value.
            _callState.ChannelId = string.IsNullOrWhiteSpace(rtcToken.ChannelId) ? channelId : rtcToken.ChannelId;
            _callState.AppId = rtcToken.AppId ?? string.Empty;
            _callState.Token = rtcToken.CallerToken ?? string.Empty;
            _callState.RingSecondsLeft = 30;
            _callState.Status = "等待对方接听...";
            NotifyCallStateChanged();
            // 先启动超时计时，避免发送信令时的网络等待导致主叫端无超时感知。
            StartOutgoingCountdown();

            // The callee token goes out under several field names. When the server gave no callee
            // token, the caller token is sent in its place.
            await _realtime.SendCallSignalAsync("CALL_INVITE", new
            {
                callId,
                fromUid = myUid,
                toUid = peerUid,
                peerNick = peerName,
                appId = rtcToken.AppId,
                channelId = _callState.ChannelId,
                token = string.IsNullOrWhiteSpace(rtcToken.CalleeToken)
                    ? rtcToken.CallerToken
                    : rtcToken.CalleeToken,
                tokenPeer = string.IsNullOrWhiteSpace(rtcToken.CalleeToken)
                    ? rtcToken.CallerToken
                    : rtcToken.CalleeToken,
                callerToken = rtcToken.CallerToken,
                tokenSelf = rtcToken.CallerToken,
                calleeToken = rtcToken.CalleeToken,
                fromNick = myName,
                deviceId,
                fromDeviceId = deviceId,
                platform = "windows",
                mediaType = mediaType == CallMediaType.Video ? "video" : "audio"
            });
        }
        catch (OperationCanceledException)
        {
            // A newer call that started meanwhile is not this attempt's to reset.
            if (string.Equals(_callState.CallId, callId, StringComparison.Ordinal))
                await ResetCallAsync();
        }
        catch (Exception exception)
        {
            // The failure status is written only if this attempt still owns the call state, and it
            // stays visible for 1200 ms before the reset.
            if (!string.IsNullOrWhiteSpace(callId) &&
                string.Equals(_callState.CallId, callId, StringComparison.Ordinal))
            {
                _callState.Status = "发起通话失败：" + exception.Message;
                NotifyCallStateChanged();
                await Task.Delay(1200);
            }

            ShowInfo("发起通话失败：" + exception.Message);
            AddEvent("CALL_INVITE failed: " + exception.Message);
            // Checked again after the delay: a newer call that started meanwhile is left alone.
            if (string.Equals(_callState.CallId, callId, StringComparison.Ordinal))
                await ResetCallAsync();
        }
    }

    public void ReportCallWindowFailure(string message)
    {
        ShowInfo("打开通话窗口失败：" + message);
        AddEvent("CALL_WINDOW failed: " + message);
        // The reset runs without being awaited, so this method returns at once.
        _ = ResetCallAsync();
    }

    private async Task AcceptCallAsync()
    {
        // Acceptance is possible only while an invite is ringing and a user is signed in.
        if (_callState.Phase != CallPhase.Ringing || CurrentUser is null)
            return;

        // Both countdowns and the ringtone stop before the accept is sent, so a timeout cannot end
        // the call while signaling is in progress.
        StopIncomingCountdown();
        StopOutgoingCountdown();
        _callRingtone.Stop();
        // The phase stays Connecting until CALL_START arrives, and HandleCallStartAsync then joins
        // the RTC channel.
        _callState.Phase = CallPhase.Connecting;
        _callState.Status = "已接听，等待建立通话...";
        NotifyCallStateChanged();

        await _realtime.SendCallSignalAsync("CALL_ACCEPT", new
        {
            callId = _callState.CallId,
            channelId = _callState.ChannelId,
            appId = _callState.AppId,
            token = _callState.Token,
            uid = CurrentUser.UserId,
            deviceId = DeviceIdentity.GetDeviceId(),
            answeredDeviceId = DeviceIdentity.GetDeviceId(),
            platform = "windows",
            deviceType = "windows",
            mediaType = _callState.MediaType == CallMediaType.Video ? "video" : "audio"
        });
    }

    private async Task RejectCallAsync()
    {
        if (!_callState.IsActive)
            return;

        _callRingtone.Stop();
        await _realtime.SendCallSignalAsync("CALL_REJECT", new { callId = _callState.CallId, channelId = _callState.ChannelId });
        // A rejected call is recorded with zero seconds.
        await WriteCallRecordAsync("已拒绝" + _callState.MediaLabel, 0, isError: true);
        await ResetCallAsync();
    }

    private async Task CancelOrHangupCallAsync()
    {
        if (!_callState.IsActive)
            return;

        _callRingtone.Stop();
        // The phase is read before any await, so the label and the signal follow the state at the
        // moment of the click.
        var phase = _callState.Phase;
        if (phase is CallPhase.Outgoing or CallPhase.Connecting or CallPhase.Ringing)
        {
            await _realtime.SendCallSignalAsync("CALL_CANCEL", new { callId = _callState.CallId, toUid = _callState.PeerUid });
            // An outgoing call records a cancelled label, while Connecting and Ringing record a
            // not-connected label. Only the Ringing case is written with isError false.
            var label = phase == CallPhase.Outgoing ? "已取消" + _callState.MediaLabel : _callState.MediaLabel + "未接通";
            await WriteCallRecordAsync(label, 0, isError: phase != CallPhase.Ringing);
        }
        else if (phase == CallPhase.InCall)
        {
            // Only an established call sends CALL_HANGUP and records its elapsed seconds. Any
            // other active phase is just reset.
            await _realtime.SendCallSignalAsync("CALL_HANGUP", new { callId = _callState.CallId, channelId = _callState.ChannelId });
            await WriteCallRecordAsync(_callState.MediaLabel, _callState.Seconds, isError: true);
        }
        await ResetCallAsync();
    }

    private async Task ToggleCallMicAsync()
    {
        if (!_callState.IsActive)
            return;
        // The local flag changes before the RTC call, so the state shows the new setting even
        // while that call is still running.
        _callState.MicMuted = !_callState.MicMuted;
        await _rtc.MuteMicAsync(_callState.MicMuted);
    }

    private async Task ToggleCallCameraAsync()
    {
        // Guarded by CanToggleCamera rather than IsActive.
        if (!_callState.CanToggleCamera)
            return;
        _callState.CameraMuted = !_callState.CameraMuted;
        await _rtc.MuteCameraAsync(_callState.CameraMuted);
    }

    private async Task ToggleCallSpeakerAsync()
    {
        if (!_callState.IsActive)
            return;
        _callState.SpeakerOn = !_callState.SpeakerOn;
        await _rtc.SetSpeakerAsync(_callState.SpeakerOn);
    }

    private void Realtime_CallSignalReceived(CallSignalEvent signal)
    {
        // Realtime events are moved onto the UI dispatcher so every change to the call state runs
        // there. The returned task is not awaited.
        _dispatcher.RunAsync(() => HandleCallSignalAsync(signal));
    }

    private async Task HandleCallSignalAsync(CallSignalEvent signal)
    {
        // The type is upper-cased, so signal names match regardless of case. Unknown types are
        // ignored.
        switch (signal.Type.ToUpperInvariant())
        {
            case "CALL_INVITE":
                await HandleIncomingCallInviteAsync(signal.Data);
                break;
            case "CALL_ACCEPT":
                // The accept only stops the outgoing countdown and updates the status; the join
                // waits for CALL_START.
                if (_callState.CallId != signal.Data.CallId)
                    break;
                StopOutgoingCountdown();
                _callState.Status = "对方已接听，正在建立通话...";
                NotifyCallStateChanged();
                break;
            case "CALL_START":
                await HandleCallStartAsync(signal.Data);
                break;
            case "CALL_INVITE_ACK":
                HandleCallInviteAck(signal.Data);
                break;
            case "CALL_CANCEL":
                // A late cancel of an earlier call must not end the current one.
                if (_callState.CallId != signal.Data.CallId)
                    break;
                await EndRemoteCallAsync("对方已取消", "未接" + _callState.MediaLabel);
                break;
            case "CALL_REJECT" or "CALL_REJECTED":
                // HandleOutgoingOffline gets this signal first; when it returns true, the call is
                // not ended here.
                if (HandleOutgoingOffline(signal.Data))
                    break;
                await EndRemoteCallAsync("对方已拒绝", "已拒绝" + _callState.MediaLabel);
                break;
            case "CALL_BUSY":
                await EndRemoteCallAsync("对方忙线中", _callState.MediaLabel + "未接通");
                break;
            case "CALL_HANGUP" or "CALL_END":
                // Seconds are recorded only when the call was already in progress; otherwise zero.
                await EndRemoteCallAsync("通话已结束", _callState.MediaLabel,
                    _callState.Phase == CallPhase.InCall ? _callState.Seconds : 0);
                break;
        }
    }

    private async Task HandleIncomingCallInviteAsync(CallSignalData data)
    {
        // While any call is active, a new invite gets CALL_BUSY and the current state is left
        // untouched.
        if (_callState.IsActive)
        {
            await _realtime.SendCallSignalAsync("CALL_BUSY", new { callId = data.CallId });
            return;
        }

        var mediaType = data.EffectiveMediaType;
        _callState.Reset();
        _callState.Phase = CallPhase.Ringing;
        _callState.MediaType = mediaType;
        _callState.CallId = data.CallId;
        _callState.ChannelId = data.ChannelId;
        _callState.AppId = data.AppId;
        // Takes the first non-empty token, starting with the callee token. The caller sends the
        // callee token under several names, so any of them will do.
        _callState.Token = FirstNonEmpty(data.CalleeToken, data.TokenSelf, data.Token, data.TokenPeer);
        _callState.GslbServer = data.GslbServer;
        _callState.PeerUid = data.FromUid;
        _callState.PeerName = FirstNonEmpty(data.FromNick, data.PeerNick, "对方");
        _callState.Status = mediaType == CallMediaType.Video ? "视频来电" : "语音来电";
        _callState.RingSecondsLeft = 30;
        _callState.SpeakerOn = mediaType == CallMediaType.Video;
        NotifyCallStateChanged();
        _callRingtone.PlayLoop();
        StartIncomingCountdown();
        // The notification points to the private conversation built from both user ids.
        // CurrentUser is asserted to be non-null here.
        NotifyDesktop(_callState.PeerName, _callState.Status, ConvIdUtil.BuildPrivate(CurrentUser!.UserId, data.FromUid));
    }

    private async Task HandleCallStartAsync(CallSignalData data)
    {
        if (!_callState.IsActive)
            return;
        // A CALL_START without a call id is still accepted; one with a different id is ignored.
        if (!string.IsNullOrWhiteSpace(data.CallId) && _callState.CallId != data.CallId)
            return;

        var answeredDeviceId = FirstNonEmpty(data.AnsweredDeviceId, data.DeviceId);
        // If a ringing invite was answered on another device, this client shows that status and
        // resets after 600 ms without joining.
        if (_callState.Phase == CallPhase.Ringing &&
            !string.IsNullOrWhiteSpace(answeredDeviceId) &&
            !string.Equals(answeredDeviceId, DeviceIdentity.GetDeviceId(), StringComparison.OrdinalIgnoreCase))
        {
            _callState.Status = "已在其他设备接听";
            NotifyCallStateChanged();
            await ResetCallAsync(600);
            return;
        }

        StopIncomingCountdown();
        StopOutgoingCountdown();
        _callRingtone.Stop();
        _callState.Phase = CallPhase.Connecting;
        // Values from the signal replace the stored ones only when they are non-empty, and the
        // peer uid only when it is positive, so a partial start message keeps what the invite
        // gave.
        _callState.AppId = FirstNonEmpty(data.AppId, _callState.AppId);
        _callState.ChannelId = FirstNonEmpty(data.ChannelId, _callState.ChannelId);
        _callState.Token = ResolveSelfToken(data);
        _callState.GslbServer = FirstNonEmpty(data.GslbServer, _callState.GslbServer);
        if (data.PeerUid > 0)
            _callState.PeerUid = data.PeerUid;
        _callState.PeerName = FirstNonEmpty(data.PeerNick, _callState.PeerName);
        _callState.Status = "正在加入通话...";
        NotifyCallStateChanged();
        await JoinRtcAsync();
    }
}
