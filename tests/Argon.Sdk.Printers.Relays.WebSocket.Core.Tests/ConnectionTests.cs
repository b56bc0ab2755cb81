/*
 * Runs end-to-end tests of WebSocketPrintRelayConnection through ConnectionPair or a bare peer
 * socket. The tests cover typed request results, events, heartbeats, closing from either side,
 * requests the relay cannot read, and messages larger than the buffer. Shared static request
 * handlers answer with a fixed printer list or with null. Every wait is bounded by the ten-second
 * Timeout, so a hung connection fails the test instead of blocking it.
 */
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text.Json;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection.Exceptions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Listening.Exceptions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Serialization;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Attributes;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Authentication;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Events;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Requests;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Relays;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Tests;

/// <summary>
/// This identifier, "printers.unknown", is the one ContractTests shows the inbound converter
/// refusing, so the relay cannot turn this request into a type.
/// </summary>
[Request("printers.unknown", "1.0")]
public record UnknownRequest : Request<GetPrintersResponse>;

public class ConnectionTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Answers every request with an empty printer list, whatever the request type.
    /// </summary>
    private static readonly FunctionRequestHandler Printers =
        new(_ => new RequestResult<GetPrintersResponse>(new GetPrintersResponse { PrinterInfos = [] }));

    /// <summary>
    /// Returns null for any request; it is used on ends the test does not expect to receive
    /// requests.
    /// </summary>
    private static readonly FunctionRequestHandler Unused = new(_ => null);

    [Fact]
    public async Task Request_GetsTypedResultOrHandlersError()
    {
        var relayId = PrintRelayId.CreateUnique();
        // Casts every request to AuthenticateRequest, because this test sends the server nothing
        // else. The secret "secret" gets relay info back, and any other secret gets an
        // UNAUTHORIZED error.
        var server = new FunctionRequestHandler(request =>
            ((AuthenticateRequest)request).Secret == "secret"
                ? new RequestResult<AuthenticateResponse>(new AuthenticateResponse
                {
                    RelayInfo = new() { Id = relayId, Name = "Warehouse", Enabled = true }
                })
                : new RequestResult<AuthenticateResponse>(new RequestError { Code = "UNAUTHORIZED", Message = "Wrong secret." }));
        using var pair = await ConnectionPair.StartAsync(server, new RecordingEventHandler(), Unused, new RecordingEventHandler());

        // StartAsync waits only for the relay to be Ready, so this checks that the server end
        // reached Ready as well.
        Assert.Equal(PrintRelayConnectionState.Ready, pair.Server.State);
        var accepted = await pair.Relay.RequestAsync(new AuthenticateRequest { RelayId = relayId, Secret = "secret" });
        var refused = await pair.Relay.RequestAsync(new AuthenticateRequest { RelayId = relayId, Secret = "wrong" });

        Assert.Equal((relayId, "Warehouse"), (accepted.Result.RelayInfo.Id, accepted.Result.RelayInfo.Name));
        Assert.False(refused.IsSuccess);
        Assert.Equal(("UNAUTHORIZED", "Wrong secret."), (refused.Error.Code, refused.Error.Message));
        // Builds a result outside any connection to check that a null response stays null in
        // Result.
        Assert.Null(new RequestResult<AuthenticateResponse?>((AuthenticateResponse?)null).Result);
    }

    [Fact]
    public async Task Event_ReachesOtherEndsEventHandler()
    {
        var serverEvents = new RecordingEventHandler();
        using var pair = await ConnectionPair.StartAsync(Unused, serverEvents, Unused, new RecordingEventHandler());

        // Notify is not awaited; arrival is observed through the server's recording handler.
        pair.Relay.Notify(new PrinterRemovedEvent { PrinterName = "Front desk" });

        var @event = Assert.IsType<PrinterRemovedEvent>(await serverEvents.Received.Task.WaitAsync(Timeout));
        Assert.Equal("Front desk", @event.PrinterName);
    }

    [Fact]
    public async Task Heartbeats_MoveLastHeartbeatOn()
    {
        using var pair = await ConnectionPair.StartAsync(Unused, new RecordingEventHandler(), Unused, new RecordingEventHandler());
        // The polling loop below checks every 20 ms and stops as soon as this value changes or the
        // timeout passes.
        DateTime? first = pair.Server.LastHeartbeat;

        var deadline = Stopwatch.StartNew();
        while (pair.Server.LastHeartbeat == first && deadline.Elapsed < Timeout)
            await Task.Delay(20);

        // A lifted comparison is false when either side is null, so this passes only if a
        // heartbeat was already recorded at Ready and a later one replaced it.
        Assert.True(pair.Server.LastHeartbeat > first);
        Assert.Equal(PrintRelayConnectionState.Ready, pair.Relay.State);
    }

    [Fact]
    public async Task SilentPeer_IsClosedAfterHeartbeatThreshold()
    {
        // The peer is a raw WebSocket with no connection around it, so after the setup it sends,
        // it never sends a heartbeat.
        var (peer, socket) = await ConnectionPair.ConnectSocketsAsync();
        var options = new PrintRelayConnectionOptions { HeartbeatThreshold = 2, CloseTimeout = TimeSpan.FromMilliseconds(100) };
        using var relay = new WebSocketPrintRelayConnection(socket, options, NullLogger.Instance)
        {
            RequestHandler = Unused, EventHandler = new RecordingEventHandler()
        };
        var disconnected = new TaskCompletionSource();
        relay.OnDisconnected += (_, _) => disconnected.TrySetResult();
        _ = relay.ListenAsync();

        var interval = TimeSpan.FromMilliseconds(100);
        // The setup message is built by hand and serialized with the library's own options, so the
        // relay reads it as a real setup asking for a heartbeat every 100 ms.
        var setup = new Message { Type = MessageType.Setup, Timestamp = DateTime.UtcNow, Payload = new ExchangeSetup { HeartbeatInterval = interval } };
        var stopwatch = Stopwatch.StartNew();
        await peer.SendAsync(JsonSerializer.SerializeToUtf8Bytes(setup, SerializationOptions.Json), WebSocketMessageType.Text, true, default);
        await disconnected.Task.WaitAsync(Timeout);

        // With a threshold of 2 and a 100 ms interval, the relay must stay open for at least 200
        // ms before it disconnects.
        Assert.True(stopwatch.Elapsed >= interval * options.HeartbeatThreshold);
        Assert.Equal(PrintRelayConnectionState.Closed, relay.State);
    }

    [Fact]
    public async Task CloseAsync_ClosesOtherEnd()
    {
        using var pair = await ConnectionPair.StartAsync(Unused, new RecordingEventHandler(), Unused, new RecordingEventHandler());
        var serverDisconnected = new TaskCompletionSource();
        pair.Server.OnDisconnected += (_, _) => serverDisconnected.TrySetResult();

        await pair.Relay.CloseAsync("Done.");

        // All three must finish: both listen loops end and the server raises OnDisconnected, or
        // the test fails after ten seconds.
        await Task.WhenAll(pair.ServerListening, pair.RelayListening, serverDisconnected.Task).WaitAsync(Timeout);
        Assert.Equal(PrintRelayConnectionState.Closed, pair.Server.State);
        Assert.False(pair.Server.IsOpen);
    }

    [Fact]
    public async Task ResultWithCloseConnection_ClosesAfterItsResponse()
    {
        // CloseConnection asks the relay to close after it answers, so the server should still get
        // the result before both ends close.
        var relay = new FunctionRequestHandler(_ =>
            new RequestResult<GetPrintersResponse>(new GetPrintersResponse { PrinterInfos = [] }) { CloseConnection = true });
        using var pair = await ConnectionPair.StartAsync(Unused, new RecordingEventHandler(), relay, new RecordingEventHandler());

        var result = await pair.Server.RequestAsync(new GetPrintersRequest());

        Assert.Empty(result.Result.PrinterInfos);
        // Closing after the response ends listening on both ends, which is what lets both tasks
        // complete.
        await Task.WhenAll(pair.ServerListening, pair.RelayListening).WaitAsync(Timeout);
        Assert.Equal((PrintRelayConnectionState.Closed, PrintRelayConnectionState.Closed), (pair.Server.State, pair.Relay.State));
    }

    [Fact]
    public async Task UnregisteredRequest_IsLoggedAndNextRequestIsAnswered()
    {
        var logger = new RecordingLogger();
        using var pair = await ConnectionPair.StartAsync(Unused, new RecordingEventHandler(), Printers, new RecordingEventHandler(), logger);
        using var cancellation = new CancellationTokenSource();

        // This request is left pending and is never awaited here; the token is the only way the
        // test ends it.
        Task unanswered = pair.Server.RequestAsync(new UnknownRequest(), cancellation.Token);
        // A normal answer to the next request shows that the unreadable request did not stop the
        // relay's listen loop.
        var answered = await pair.Server.RequestAsync(new GetPrintersRequest());

        Assert.True(answered.IsSuccess);
        // The lock matches the logger's writer lock, because entries are added from the relay's
        // listening side.
        lock (logger.Entries)
            Assert.Contains(logger.Entries, entry => entry is { Level: LogLevel.Warning, Exception: InvalidMessageException });
        // ThrowsAnyAsync also accepts subclasses such as TaskCanceledException, so either form of
        // cancellation passes.
        await cancellation.CancelAsync();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => unanswered);
    }

    [Fact]
    public async Task MessageOverBufferSize_EndsListeningWithConnectionException()
    {
        // Gives the relay a 1024-byte message buffer.
        using var pair = await ConnectionPair.StartAsync(Unused, new RecordingEventHandler(), Printers, new RecordingEventHandler(),
            relayOptions: new() { MessageBufferSize = 1024 });

        // A 4096-character secret makes the request larger than the relay's 1024-byte buffer. The
        // request is not awaited because the relay closes instead of answering.
        _ = pair.Server.RequestAsync(new AuthenticateRequest { RelayId = PrintRelayId.CreateUnique(), Secret = new string('x', 4096) });

        await Assert.ThrowsAsync<PrintRelayConnectionException>(() => pair.RelayListening.WaitAsync(Timeout));
        Assert.Equal(PrintRelayConnectionState.Closed, pair.Relay.State);
    }
}
