/*
 * Builds the closed IRequestHandler type from the request's runtime type and its ResponseType. It
 * resolves exactly one handler, and GetRequiredService throws if none is registered. It then calls
 * that handler's HandleAsync by reflection and returns the task's result as an untyped object.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging;

/// <summary>
/// Hands each incoming request to the <see cref="IRequestHandler{TRequest,TResult}"/> registered for its type.
/// </summary>
internal sealed class RequestHandlerDispatcher(IServiceProvider serviceProvider) : IPrintRelayConnectionRequestHandler
{
    public async Task<object?> HandleAsync(IRequest request, IPrintRelayConnection connection,
        CancellationToken cancellationToken)
    {
        Type handlerType = typeof(IRequestHandler<,>).MakeGenericType(request.GetType(), request.ResponseType);
        object handler = serviceProvider.GetRequiredService(handlerType);

        var handling = (Task)handlerType.GetMethod("HandleAsync")!.Invoke(handler, [request, connection, cancellationToken])!;
        await handling;
        // The task is held as a plain Task, so its Result is read by reflection from its actual
        // generic runtime type, after the await.
        return handling.GetType().GetProperty("Result")!.GetValue(handling);
    }
}
