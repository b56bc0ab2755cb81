/*
 * Inbound request naming its ResponseType; the generic marker adds a compile-time result type.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Abstractions;

public interface IRequest : IInbound
{
    Type ResponseType { get; }
}

public interface IRequest<TResult> : IRequest;
