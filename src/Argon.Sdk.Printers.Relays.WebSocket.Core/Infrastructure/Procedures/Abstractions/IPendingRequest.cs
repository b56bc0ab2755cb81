/*
 * Outstanding request handle: expected result type plus completion by result, exception or
 * cancellation.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Abstractions;

internal interface IPendingRequest
{
    Type ResultType { get; }

    bool TrySetResult(object? result);
    bool TrySetException(Exception exception);
    bool TrySetCanceled();
}
