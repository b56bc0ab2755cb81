/*
 * Exception type holding a message and an optional inner exception.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Exceptions;

public class RequestException(string message, Exception? innerException = null) : Exception(message, innerException);
