/*
 * Contravariant typed event handler, so a handler for a base event type also accepts derived
 * events.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;

internal interface IEventHandler<in TEvent> where TEvent : IEvent
{
    Task HandleAsync(TEvent @event, IPrintRelayConnection connection, CancellationToken token);
}
