/*
 * Builds the closed IEventHandler type from the event's runtime type. It asks the service provider
 * for every handler registered for it and calls each one's HandleAsync by reflection, awaiting one
 * before the next. If none is registered, the event is dropped without error.
 */
using System.Reflection;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging;

/// <summary>
/// Hands each incoming event to every <see cref="IEventHandler{TEvent}"/> registered for its type.
/// </summary>
internal sealed class EventHandlerDispatcher(IServiceProvider serviceProvider) : IPrintRelayConnectionEventHandler
{
    public async Task HandleAsync(IEvent @event, IPrintRelayConnection connection, CancellationToken cancellationToken)
    {
        Type handlerType = typeof(IEventHandler<>).MakeGenericType(@event.GetType());
        MethodInfo handleAsync = handlerType.GetMethod("HandleAsync")!;

        // Because the handlers run in sequence, a handler that throws stops the ones after it, and
        // the exception reaches the caller.
        foreach (object? handler in serviceProvider.GetServices(handlerType))
            await (Task)handleAsync.Invoke(handler, [@event, connection, cancellationToken])!;
    }
}
