using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Galnovex.Host;

/// <summary>
/// The phone's UI thread: one thread that runs queued actions in order. It is the MAUI dispatcher
/// (through <see cref="DispatcherProvider.SetCurrent"/>) and the thread's SynchronizationContext,
/// so <c>MainThread.*</c>, <c>Dispatcher.Dispatch/DispatchDelayed</c> and awaits come back here.
/// </summary>
public sealed class UiThread : IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;
    private readonly ConcurrentDictionary<long, long> _delayedDue = new();
    private long _delayedIds;
    private int _busy;
    private long _lastWorkTicks = Environment.TickCount64;

    public UiThread()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "ui" };
        _thread.Start();
        DispatcherProvider.SetCurrent(this);
    }

    /// <summary>Errors thrown by queued actions (an unhandled exception on the UI thread).</summary>
    public event Action<Exception>? Error;

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public IDispatcher? GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        Touch();
        _queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        var id = Interlocked.Increment(ref _delayedIds);
        _delayedDue[id] = Environment.TickCount64 + (long)delay.TotalMilliseconds;
        _ = Task.Delay(delay).ContinueWith(_ =>
        {
            Dispatch(action);
            _delayedDue.TryRemove(id, out long _);
        }, TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    /// <summary>Runs <paramref name="func"/> on the UI thread and waits for its result.</summary>
    public T Invoke<T>(Func<T> func)
    {
        if (!IsDispatchRequired)
        {
            return func();
        }

        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(() =>
        {
            try
            {
                done.SetResult(func());
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action action) => Invoke(() => { action(); return 0; });

    /// <summary>
    /// True when nothing ran on the UI thread for <paramref name="quiet"/>, nothing is queued,
    /// no delayed dispatch is pending within a second and the thread pool has no queued work.
    /// Work already running on the pool is not seen: that is why the quiet time is there.
    /// </summary>
    public bool IsIdleFor(TimeSpan quiet) =>
        _queue.Count == 0
        && Volatile.Read(ref _busy) == 0
        && !_delayedDue.Values.Any(due => due - Environment.TickCount64 < 1000)
        && ThreadPool.PendingWorkItemCount == 0
        && Environment.TickCount64 - Interlocked.Read(ref _lastWorkTicks) >= quiet.TotalMilliseconds;

    /// <summary>Waits until <see cref="IsIdleFor"/> holds, or <paramref name="max"/> passed.</summary>
    public void WaitIdle(TimeSpan quiet, TimeSpan max)
    {
        var end = Environment.TickCount64 + (long)max.TotalMilliseconds;
        while (!IsIdleFor(quiet) && Environment.TickCount64 < end)
        {
            Thread.Sleep(25);
        }
    }

    private void Touch() => Interlocked.Exchange(ref _lastWorkTicks, Environment.TickCount64);

    private void Run()
    {
        SynchronizationContext.SetSynchronizationContext(new UiContext(this));
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            Volatile.Write(ref _busy, 1);
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Error?.Invoke(ex);
            }
            finally
            {
                Touch();
                Volatile.Write(ref _busy, 0);
            }
        }
    }

    /// <summary>Posts continuations of awaits made on the UI thread back to its queue.</summary>
    private sealed class UiContext(UiThread ui) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => ui.Dispatch(() => d(state));

        public override void Send(SendOrPostCallback d, object? state) => ui.Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>A dispatcher timer whose ticks run on the UI thread.</summary>
    private sealed class UiTimer(UiThread ui) : IDispatcherTimer
    {
        private Timer? _timer;

        public TimeSpan Interval { get; set; }

        public bool IsRepeating { get; set; } = true;

        public bool IsRunning => _timer is not null;

        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
            _timer = new Timer(_ => ui.Dispatch(OnTick), null, Interval, period);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (!IsRepeating)
            {
                Stop();
            }

            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
