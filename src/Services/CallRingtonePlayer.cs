using Windows.Media.Core;
using Windows.Media.Playback;

namespace DraviNia.Services;

/// <summary>
/// Loops the call ringtone (Assets\Sounds\ringtone.wav) while a call rings. The player is created on the first
/// PlayLoop; where no media player can be created (no audio stack) the call goes on without a ringtone.
/// Off Windows (the tests) no player is tried: a failed WinRT start leaves a finalizer that ends the process.
/// </summary>
public sealed class CallRingtonePlayer : IDisposable
{
    private MediaPlayer? _player;

    public void PlayLoop()
    {
        if (!OperatingSystem.IsWindows()) return;
        try
        {
            _player ??= new MediaPlayer
            {
                IsLoopingEnabled = true,
                Source = MediaSource.CreateFromUri(new Uri(Path.Combine(AppContext.BaseDirectory, "Assets", "Sounds", "ringtone.wav")))
            };
            _player.PlaybackSession.Position = TimeSpan.Zero;
            _player.Play();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[DraviNia] ringtone unavailable: {ex.Message}");
        }
    }

    public void Stop() => _player?.Pause();

    public void Dispose()
    {
        _player?.Dispose();
        _player = null;
    }
}
