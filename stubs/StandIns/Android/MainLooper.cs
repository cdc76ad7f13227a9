// Stand-in of Android's main looper: one thread that runs the work posted to it in order, as the
// app's main thread. It counts the work queued and the async operations started on it, so the phone
// can tell when the work a command set off has finished.
using System.Collections.Concurrent;
using Android.Runtime;

namespace StandIns;

public sealed class MainLooper : SynchronizationContext
{
    private readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> _queue = new();
    private readonly Thread _thread;
    private int _queued;
    private int _operations;

    public MainLooper()
    {
        _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == _thread;

    private void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var (callback, state) in _queue.GetConsumingEnumerable())
        {
            try
            {
                callback(state);
            }
            catch (Exception ex)
            {
                AndroidEnvironment.Raise(ex);
            }
            finally
            {
                Interlocked.Decrement(ref _queued);
            }
        }
    }

    /// <summary>
    /// Work posted after the main thread has ended is dropped, as the app's process is gone.
    /// </summary>
    public override void Post(SendOrPostCallback d, object? state)
    {
        Interlocked.Increment(ref _queued);
        try
        {
            _queue.Add((d, state));
        }
        catch (InvalidOperationException)
        {
            Interlocked.Decrement(ref _queued);
        }
    }

    public override void Send(SendOrPostCallback d, object? state) => Run(() => d(state));

    public void Post(Action action) => Post(_ => action(), null);

    /// <summary>
    /// Runs the action on the main thread and waits for it; its exception is thrown here.
    /// </summary>
    public void Run(Action action)
    {
        if (IsCurrent)
        {
            action();
            return;
        }
        Exception? error = null;
        using var done = new ManualResetEventSlim();
        Post(() =>
        {
            try { action(); }
            catch (Exception ex) { error = ex; }
            finally { done.Set(); }
        });
        done.Wait();
        if (error != null)
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(error);
    }

    /// <summary>
    /// The async operations started on the main thread that have not ended.
    /// </summary>
    public int Operations => Volatile.Read(ref _operations);

    public override void OperationStarted() => Interlocked.Increment(ref _operations);

    public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>
    /// Waits until no work is queued and no more operations are open than those that wait on the
    /// user. Returns false when the timeout passes first.
    /// </summary>
    public bool WaitIdle(Func<int> waitingOnUser, TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        var quiet = 0;
        while (DateTime.UtcNow < deadline)
        {
            var idle = Volatile.Read(ref _queued) == 0
                && Operations <= waitingOnUser()
                && ThreadPool.PendingWorkItemCount == 0;
            quiet = idle ? quiet + 1 : 0;
            if (quiet >= 3)
                return true;
            Thread.Sleep(5);
        }
        return false;
    }

    public void Quit() => _queue.CompleteAdding();
}
