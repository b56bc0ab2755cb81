/*
 * Adds a setup handshake and a receive loop on top of the PrintRelayConnection base. One end calls
 * SetupAsync: it becomes Ready, sends a Setup message carrying the heartbeat interval, then starts
 * its heartbeat timer. The other end runs ListenAsync. While it is WaitingForSetup, it takes that
 * message's payload as its own Setup, becomes Ready and starts its own timer. Every other message
 * goes to HandleMessage. The loop runs until the state is Closed. A Close result closes this end
 * and returns, invalid messages are logged and skipped, and connection errors close the connection
 * and are rethrown.
 */
using System.Text.Json;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection.Exceptions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Listening.Exceptions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Serialization;
using Microsoft.Extensions.Logging;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection;

public sealed class WebSocketPrintRelayConnection(
    System.Net.WebSockets.WebSocket webSocket,
    PrintRelayConnectionOptions options,
    ILogger logger) : PrintRelayConnection<PrintRelayConnectionOptions>(webSocket, options, logger)
{
    /// <summary>
    ///     Sets the exchange up from this end (the server's) and sends the setup to the other end
    /// </summary>
    public async Task SetupAsync(TimeSpan heartbeatInterval, CancellationToken cancellationToken = default)
    {
        // Setup is stored first, so the message payload and the heartbeat timer started afterwards
        // read the same object.
        Setup = new ExchangeSetup { HeartbeatInterval = heartbeatInterval };
        // The state becomes Ready before the send, so if SendMessageAsync throws, the state stays
        // Ready but the heartbeat timer is never started.
        State = PrintRelayConnectionState.Ready;

        await SendMessageAsync(new() { Type = MessageType.Setup, Timestamp = DateTime.UtcNow, Payload = Setup },
            cancellationToken);
        SetupHeartbeatTimer();
    }

    public override async Task ListenAsync()
    {
        // The state is checked once per pass, so a close made elsewhere ends the loop only after
        // the pending receive returns.
        while (State is not PrintRelayConnectionState.Closed)
        {
            try
            {
                ReceiveResult result = await ReceiveAsync();
                if (result.Type is ReceiveResultType.Close)
                {
                    // Returning here ends the loop at once. The server end of the example closes
                    // this way when the relay end calls CloseAsync.
                    await CloseAsync("Connection closed by the other end.");
                    return;
                }

                // A receive result that is not a close and carries no message starts the next
                // receive.
                if (result.Message is not { } message)
                    continue;

                // Setup is honoured only while waiting for it. A later Setup message falls through
                // to HandleMessage like any other message.
                if (message.Type is MessageType.Setup && State is PrintRelayConnectionState.WaitingForSetup)
                {
                    // The received payload is expected to be a JsonElement. It is read again into
                    // ExchangeSetup with the library's serialization options.
                    Setup = JsonSerializer.Deserialize<ExchangeSetup>((JsonElement)message.Payload!,
                        SerializationOptions.Json);
                    State = PrintRelayConnectionState.Ready;
                    SetupHeartbeatTimer();
                    continue;
                }

                HandleMessage(message);
            }
            catch (InvalidMessageException exception)
            {
                // One bad message does not end the connection; the loop goes on receiving.
                Logger.LogWarning(exception, "Ignoring an invalid message on connection {ConnectionId}.", Id);
            }
            catch (PrintRelayConnectionException)
            {
                // The connection is closed before rethrowing, so the task returned by ListenAsync
                // faults only after the state is Closed.
                await CloseAsync("Connection error.");
                throw;
            }
        }
    }
}
