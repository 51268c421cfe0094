// Stand-in for the RTC media engine, a device and renderer SDK that cannot be had here. It holds only what the call code
// in ViewModels/ShellViewModel.cs needs (join and leave a channel, mute microphone and camera, speaker, the windows the
// local and remote video render into) and keeps that state so it can be read back. It opens no device and carries no
// media: joining succeeds at once when the channel parameters are complete.
namespace Rtc;

public sealed class RtcEngine : IDisposable
{
    public bool IsJoined { get; private set; }
    public string AppId { get; private set; } = "";
    public string ChannelId { get; private set; } = "";
    public long Uid { get; private set; }
    public bool IsVideo { get; private set; }
    public bool MicMuted { get; private set; }
    public bool CameraMuted { get; private set; }
    public bool SpeakerOn { get; private set; }
    public nint LocalVideoHandle { get; private set; }
    public nint RemoteVideoHandle { get; private set; }
    public long RemoteVideoUid { get; private set; }

    /// <summary>Joins the channel with the token the server issued; leaves a channel joined before.</summary>
    public async Task JoinChannelAsync(string appId, string channelId, string token, long uid, string? gslbServer, bool video)
    {
        if (string.IsNullOrWhiteSpace(appId) || string.IsNullOrWhiteSpace(channelId) || string.IsNullOrWhiteSpace(token) || uid <= 0)
            throw new InvalidOperationException("RTC 参数不完整，无法加入通话");
        if (IsJoined) await LeaveChannelAsync();
        (AppId, ChannelId, Uid, IsVideo, IsJoined) = (appId, channelId, uid, video, true);
    }

    /// <summary>Leaves the channel and forgets the video windows and mute states.</summary>
    public Task LeaveChannelAsync()
    {
        (IsJoined, AppId, ChannelId, Uid, IsVideo) = (false, "", "", 0, false);
        (MicMuted, CameraMuted, SpeakerOn) = (false, false, false);
        (LocalVideoHandle, RemoteVideoHandle, RemoteVideoUid) = (0, 0, 0);
        return Task.CompletedTask;
    }

    public Task MuteMicAsync(bool muted)
    {
        MicMuted = muted;
        return Task.CompletedTask;
    }

    public Task MuteCameraAsync(bool muted)
    {
        CameraMuted = muted;
        return Task.CompletedTask;
    }

    public Task SetSpeakerAsync(bool on)
    {
        SpeakerOn = on;
        return Task.CompletedTask;
    }

    /// <summary>The window the local camera preview renders into; 0 stops it.</summary>
    public void SetupLocalVideo(nint hwnd) => LocalVideoHandle = hwnd;

    /// <summary>The window the given remote user's video renders into; 0 stops it.</summary>
    public void SetupRemoteVideo(long uid, nint hwnd) => (RemoteVideoUid, RemoteVideoHandle) = (uid, hwnd);

    public void Dispose() => LeaveChannelAsync();
}
