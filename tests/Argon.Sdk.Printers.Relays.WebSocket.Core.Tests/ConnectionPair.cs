/*
 * Sets up two real print relay connections that talk over a loopback TCP socket, and provides the
 * small handlers and logger the tests plug into them. ConnectSocketsAsync opens one TCP connection
 * to itself and wraps its two streams as a server-side and a client-side WebSocket. StartAsync
 * wraps those sockets in connections, attaches the given handlers, and starts both listen loops.
 * It then runs the server's setup and returns only once the relay end reports Ready. The listen
 * tasks are kept unawaited so tests can watch listening end, and Dispose disposes both
 * connections.
 */
using System.Net;
using System.Net.Sockets;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Tests;

/// <summary>
///     Two real ends over a loopback socket: the server's end, which sets the exchange up, and the relay's.
/// </summary>
internal sealed class ConnectionPair : IDisposable
{
    public required WebSocketPrintRelayConnection Server { get; init; }
    public required WebSocketPrintRelayConnection Relay { get; init; }
    public required Task ServerListening { get; init; }
    public required Task RelayListening { get; init; }

    public static async Task<(System.Net.WebSockets.WebSocket Server, System.Net.WebSockets.WebSocket Relay)> ConnectSocketsAsync()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new TcpClient();
        // The connect is started before the accept is awaited, so the client's attempt is already
        // in flight when the listener waits for it.
        Task connecting = client.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        TcpClient accepted = await listener.AcceptTcpClientAsync();
        await connecting;
        // Only one connection is needed, so the listener stops once it has accepted; the accepted
        // client is kept and used.
        listener.Stop();

        // CreateFromStream skips the HTTP upgrade handshake. IsServer decides which side masks its
        // frames under the WebSocket protocol, so the two ends must be given opposite values.
        return (System.Net.WebSockets.WebSocket.CreateFromStream(accepted.GetStream(), new() { IsServer = true }),
            System.Net.WebSockets.WebSocket.CreateFromStream(client.GetStream(), new() { IsServer = false }));
    }

    public static async Task<ConnectionPair> StartAsync(
        IPrintRelayConnectionRequestHandler serverRequestHandler, IPrintRelayConnectionEventHandler serverEventHandler,
        IPrintRelayConnectionRequestHandler relayRequestHandler, IPrintRelayConnectionEventHandler relayEventHandler,
        ILogger? relayLogger = null, PrintRelayConnectionOptions? relayOptions = null)
    {
        var (serverSocket, relaySocket) = await ConnectSocketsAsync();
        var server = new WebSocketPrintRelayConnection(serverSocket, new(), NullLogger.Instance)
        {
            RequestHandler = serverRequestHandler, EventHandler = serverEventHandler
        };
        var relay = new WebSocketPrintRelayConnection(relaySocket, relayOptions ?? new(), relayLogger ?? NullLogger.Instance)
        {
            RequestHandler = relayRequestHandler, EventHandler = relayEventHandler
        };

        // The handler is attached before either listen loop starts, so the relay's change to Ready
        // cannot happen before anything is watching.
        var relayReady = new TaskCompletionSource();
        relay.StateChanged += (_, state) =>
        {
            if (state is PrintRelayConnectionState.Ready) relayReady.TrySetResult();
        };
        // Both tasks are kept rather than awaited, because they finish only when a connection
        // stops listening.
        Task serverListening = server.ListenAsync(), relayListening = relay.ListenAsync();
        await server.SetupAsync(TimeSpan.FromSeconds(1));
        // If the relay never reaches Ready within ten seconds, WaitAsync throws TimeoutException
        // and StartAsync fails.
        await relayReady.Task.WaitAsync(TimeSpan.FromSeconds(10));

        return new() { Server = server, Relay = relay, ServerListening = serverListening, RelayListening = relayListening };
    }

    public void Dispose()
    {
        Server.Dispose();
        Relay.Dispose();
    }
}

/// <summary>A request handler that answers with what its function returns.</summary>
internal sealed class FunctionRequestHandler(Func<IRequest, object?> handle) : IPrintRelayConnectionRequestHandler
{
    /// <summary>
    /// The function runs synchronously, and the connection and cancellation token are ignored.
    /// </summary>
    public Task<object?> HandleAsync(IRequest request, IPrintRelayConnection connection, CancellationToken cancellationToken) =>
        Task.FromResult(handle(request));
}

/// <summary>An event handler that hands on the first event it gets.</summary>
internal sealed class RecordingEventHandler : IPrintRelayConnectionEventHandler
{
    /// <summary>
    /// Only the first event completes this source; TrySetResult quietly ignores any later events.
    /// </summary>
    public TaskCompletionSource<IEvent> Received { get; } = new();

    public Task HandleAsync(IEvent @event, IPrintRelayConnection connection, CancellationToken cancellationToken)
    {
        Received.TrySetResult(@event);
        return Task.CompletedTask;
    }
}

/// <summary>A logger that keeps the levels and exceptions of what is logged.</summary>
internal sealed class RecordingLogger : ILogger
{
    /// <summary>
    /// The list is locked on itself while it is written, so readers must take the same lock, as
    /// ConnectionTests does.
    /// </summary>
    public List<(LogLevel Level, Exception? Exception)> Entries { get; } = [];

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    /// <summary>
    /// Every level is enabled and no scope is created, so every logging call reaches Log.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        // Only the level and exception are kept; the formatter is never called, so message text is
        // not recorded.
        lock (Entries) Entries.Add((logLevel, exception));
    }
}
