/*
 * Base exception for failures on a print relay connection, with an optional inner exception.
 */
using System;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection.Exceptions;

public class PrintRelayConnectionException(string message, Exception? innerException = null) : Exception(message,
    innerException)
{
}
