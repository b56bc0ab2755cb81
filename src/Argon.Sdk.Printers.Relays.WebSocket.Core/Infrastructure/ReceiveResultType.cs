/*
 * Outcome of one receive: an unsupported frame, a message, or closure.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure;

public enum ReceiveResultType
{
    Unhandled,
    Message,
    Close
}
