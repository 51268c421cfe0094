/*
 * Drives 1:1 calls between several shells connected to the shared server. It uses the commands the
 * call window binds and polls with Until for state that arrives over the realtime socket.
 * RingAsync opens a chat, starts an audio call and waits for both ringing states; the tests build
 * reject, cancel, busy, timeout and failure paths on it. Two tests read private ShellViewModel
 * fields by reflection: the RTC engine, to see which video handles reach it, and the realtime
 * client, to send a raw call signal. LastRecord reads the newest message's content, where each
 * call leaves its record.
 */
using System.Reflection;
using DraviNia.Models;
using DraviNia.Services;
using DraviNia.ViewModels;
using Xunit;
using static DraviNia.Tests.ChatServerFixture;

namespace DraviNia.Tests;

/// <summary>
/// 1:1 calls through ShellViewModel with two or three signed-in clients on the stand-in, driven by
/// the commands the call window binds.
/// </summary>
[Collection("server")]
public sealed class CallTests(ChatServerFixture server)
{
    /// <summary>Opens the chat with the callee and starts an audio call; the callee rings.</summary>
    private static async Task RingAsync(ShellViewModel caller, ShellViewModel callee, long calleeUid)
    {
        await caller.OpenFriendChatAsync(calleeUid);
        await caller.StartAudioCallCommand.ExecuteAsync(null);
        // Waits for both the callee's ringing flag and the caller's ringing status text, so each
        // later step starts from a settled ringing call.
        await Until(() => callee.CallState.IsRinging && caller.CallState.Status == "对方响铃中...");
    }

    /// <summary>
    /// Returns an empty string when the chat has no messages, so the string comparisons inside
    /// Until never meet null.
    /// </summary>
    private static string LastRecord(ShellViewModel shell) => shell.FilteredMessages.LastOrDefault()?.Content ?? "";

    [Fact]
    public async Task InviteAndAcceptConnectBothSidesAndHangupLeavesACallRecord()
    {
        var (a, b) = (await server.NewUserAsync(), await server.NewUserAsync());
        using var alice = await server.StartShellAsync(a);
        using var bob = await server.StartShellAsync(b);
        await bob.OpenFriendChatAsync(a.User.UserId);
        await alice.OpenFriendChatAsync(b.User.UserId);
        // Before the call Alice may start one. Once her invite is out, CanStartCall turns false.
        Assert.True(alice.CanStartCall);

        await alice.StartVideoCallCommand.ExecuteAsync(null);
        await Until(() => bob.CallState.IsRinging);
        Assert.StartsWith("视频通话来电，", bob.CallState.PrimaryStatus);
        Assert.False(alice.CanStartCall);
        // The banner over Bob's open conversation becomes visible while the call rings.
        Assert.Equal(Microsoft.UI.Xaml.Visibility.Visible, bob.CurrentConversationCallBannerVisibility);

        await bob.AcceptCallCommand.ExecuteAsync(null);
        await Until(() => alice.CallState.IsInCall && bob.CallState.IsInCall);
        // Both sides join one channel but hold different tokens, and Bob's peer is Alice.
        Assert.Equal(alice.CallState.ChannelId, bob.CallState.ChannelId);
        Assert.NotEqual(alice.CallState.Token, bob.CallState.Token);
        Assert.Equal(a.User.UserId, bob.CallState.PeerUid);

        // The speaker starts on and each toggle flips its flag once, so afterwards the mic and
        // camera are muted and the speaker is off.
        Assert.True(alice.CallState.SpeakerOn);
        await alice.ToggleCallMicCommand.ExecuteAsync(null);
        await alice.ToggleCallCameraCommand.ExecuteAsync(null);
        await alice.ToggleCallSpeakerCommand.ExecuteAsync(null);
        Assert.True(alice.CallState.MicMuted && alice.CallState.CameraMuted && !alice.CallState.SpeakerOn);

        // Waits for at least one second of call time, so the banner shows a duration from 00:01 to
        // 00:09 rather than 00:00.
        await Until(() => alice.CallState.Seconds >= 1 && bob.CallState.Seconds >= 1);
        Assert.Matches(@"^视频通话 00:0[1-9]$", alice.CurrentConversationCallBannerDetail);
        // Hanging up ends Alice's side at once and writes a video_call record carrying the
        // duration. Bob learns of it over the socket, hence the polling.
        await alice.CancelOrHangupCallCommand.ExecuteAsync(null);
        Assert.False(alice.CallState.IsActive);
        Assert.Matches(@"^视频通话 00:0\d$", LastRecord(alice));
        Assert.Equal("video_call", alice.FilteredMessages.Last().MessageType);
        await Until(() => bob.CallState.Status == "通话已结束" && LastRecord(bob).StartsWith("视频通话 00:0"));
        // Bob returns to idle, and may call again, only after his ended status has shown.
        await Until(() => !bob.CallState.IsActive && bob.CanStartCall);
    }

    [Fact]
    public async Task AVideoCallSetsUpTheCallWindowsVideoOnTheEngineAndAnAudioCallDoesNot()
    {
        var (a, b) = (await server.NewUserAsync(), await server.NewUserAsync());
        using var alice = await server.StartShellAsync(a);
        using var bob = await server.StartShellAsync(b);
        // Reads the private _rtc field to see what the view model actually passed to the engine.
        var rtc = typeof(ShellViewModel).GetField("_rtc", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var (aliceRtc, bobRtc) = ((Rtc.RtcEngine)rtc.GetValue(alice)!, (Rtc.RtcEngine)rtc.GetValue(bob)!);
        await bob.OpenFriendChatAsync(a.User.UserId);

        // Alice's call window gives its handles before the call is joined, Bob's once it is.
        await alice.OpenFriendChatAsync(b.User.UserId);
        await alice.StartVideoCallCommand.ExecuteAsync(null);
        // Alice gives her window handles before Bob accepts, and Bob gives his after joining. Both
        // orders must reach the engine.
        alice.SetCallVideoWindows(11, 12);
        await Until(() => bob.CallState.IsRinging);
        await bob.AcceptCallCommand.ExecuteAsync(null);
        await Until(() => alice.CallState.IsInCall && bob.CallState.IsInCall);
        bob.SetCallVideoWindows(21, 22);
        // The handles swap places: SetCallVideoWindows(11, 12) yields local 12 and remote 11, and
        // the remote uid is the peer's.
        Assert.Equal((12, 11, b.User.UserId), (aliceRtc.LocalVideoHandle, aliceRtc.RemoteVideoHandle, aliceRtc.RemoteVideoUid));
        Assert.Equal((22, 21, a.User.UserId), (bobRtc.LocalVideoHandle, bobRtc.RemoteVideoHandle, bobRtc.RemoteVideoUid));
        await alice.CancelOrHangupCallCommand.ExecuteAsync(null);
        // The next call starts only after Bob is idle again, so it is not refused as busy.
        await Until(() => !bob.CallState.IsActive);

        // RingAsync starts an audio call. Handles given to it must not reach the engine, which now
        // reads 0, 0 and uid 0, so the earlier video call's handles were also cleared.
        await RingAsync(alice, bob, b.User.UserId);
        alice.SetCallVideoWindows(11, 12);
        await bob.AcceptCallCommand.ExecuteAsync(null);
        await Until(() => alice.CallState.IsInCall && bob.CallState.IsInCall);
        Assert.Equal((0, 0, 0L), (aliceRtc.LocalVideoHandle, aliceRtc.RemoteVideoHandle, aliceRtc.RemoteVideoUid));
    }

    [Fact]
    public async Task RejectCancelBusyOfflineAndUnansweredEachEndTheCall()
    {
        // There are four users but only three shells. Dave never starts one, so he has no device
        // online in the last step.
        var (a, b, c, d) = (await server.NewUserAsync(), await server.NewUserAsync(), await server.NewUserAsync(), await server.NewUserAsync());
        using var alice = await server.StartShellAsync(a);
        using var bob = await server.StartShellAsync(b);
        using var carol = await server.StartShellAsync(c);
        await bob.OpenFriendChatAsync(a.User.UserId);

        // Rejected: both sides end and record it.
        await RingAsync(alice, bob, b.User.UserId);
        // Rejecting ends Bob's side immediately. Alice gets the rejected status and the same
        // record only after the signal arrives.
        await bob.RejectCallCommand.ExecuteAsync(null);
        Assert.False(bob.CallState.IsActive);
        Assert.Equal("已拒绝语音通话", LastRecord(bob));
        await Until(() => alice.CallState.Status == "对方已拒绝" && LastRecord(alice) == "已拒绝语音通话");
        await Until(() => !alice.CallState.IsActive);

        // Cancelled by the caller while it rings.
        await RingAsync(alice, bob, b.User.UserId);
        // The caller's record says the call was cancelled, while the callee's record says it was
        // missed.
        await alice.CancelOrHangupCallCommand.ExecuteAsync(null);
        Assert.Equal("已取消语音通话", LastRecord(alice));
        await Until(() => bob.CallState.Status == "对方已取消" && LastRecord(bob) == "未接语音通话");
        await Until(() => !bob.CallState.IsActive && !alice.CallState.IsActive);

        // A second caller meets a busy callee, whose ringing call goes on.
        await RingAsync(alice, bob, b.User.UserId);
        await carol.OpenFriendChatAsync(b.User.UserId);
        await carol.StartAudioCallCommand.ExecuteAsync(null);
        // Carol gets the busy status and a not-connected record, while Bob keeps ringing with
        // Alice's call.
        await Until(() => carol.CallState.Status == "对方忙线中" && LastRecord(carol) == "语音通话未接通");
        Assert.True(bob.CallState.IsRinging);

        // Nobody answers: the callee's countdown runs out (shortened here) and it declines.
        bob.CallState.RingSecondsLeft = 1;
        // With RingSecondsLeft at 1, the countdown ends well inside the 5 s wait. Bob then records
        // a missed call and declines, so Alice sees the same status as for an explicit reject.
        await Until(() => bob.CallState.Status == "未接听" && LastRecord(bob) == "未接语音通话");
        await Until(() => alice.CallState.Status == "对方已拒绝");

        // A callee with no device online.
        await Until(() => !carol.CallState.IsActive);
        // Carol calls again only after her busy call has ended. Dave, who never started a shell,
        // gives the not-online status.
        await carol.OpenFriendChatAsync(d.User.UserId);
        await carol.StartAudioCallCommand.ExecuteAsync(null);
        await Until(() => carol.CallState.Status == "对方不在线" && LastRecord(carol) == "语音通话未接通");
        await Until(() => !carol.CallState.IsActive);
    }

    [Fact]
    public async Task AnEarlierCallsFailureOrLateCancelLeavesTheCurrentCallAlone()
    {
        var (a, b) = (await server.NewUserAsync(), await server.NewUserAsync());
        using var alice = await server.StartShellAsync(a);
        using var bob = await server.StartShellAsync(b);
        await bob.OpenFriendChatAsync(a.User.UserId);

        // A call to an account that does not exist fails; the caller hangs up while the failure
        // shows and calls someone else, whose call outlives the failure's 1.2 s.
        await alice.OpenFriendChatAsync(800000);
        // The command is kept running rather than awaited: it sits in its failure display while
        // the test hangs up and rings Bob.
        var failing = alice.StartAudioCallCommand.ExecuteAsync(null);
        await Until(() => alice.CallState.Status.StartsWith("发起通话失败"));
        // Hanging up during the failure display and then starting a new call means the failed
        // command's later cleanup must not touch the new call. Awaiting failing after RingAsync
        // lets that cleanup run before the asserts.
        await alice.CancelOrHangupCallCommand.ExecuteAsync(null);
        await RingAsync(alice, bob, b.User.UserId);
        await failing;
        Assert.True(alice.CallState.IsActive && bob.CallState.IsRinging);

        // A cancel naming an earlier call reaches the callee; a message sent after it marks its arrival.
        var realtime = (RealtimeClient)typeof(ShellViewModel).GetField("_realtime", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(alice)!;
        // Sends a raw cancel through Alice's private realtime client, with a callId that differs
        // from the live call's.
        await realtime.SendCallSignalAsync("CALL_CANCEL", new { callId = "earlier", toUid = b.User.UserId });
        alice.ComposerText = "还在吗";
        // An ignored cancel changes nothing that can be polled, so the test waits for this later
        // text to reach Bob. Then it checks that Bob still rings and lacks the cancelled status.
        await alice.SendCommand.ExecuteAsync(null);
        await Until(() => bob.FilteredMessages.Any(message => message.Content == "还在吗"));
        Assert.True(bob.CallState.IsRinging);
        Assert.NotEqual("对方已取消", bob.CallState.Status);
    }
}
