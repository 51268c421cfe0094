using System.IO.Pipes;

namespace DraviNia.Services;

/// <summary>
/// Keeps one running copy per user. The first copy holds a named mutex and listens on a named
/// pipe; a later launch finds the mutex taken, knocks on the pipe and exits, and the first copy
/// raises ActivationRequested to bring its window forward.
/// </summary>
public sealed class SingleInstanceService : IDisposable
{
    private static readonly string InstanceName = "DraviNia.SingleInstance." + Environment.UserName;
    private readonly CancellationTokenSource _listenCts = new();
    private Mutex? _mutex;

    /// <summary>Raised on a background thread whenever another launch asks to be shown.</summary>
    public event EventHandler? ActivationRequested;

    /// <summary>True when this is the first running copy; it then starts listening for later launches.</summary>
    public bool TryStartPrimary()
    {
        var mutex = new Mutex(false, InstanceName, out var createdNew);
        if (!createdNew)
        {
            mutex.Dispose();
            return false;
        }

        _mutex = mutex;
        _ = ListenAsync(_listenCts.Token);
        return true;
    }

    /// <summary>
    /// Signals the running copy. The knock is written before this method returns, because the
    /// caller exits the process right after.
    /// </summary>
    public static Task NotifyPrimaryAsync()
    {
        try
        {
            using var client = new NamedPipeClientStream(".", InstanceName, PipeDirection.Out);
            client.Connect(2000);
            client.WriteByte(1);
            client.Flush();
        }
        catch (Exception exception) when (exception is IOException or TimeoutException or UnauthorizedAccessException)
        {
            // The first copy is closing or not listening yet; this launch still exits.
        }
        return Task.CompletedTask;
    }

    private async Task ListenAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await using var server = new NamedPipeServerStream(InstanceName, PipeDirection.In, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync(cancellationToken);
                var buffer = new byte[1];
                // Any knock counts, even one cut short, since the other launch exits right away.
                await server.ReadAtLeastAsync(buffer, 1, throwOnEndOfStream: false, cancellationToken);
                ActivationRequested?.Invoke(this, EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (IOException)
            {
                // A broken connection only loses that knock; keep listening after a short pause.
                try { await Task.Delay(200, cancellationToken); }
                catch (OperationCanceledException) { return; }
            }
        }
    }

    public void Dispose()
    {
        _listenCts.Cancel();
        _mutex?.Dispose();
        _mutex = null;
    }
}
