/*
 * Sealed exception type holding a message and an optional inner exception.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Serialization.Exceptions;

public sealed class InvalidEventTypeException(string message, Exception? innerException = null) : Exception(message, innerException);
