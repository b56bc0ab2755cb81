/*
 * Untyped entry point: takes any IRequest and its connection and returns a possibly null object.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Abstractions;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;

public interface IPrintRelayConnectionRequestHandler
{
    Task<object?> HandleAsync(IRequest request, IPrintRelayConnection connection, CancellationToken cancellationToken);
}
