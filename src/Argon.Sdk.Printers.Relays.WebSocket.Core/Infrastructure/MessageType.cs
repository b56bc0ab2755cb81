/*
 * Kinds of protocol message carried in a message's Type field.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure;

public enum MessageType
{
    Unknown,
    Setup,
    Heartbeat,
    Request,
    Response,
    Event,
    Error
}
