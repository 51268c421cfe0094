/*
 * Runs one-to-one audio and video calls: the call window's commands, ring countdowns on both
 * sides, the in-call duration timer, joining and leaving the RTC channel, and a call-record
 * message in the private chat when a call ends. Everything reads and writes the shared _callState.
 * Most async paths capture _callState.CallId first and give up if it has changed, so a late
 * callback from an ended call does not touch a newer one. Countdown and timer loops wait on
 * background delays with tokens linked to _sessionCts and apply their changes through _dispatcher.
 */
using System.Text.Json;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.Utilities;
using Microsoft.UI.Xaml;
using Rtc;

namespace DraviNia.ViewModels;

public sealed partial class ShellViewModel
{
    private readonly CallState _callState;
    private readonly RtcEngine _rtc;
    private readonly CallRingtonePlayer _callRingtone;

    public AsyncRelayCommand StartAudioCallCommand { get; private set; } = null!;
    public AsyncRelayCommand StartVideoCallCommand { get; private set; } = null!;
    // The call window's buttons.
    public AsyncRelayCommand AcceptCallCommand { get; private set; } = null!;
    public AsyncRelayCommand RejectCallCommand { get; private set; } = null!;
    public AsyncRelayCommand CancelOrHangupCallCommand { get; private set; } = null!;
    public AsyncRelayCommand ToggleCallMicCommand { get; private set; } = null!;
    public AsyncRelayCommand ToggleCallCameraCommand { get; private set; } = null!;
    public AsyncRelayCommand ToggleCallSpeakerCommand { get; private set; } = null!;

    /// <summary>
    /// Must run before NotifyCallStateChanged is first called, since that raises CanExecuteChanged
    /// on the start commands, which are null until set here.
    /// </summary>
    private void InitializeCallCommands()
    {
        StartAudioCallCommand = new AsyncRelayCommand(StartAudioCallAsync, () => CanStartCall);
        StartVideoCallCommand = new AsyncRelayCommand(StartVideoCallAsync, () => CanStartCall);
        AcceptCallCommand = new AsyncRelayCommand(AcceptCallAsync);
        RejectCallCommand = new AsyncRelayCommand(RejectCallAsync);
        CancelOrHangupCallCommand = new AsyncRelayCommand(CancelOrHangupCallAsync);
        ToggleCallMicCommand = new AsyncRelayCommand(ToggleCallMicAsync);
        ToggleCallCameraCommand = new AsyncRelayCommand(ToggleCallCameraAsync);
        ToggleCallSpeakerCommand = new AsyncRelayCommand(ToggleCallSpeakerAsync);
    }

    /// <summary>Call buttons belong to private chats with a friend; groups, guests and notices get none.</summary>
    public Visibility CallActionVisibility =>
        SelectedConversation is { IsGroup: false, IsGuest: false, IsSystemNotification: false }
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// True only for an active call whose peer is the open private conversation's TargetId; with a
    /// group or another friend open the banner is hidden and its texts are empty.
    /// </summary>
    private bool IsCallWithSelectedConversation =>
        _callState.IsActive && SelectedConversation is { IsGroup: false } conversation && conversation.TargetId == _callState.PeerUid;

    public Visibility CurrentConversationCallBannerVisibility =>
        IsCallWithSelectedConversation ? Visibility.Visible : Visibility.Collapsed;

    public string CurrentConversationCallBannerText => IsCallWithSelectedConversation ? _callState.PrimaryStatus : "";

    /// <summary>
    /// While ringing only the media label shows; once in the call the running duration label is
    /// appended.
    /// </summary>
    public string CurrentConversationCallBannerDetail => !IsCallWithSelectedConversation
        ? ""
        : _callState.IsInCall ? $"{_callState.MediaLabel} {_callState.DurationLabel}" : _callState.MediaLabel;

    public string CurrentConversationCallIconGlyph => _callState.IsVideo ? "\uE714" : "\uE720";

    /// <summary>
    /// Raised on every countdown and timer tick, so the banner's countdown and duration text stay
    /// current.
    /// </summary>
    private void RaiseCallBannerChanged()
    {
        OnPropertyChanged(nameof(CurrentConversationCallBannerVisibility));
        OnPropertyChanged(nameof(CurrentConversationCallBannerText));
        OnPropertyChanged(nameof(CurrentConversationCallBannerDetail));
        OnPropertyChanged(nameof(CurrentConversationCallIconGlyph));
    }

    private void NotifyCallStateChanged()
    {
        OnPropertyChanged(nameof(CallState));
        OnPropertyChanged(nameof(CanStartCall));
        RaiseCallBannerChanged();
        StartAudioCallCommand.RaiseCanExecuteChanged();
        StartVideoCallCommand.RaiseCanExecuteChanged();
    }

    // ---------------- 计时 ----------------

    /// <summary>The callee rings for RingSecondsLeft seconds; unanswered, the call ends as missed.</summary>
    private void StartIncomingCountdown()
    {
        // Cancels any earlier incoming countdown first so only one runs; the new source is linked
        // to the session token, so ending the session stops it too.
        StopIncomingCountdown();
        _incomingCallCts = CancellationTokenSource.CreateLinkedTokenSource(_sessionCts.Token);
        // Fire-and-forget; the timeout callback runs on the dispatcher once RingSecondsLeft
        // reaches zero, and not at all if the call id changes or the token is cancelled first.
        _ = RunCountdownAsync(_incomingCallCts.Token, _callState.CallId, async () =>
        {
            _callRingtone.Stop();
            // The callee tells the caller that the invite timed out, then ends its own side as a
            // missed call.
            await _realtime.SendCallSignalAsync("CALL_REJECT", new { callId = _callState.CallId, channelId = _callState.ChannelId, reason = "timeout" });
            await EndRemoteCallAsync("未接听", "未接" + _callState.MediaLabel);
        });
    }

    private void StopIncomingCountdown()
    {
        _incomingCallCts?.Cancel();
        _incomingCallCts = null;
    }

    /// <summary>The caller waits RingSecondsLeft seconds for an answer, then cancels the invite.</summary>
    private void StartOutgoingCountdown()
    {
        StopOutgoingCountdown();
        _outgoingCallCts = CancellationTokenSource.CreateLinkedTokenSource(_sessionCts.Token);
        // Same loop as the incoming side, but the caller sends a cancel addressed by the peer's
        // uid instead of a reject.
        _ = RunCountdownAsync(_outgoingCallCts.Token, _callState.CallId, async () =>
        {
            _callRingtone.Stop();
            await _realtime.SendCallSignalAsync("CALL_CANCEL", new { callId = _callState.CallId, toUid = _callState.PeerUid, reason = "timeout" });
            await EndRemoteCallAsync("对方无应答", _callState.MediaLabel + "未接通");
        });
    }

    private void StopOutgoingCountdown()
    {
        _outgoingCallCts?.Cancel();
        _outgoingCallCts = null;
    }

    /// <summary>
    /// Ticks once a second. The decrement runs on the dispatcher and only while the call is still
    /// callId, so a countdown left from an earlier call neither counts down nor fires; with
    /// RingSecondsLeft at 30, onTimeout runs after about 30 ticks. Cancelling the token ends the
    /// loop silently.
    /// </summary>
    private async Task RunCountdownAsync(CancellationToken token, string callId, Func<Task> onTimeout)
    {
        try
        {
            while (_callState.RingSecondsLeft > 0)
            {
                await Task.Delay(1000, token);
                await _dispatcher.RunAsync(() =>
                {
                    if (_callState.CallId == callId)
                        _callState.RingSecondsLeft--;
                    RaiseCallBannerChanged();
                });
                // Checked after the dispatcher step, so a call that ended or was replaced while
                // ringing stops the loop without running onTimeout.
                if (_callState.CallId != callId)
                    return;
            }
            await _dispatcher.RunAsync(onTimeout);
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Replaces any earlier timer. Seconds grows by one each second on the dispatcher until
    /// ResetCallAsync cancels _callTimerCts or the session ends; JoinRtcAsync zeroes Seconds before
    /// starting it.
    /// </summary>
    private void StartCallTimer()
    {
        _callTimerCts?.Cancel();
        _callTimerCts = CancellationTokenSource.CreateLinkedTokenSource(_sessionCts.Token);
        var token = _callTimerCts.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                while (true)
                {
                    await Task.Delay(1000, token);
                    await _dispatcher.RunAsync(() =>
                    {
                        _callState.Seconds++;
                        RaiseCallBannerChanged();
                    });
                }
            }
            catch (OperationCanceledException)
            {
            }
        }, token);
    }

    // ---------------- 信令 ----------------

    /// <summary>The server has passed the invite on; the callee's devices are ringing.</summary>
    private void HandleCallInviteAck(CallSignalData data)
    {
        // Ignored unless this side is the caller still waiting; a signal naming another call id is
        // dropped, but one with no call id is accepted.
        if (_callState.Phase != CallPhase.Outgoing || (!string.IsNullOrWhiteSpace(data.CallId) && data.CallId != _callState.CallId))
            return;
        // The server may set the channel here; when it sends none the existing channel is kept.
        if (!string.IsNullOrWhiteSpace(data.ChannelId))
            _callState.ChannelId = data.ChannelId;
        _callState.Status = "对方响铃中...";
        NotifyCallStateChanged();
    }

    /// <summary>
    /// A reject that says the callee is offline ends the outgoing call with its own notice;
    /// returns false for any other reject.
    /// </summary>
    private bool HandleOutgoingOffline(CallSignalData data)
    {
        // The reason is matched without regard to case. The ending is fire-and-forget, so true is
        // returned before the record message and the reset are done.
        if (_callState.Phase != CallPhase.Outgoing || !string.Equals(data.Reason, "offline", StringComparison.OrdinalIgnoreCase))
            return false;
        _ = EndRemoteCallAsync("对方不在线", _callState.MediaLabel + "未接通");
        return true;
    }

    /// <summary>The token for this side: tokenSelf, else the caller's or callee's token by my role, else token.</summary>
    private string ResolveSelfToken(CallSignalData data)
    {
        // Without a signed-in user myUid is 0. The role token is chosen by which side of the
        // signal carries this user's uid, and is passed second, after TokenSelf and before the
        // generic and stored tokens.
        var myUid = CurrentUser?.UserId ?? 0;
        var roleToken = data.CallerUid == myUid ? data.CallerToken
            : data.CalleeUid == myUid ? data.CalleeToken
            : "";
        return FirstNonEmpty(data.TokenSelf, roleToken, data.Token, _callState.Token);
    }

    private async Task JoinRtcAsync()
    {
        // Captured before the join, which can take a while; if the call was ended or replaced
        // meanwhile, the join's outcome is dropped.
        var callId = _callState.CallId;
        try
        {
            await _rtc.JoinChannelAsync(_callState.AppId, _callState.ChannelId, _callState.Token, CurrentUser?.UserId ?? 0, _callState.GslbServer, _callState.IsVideo);
            if (_callState.CallId != callId)
                return;
            await _rtc.SetSpeakerAsync(_callState.SpeakerOn);
            // Setting InCall here is what lets ApplyCallVideoWindows configure video, so windows
            // handed over earlier are applied right after.
            _callState.Phase = CallPhase.InCall;
            _callState.Status = "通话中";
            _callState.Seconds = 0;
            StartCallTimer();
            ApplyCallVideoWindows();
        }
        catch (Exception exception)
        {
            if (_callState.CallId != callId)
                return;
            // A join failure keeps the current phase and only flags RtcUnavailable with the error
            // in Status; the call is not hung up here.
            _callState.RtcUnavailable = true;
            _callState.Status = "音视频服务不可用：" + exception.Message;
            AddEvent("RTC_JOIN failed: " + exception.Message);
        }
        // Reached after success or a handled failure of the same call, but not when the call id
        // changed.
        NotifyCallStateChanged();
    }

    /// <summary>The call window's video surfaces (remote, local); set up on the engine once a video call is joined.</summary>
    public void SetCallVideoWindows(nint remote, nint local)
    {
        (_remoteVideoHwnd, _localVideoHwnd) = (remote, local);
        // Window handles may arrive before or after the join; whichever comes last triggers the
        // engine setup.
        ApplyCallVideoWindows();
    }

    /// <summary>Gives the engine each video window (and the remote user) that differs from what it was last given.</summary>
    private void ApplyCallVideoWindows()
    {
        if (_callState.Phase != CallPhase.InCall || !_callState.IsVideo)
            return;
        // The configured fields remember what the engine was last given, so repeat calls with the
        // same handles do nothing; ResetCallAsync zeroes them so the next call configures again.
        if (_configuredLocalVideoHwnd != _localVideoHwnd)
            _rtc.SetupLocalVideo(_configuredLocalVideoHwnd = _localVideoHwnd);
        // The remote view is set up again when either its window or the peer uid changes.
        if (_configuredRemoteVideoHwnd != _remoteVideoHwnd || _configuredRemoteVideoUid != _callState.PeerUid)
            _rtc.SetupRemoteVideo(_configuredRemoteVideoUid = _callState.PeerUid, _configuredRemoteVideoHwnd = _remoteVideoHwnd);
    }

    // ---------------- 结束 ----------------

    /// <summary>The other side (or the server) ended the call: show why, record it, then reset.</summary>
    private async Task EndRemoteCallAsync(string status, string recordLabel, int seconds = 0)
    {
        // Nothing happens when _callState is not active, so no record is written for it.
        if (!_callState.IsActive)
            return;
        _callRingtone.Stop();
        StopIncomingCountdown();
        StopOutgoingCountdown();
        _callState.Status = status;
        NotifyCallStateChanged();
        // Recorded as coming from the peer (fromMe false), with the duration appended when seconds
        // is positive.
        await AddCallRecordMessageAsync(seconds, FormatCallRecord(recordLabel, seconds), fromMe: false);
        // The status stays visible for 1200 ms before the reset, which skips itself if a new call
        // started in that time.
        await ResetCallAsync(1200);
    }

    /// <summary>A call-record line in the chat for an ending this side caused; failures are logged as such.</summary>
    private async Task WriteCallRecordAsync(string label, int seconds, bool isError)
    {
        // Only error endings are logged as events; the record line is written either way.
        if (isError)
            AddEvent($"CALL_END {label} {seconds}s");
        await AddCallRecordMessageAsync(seconds, FormatCallRecord(label, seconds), fromMe: true);
    }

    /// <summary>
    /// Integer minutes and seconds, each two digits: 125 seconds gives the label followed by 02:05,
    /// and 0 seconds gives the label alone.
    /// </summary>
    private static string FormatCallRecord(string label, int seconds) =>
        seconds > 0 ? $"{label} {seconds / 60:00}:{seconds % 60:00}" : label;

    private async Task ResetCallAsync(int delayMs = 0)
    {
        // Captured before the delay, so a call that started during it is compared against this id.
        var callId = _callState.CallId;
        if (delayMs > 0)
            await Task.Delay(delayMs);
        // A new call may have started during the delay; it is not reset.
        if (_callState.CallId != callId)
            return;
        StopIncomingCountdown();
        StopOutgoingCountdown();
        _callTimerCts?.Cancel();
        _callTimerCts = null;
        _callRingtone.Stop();
        try
        {
            // A failure to leave is only logged, and the rest of the reset still runs.
            await _rtc.LeaveChannelAsync();
        }
        catch (Exception exception)
        {
            AddEvent("RTC_LEAVE failed: " + exception.Message);
        }
        (_remoteVideoHwnd, _localVideoHwnd, _configuredRemoteVideoHwnd, _configuredLocalVideoHwnd, _configuredRemoteVideoUid) = (0, 0, 0, 0, 0);
        // The handles and the configured cache are zeroed just before the state reset.
        _callState.Reset();
        NotifyCallStateChanged();
    }

    // ---------------- 通话记录消息 ----------------

    private async Task AddCallRecordMessageAsync(int durationSeconds, string content, bool fromMe)
    {
        // No record without a signed-in user or a positive peer uid.
        if (CurrentUser == null || CallState.PeerUid <= 0)
        {
            return;
        }

        // Built from both uids, so the record lands in the same private conversation as the chat
        // messages with that friend.
        var convId = ConvIdUtil.BuildPrivate(CurrentUser.UserId, CallState.PeerUid);
        var payload = new
        {
            callId = CallState.CallId,
            channelId = CallState.ChannelId,
            mediaType = CallState.MediaType == CallMediaType.Video ? "video" : "audio",
            durationSeconds,
            content
        };

        // From and To swap with fromMe, so a record of an ending caused by the peer shows as
        // received; the message type follows the call's media type.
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

        // The conversation preview is updated and stored only when the conversation is in the
        // list; the message itself is saved either way.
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
            // Shown right away only when that conversation is open.
            AddMessageToCurrentView(message);
        }

        await _chatRepository.SaveMessageAsync(message);
        NotifyConversationListStateChanged();
    }
}
