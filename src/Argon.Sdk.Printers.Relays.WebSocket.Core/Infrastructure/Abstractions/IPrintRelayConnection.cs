/*
 * Describes a disposable relay connection: its id, open flag, connect time, optional last
 * heartbeat, lifecycle state, and the request and event handlers bound to it. Outside the assembly
 * callers can only close it with a reason. Listening, sending requests and pushing events stay
 * internal, and OnDisconnected reports when the link ends.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Abstractions;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;

public interface IPrintRelayConnection : IDisposable
{
    event EventHandler? OnDisconnected;
    PrintRelayConnectionId Id { get; }
    bool IsOpen { get; }
    DateTime ConnectedAt { get; }
    DateTime? LastHeartbeat { get; }
    IPrintRelayConnectionRequestHandler RequestHandler { get; }
    IPrintRelayConnectionEventHandler EventHandler { get; }
    PrintRelayConnectionState State { get; }

    Task CloseAsync(string reason, CancellationToken cancellationToken = default);
    internal Task ListenAsync();
    /// <summary>
    /// Because IRequest&lt;TResult&gt; fixes the result type, the reply comes back typed inside a
    /// RequestResult.
    /// </summary>
    internal Task<RequestResult<TResult>> RequestAsync<TResult>(
        IRequest<TResult> request, 
        CancellationToken cancellationToken = default
    );
    internal void Notify(IEvent @event);
}
