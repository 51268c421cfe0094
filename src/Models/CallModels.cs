/*
 * Enums for a call's progress through its phases and its media kind.
 */
namespace DraviNia.Models;

public enum CallPhase
{
    /// <summary>
    /// Idle is the first member, so an unset CallPhase defaults to it.
    /// </summary>
    Idle,
    /// <summary>主叫：发出邀请、等对方响应。</summary>
    Outgoing,
    /// <summary>被叫：对方正在呼叫，本端可接听/拒绝。</summary>
    Ringing,
    /// <summary>双方同意接入，正在等媒体端&quot;通话已建立&quot;回调。</summary>
    Connecting,
    InCall,
}

public enum CallMediaType
{
    Audio,
    Video,
}
