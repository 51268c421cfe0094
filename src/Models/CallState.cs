/*
 * Holds the bindable state of one call: phase, media type, channel parameters, peer, status text,
 * timers and device toggles. The setters on Phase, MediaType, Status, Seconds and RingSecondsLeft
 * also raise notifications for the computed properties that read them, so bound labels stay
 * current. Reset returns the instance to Idle with cleared fields and a full ring countdown.
 */
using System;
using DraviNia.ViewModels;

namespace DraviNia.Models;

public sealed class CallState : ObservableObject
{
    private CallPhase _phase;
    private CallMediaType _mediaType;
    private string _callId = "";
    private string _channelId = "";
    private string _appId = "";
    private string _token = "";
    private string _gslbServer = "";
    private long _peerUid;
    private string _peerName = "";
    private string _status = "";
    private int _seconds;
    /// <summary>
    /// Starts at 30, the same value Reset restores, and PrimaryStatus shows it while outgoing or
    /// ringing.
    /// </summary>
    private int _ringSecondsLeft = 30;
    private bool _micMuted;
    private bool _cameraMuted;
    private bool _speakerOn;
    private bool _rtcUnavailable;

    public CallPhase Phase
    {
        get => _phase;
        set
        {
            // Dependent properties are raised only when SetProperty reports a change, so assigning
            // the current phase again notifies nothing.
            if (SetProperty(ref _phase, value))
            {
                OnPropertyChanged(nameof(IsActive));
                OnPropertyChanged(nameof(IsRinging));
                OnPropertyChanged(nameof(IsInCall));
                OnPropertyChanged(nameof(CanAccept));
                OnPropertyChanged(nameof(CanToggleCamera));
                OnPropertyChanged(nameof(PrimaryStatus));
            }
        }
    }

    public CallMediaType MediaType
    {
        get => _mediaType;
        set
        {
            if (SetProperty(ref _mediaType, value))
            {
                OnPropertyChanged(nameof(IsVideo));
                OnPropertyChanged(nameof(MediaLabel));
                OnPropertyChanged(nameof(CanToggleCamera));
                OnPropertyChanged(nameof(PrimaryStatus));
            }
        }
    }

    /// <summary>
    /// Null assignments are stored as empty strings, so these properties never return null.
    /// </summary>
    public string CallId { get => _callId; set => SetProperty(ref _callId, value ?? ""); }
    public string ChannelId { get => _channelId; set => SetProperty(ref _channelId, value ?? ""); }
    public string AppId { get => _appId; set => SetProperty(ref _appId, value ?? ""); }
    public string Token { get => _token; set => SetProperty(ref _token, value ?? ""); }
    public string GslbServer { get => _gslbServer; set => SetProperty(ref _gslbServer, value ?? ""); }
    public long PeerUid { get => _peerUid; set => SetProperty(ref _peerUid, value); }
    public string PeerName
    {
        get => _peerName;
        // Null, empty or whitespace names are replaced by a fixed fallback label, so PeerName is
        // never blank after any assignment.
        set => SetProperty(ref _peerName, string.IsNullOrWhiteSpace(value) ? "对方" : value);
    }

    public string Status
    {
        get => _status;
        set
        {
            if (SetProperty(ref _status, value ?? ""))
            {
                OnPropertyChanged(nameof(PrimaryStatus));
            }
        }
    }

    public int Seconds
    {
        get => _seconds;
        set
        {
            // Negative values are clamped to zero before storing, so assigning -5 stores 0.
            if (SetProperty(ref _seconds, Math.Max(0, value)))
            {
                OnPropertyChanged(nameof(DurationLabel));
            }
        }
    }

    public int RingSecondsLeft
    {
        get => _ringSecondsLeft;
        set
        {
            // Also clamped at zero, so a countdown that keeps decrementing stops at 0 instead of
            // going negative.
            if (SetProperty(ref _ringSecondsLeft, Math.Max(0, value)))
            {
                OnPropertyChanged(nameof(PrimaryStatus));
            }
        }
    }

    public bool MicMuted { get => _micMuted; set => SetProperty(ref _micMuted, value); }
    public bool CameraMuted { get => _cameraMuted; set => SetProperty(ref _cameraMuted, value); }
    public bool SpeakerOn { get => _speakerOn; set => SetProperty(ref _speakerOn, value); }
    public bool RtcUnavailable { get => _rtcUnavailable; set => SetProperty(ref _rtcUnavailable, value); }

    public bool IsActive => Phase != CallPhase.Idle;
    public bool IsRinging => Phase == CallPhase.Ringing;
    public bool IsInCall => Phase == CallPhase.InCall;
    public bool IsVideo => MediaType == CallMediaType.Video;
    public bool CanAccept => Phase == CallPhase.Ringing;
    /// <summary>
    /// The is-or pattern binds before &amp;&amp;, so this reads IsVideo &amp;&amp; (Outgoing or
    /// InCall). An audio call or a ringing video call returns false.
    /// </summary>
    public bool CanToggleCamera => IsVideo && Phase is CallPhase.Outgoing or CallPhase.InCall;
    public string MediaLabel => IsVideo ? "视频通话" : "语音通话";
    /// <summary>
    /// Minutes and seconds are zero-padded to two digits, so 125 gives "02:05". From 6000 seconds
    /// on, the minutes widen to three digits, giving "100:00".
    /// </summary>
    public string DurationLabel => $"{Seconds / 60:00}:{Seconds % 60:00}";
    /// <summary>
    /// Outgoing and ringing append the countdown, so PrimaryStatus must be re-raised when
    /// RingSecondsLeft changes.
    /// </summary>
    public string PrimaryStatus => Phase switch
    {
        CallPhase.Outgoing => $"{Status} {RingSecondsLeft}s",
        CallPhase.Ringing => $"{MediaLabel}来电，{RingSecondsLeft}s",
        _ => Status
    };

    public void Reset()
    {
        Phase = CallPhase.Idle;
        MediaType = CallMediaType.Audio;
        CallId = "";
        ChannelId = "";
        AppId = "";
        Token = "";
        GslbServer = "";
        PeerUid = 0;
        // Passing "" goes through the PeerName setter, so after Reset the name is the fallback
        // label, not empty as it is on construction.
        PeerName = "";
        Status = "";
        Seconds = 0;
        // Restoring 30 re-raises PrimaryStatus when the countdown was lower, though with Phase
        // already Idle it just shows Status.
        RingSecondsLeft = 30;
        MicMuted = false;
        CameraMuted = false;
        SpeakerOn = false;
        RtcUnavailable = false;
    }
}
