/*
 * Raised when messages arrive before the connection has reached its ready state.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection.Exceptions;

public class PrintRelayConnectionNotInitializedException() : PrintRelayConnectionException(
    "The connection has not been yet initialized. Unable to send or receive messages.");
