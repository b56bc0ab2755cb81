/*
 * Single entry point receiving any IEvent together with its connection.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;

public interface IPrintRelayConnectionEventHandler
{
    Task HandleAsync(IEvent @event, IPrintRelayConnection connection, CancellationToken cancellationToken);
}
