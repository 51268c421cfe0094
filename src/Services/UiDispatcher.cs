using Microsoft.UI.Dispatching;

namespace DraviNia.Services;

/// <summary>
/// Runs work on the UI thread of the window that created the view model. Without a dispatcher
/// queue (no window, as in the tests) the work runs inline on the calling thread.
/// </summary>
public sealed class UiDispatcher
{
    private readonly DispatcherQueue? _queue;

    public UiDispatcher(DispatcherQueue? queue)
    {
        _queue = queue;
    }

    public Task RunAsync(Action action) => RunAsync(() =>
    {
        action();
        return Task.CompletedTask;
    });

    /// <summary>
    /// Completes when the work has finished on the UI thread; an exception from the work faults
    /// the returned task.
    /// </summary>
    public Task RunAsync(Func<Task> action)
    {
        if (_queue is null || _queue.HasThreadAccess)
        {
            try { return action(); }
            catch (Exception exception) { return Task.FromException(exception); }
        }

        var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var queued = _queue.TryEnqueue(async () =>
        {
            try
            {
                await action();
                completion.TrySetResult();
            }
            catch (Exception exception)
            {
                completion.TrySetException(exception);
            }
        });
        // The queue refuses work once its window has shut down; nothing is left to update then.
        if (!queued)
            completion.TrySetCanceled();
        return completion.Task;
    }
}
