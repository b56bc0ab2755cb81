/*
 * Raises OnHeartbeat once as soon as Start runs, then once per interval from a PeriodicTimer loop
 * on a thread-pool task. Start only schedules the loop and returns at once, so handlers run off
 * the caller's thread. The loop ends when its cancellation token fires, which also disposes the
 * timer, or on the first tick after Dispose sets _disposed.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection;

/// <summary>
/// Cooperative timer that triggers heartbeat events at a specified interval.
/// </summary>
internal class HeartbeatTimer : IDisposable
{
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private readonly TimeSpan _interval;
    private bool _disposed;

    public HeartbeatTimer(TimeSpan interval)
    {
        _interval = interval;
    }

    public event EventHandler? OnHeartbeat;

    /// <summary>
    /// Starts the timer, emitting heartbeat events at the configured interval.
    /// </summary>
    public void Start()
    {
        ObjectDisposedException.ThrowIf(_disposed, nameof(HeartbeatTimer));

        // The task is not awaited, so exceptions thrown by handlers are not seen by the caller of
        // Start.
        _ = Task.Run(Run, _cancellationTokenSource.Token);
    }

    private async Task Run()
    {
        // The first heartbeat does not wait for a full interval.
        OnHeartbeat?.Invoke(this, EventArgs.Empty);

        using var timer = new PeriodicTimer(_interval);
        try
        {
            // The _disposed check runs only after a tick completes, so stopping can take up to one
            // interval.
            while (await timer.WaitForNextTickAsync(_cancellationTokenSource.Token) && !_disposed)
            {
                OnHeartbeat?.Invoke(this, EventArgs.Empty);
            }
        }
        catch (OperationCanceledException)
        {
            Dispose();
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        GC.SuppressFinalize(this);
        _cancellationTokenSource.Dispose();
        _disposed = true;
    }
}
