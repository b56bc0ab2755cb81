/*
 * Exception type holding a message and an optional inner exception.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Listening.Exceptions;

public class InvalidMessageException(string message, Exception? innerException = null) : Exception(message, innerException);
