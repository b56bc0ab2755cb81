/*
 * Lets one side await a typed RequestResult while another side completes it through the untyped
 * IPendingRequest methods. ResultType tells the completer which RequestResult type to build.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Abstractions;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures;

internal class PendingRequest<TResult>() : IPendingRequest
{
    private readonly TaskCompletionSource<RequestResult<TResult>> _taskCompletionSource = new();

    public Type ResultType => typeof(TResult);

    public bool TrySetResult(object result)
    {
        // A result of the wrong type returns false and leaves the task pending, the same as when
        // the task is already completed.
        return result is RequestResult<TResult> typedResult && _taskCompletionSource.TrySetResult(typedResult);
    }

    public bool TrySetException(Exception exception)
    {
        return _taskCompletionSource.TrySetException(exception);
    }

    public bool TrySetCanceled()
    {
        return _taskCompletionSource.TrySetCanceled();
    }

    public Task<RequestResult<TResult>> WaitAsync(CancellationToken cancellationToken = default)
    {
        // The token cancels only this wait, not the underlying completion source.
        return _taskCompletionSource.Task.WaitAsync(cancellationToken);
    }
}
