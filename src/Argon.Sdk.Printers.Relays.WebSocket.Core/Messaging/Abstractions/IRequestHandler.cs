/*
 * Typed request handler returning RequestResult<TResult>. The constraint TRequest :
 * IRequest<TResult> keeps request and result types matched, and "in" lets a handler written for a
 * base request type accept derived requests.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Abstractions;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;

internal interface IRequestHandler<in TRequest, TResult> where TRequest : IRequest<TResult>
{
    Task<RequestResult<TResult>> HandleAsync(
        TRequest request, 
        IPrintRelayConnection connection,
        CancellationToken cancellationToken = default
    );
}
