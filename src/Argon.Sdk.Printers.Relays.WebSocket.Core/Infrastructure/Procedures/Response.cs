/*
 * Mutable untyped response holding a success flag, a result object and an error.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures;

public sealed class Response
{
    public bool IsSuccess { get; set; }
    public object? Result { get; set; }
    public RequestError? Error { get; set; }
}
