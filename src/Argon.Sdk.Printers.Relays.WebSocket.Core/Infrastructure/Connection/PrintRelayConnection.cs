/*
 * Runs one end of a JSON-over-WebSocket protocol. It sends correlated requests and awaits their
 * replies, sends events and heartbeats, and routes received text frames to response matching,
 * heartbeat tracking, or background request and event handlers. Outgoing requests wait in a
 * dictionary keyed by a fresh correlation GUID until a Response with that ID completes them or
 * they time out. Messages are dispatched only in the Ready state. Derived classes implement
 * ListenAsync and use the protected ReceiveAsync, HandleMessage, SendMessageAsync and
 * SetupHeartbeatTimer as building blocks. CloseAsync moves to Closed, stops the heartbeat timer,
 * closes or aborts the socket, and cancels a connection-wide token that receives, request waits
 * and background handlers are given.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection.Exceptions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Listening.Exceptions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Exceptions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Serialization;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection;

public abstract class PrintRelayConnection<TOptions> : IPrintRelayConnection
    where TOptions : PrintRelayConnectionOptions, new()
{
    /// <summary>
    /// Requests awaiting a reply, keyed by the correlation ID sent with them. An entry is removed
    /// when the matching response arrives or in RequestAsync's finally block, whichever comes
    /// first.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, IPendingRequest> _pendingRequests = new();
    /// <summary>
    /// Connection-wide cancellation. CloseAsync and Dispose cancel it, and it is linked into
    /// receives, request waits, background sends and handler calls.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private readonly System.Net.WebSockets.WebSocket _webSocket;
    private readonly InboundConverter _inboundConverter;
    /// <summary>
    /// Binary semaphore guarding _internalState, used only by the State property.
    /// </summary>
    private readonly SemaphoreSlim _internalStateLock = new(1, 1);
    private PrintRelayConnectionState _internalState;
    private HeartbeatTimer? _timer;
    /// <summary>
    /// Heartbeat timeout cached on the first heartbeat tick, then reused.
    /// </summary>
    private TimeSpan? _heartbeatTimeout;

    protected readonly TOptions Options;
    protected readonly ILogger Logger;

    public PrintRelayConnectionId Id { get; } = PrintRelayConnectionId.CreateUnique();
    public DateTime ConnectedAt { get; } = DateTime.UtcNow;

    public event EventHandler? OnDisconnected;
    public event EventHandler<PrintRelayConnectionState>? StateChanged;

    public abstract Task ListenAsync();

    /// <summary>
    /// Supplies HeartbeatInterval and must be set before SetupHeartbeatTimer is called, otherwise
    /// that call throws.
    /// </summary>
    internal ExchangeSetup? Setup { get; set; }

    public PrintRelayConnectionState State
    {
        get
        {
            _internalStateLock.Wait();
            var state = _internalState;
            _internalStateLock.Release();
            return state;
        }
        protected set
        {
            _internalStateLock.Wait();
            // Assigning the current value does nothing and raises no StateChanged.
            if (_internalState == value)
            {
                _internalStateLock.Release();
                return;
            }

            _internalState = value;
            _internalStateLock.Release();

            // Raised after the semaphore is released: SemaphoreSlim is not reentrant, so a handler
            // that read State while the lock was held would block forever.
            StateChanged?.Invoke(this, value);
        }
    }

    /// <summary>
    /// CloseSent still counts as open because the socket can keep receiving until the peer answers
    /// our close frame.
    /// </summary>
    public bool IsOpen => _webSocket.State is WebSocketState.Open or WebSocketState.CloseSent;

    public DateTime? LastHeartbeat { get; private set; }

    public required IPrintRelayConnectionRequestHandler RequestHandler { get; init; }

    public required IPrintRelayConnectionEventHandler EventHandler { get; init; }

    protected PrintRelayConnection(System.Net.WebSockets.WebSocket webSocket, TOptions options, ILogger logger)
    {
        Options = options;
        Logger = logger;
        _webSocket = webSocket;
        _inboundConverter = new();
    }

    /// <summary>
    /// Sends a request and waits for the Response with the same correlation ID. Waiting ends when
    /// the caller's token, Options.RequestTimeout or the connection token fires.
    /// </summary>
    public async Task<RequestResult<TResult>>
        RequestAsync<TResult>(IRequest<TResult> request, CancellationToken cancellationToken = default)
        where TResult : notnull
    {
        // Only Open is accepted here, unlike IsOpen, which also allows CloseSent.
        if (_webSocket.State != WebSocketState.Open)
            throw new PrintRelayConnectionException("WebSocket is not open. Cannot send request.");

        PendingRequest<TResult> pendingRequest = new();
        Guid correlationId = Guid.NewGuid();
        // The entry is registered before sending so that a response arriving immediately still
        // finds it.
        if (!_pendingRequests.TryAdd(correlationId, pendingRequest))
            throw new PrintRelayConnectionException("Failed to add pending request. This should not happen.");

        try
        {
            Message message = new()
            {
                Type = MessageType.Request,
                Timestamp = DateTime.UtcNow,
                CorrelationId = correlationId,
                Payload = request
            };

            await SendMessageAsync(message, cancellationToken);

            // The timeout starts only after the send completes, so time spent sending does not
            // count toward RequestTimeout.
            using var timeoutCancellationTokenSource = new CancellationTokenSource(Options.RequestTimeout);
            CancellationToken[] tokens =
            [
                cancellationToken, timeoutCancellationTokenSource.Token, _cancellationTokenSource.Token
            ];

            using var combinedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(tokens);
            return await pendingRequest.WaitAsync(combinedCancellationTokenSource.Token);
        }
        finally
        {
            Logger.LogDebug("Removing pending request with correlation ID {CorrelationId}.", correlationId);
            // If HandleResponseMessage already removed the entry, this does nothing. Otherwise it
            // clears entries left by a timeout, a cancellation or a failed send.
            _pendingRequests.TryRemove(correlationId, out _);
        }
    }

    /// <summary>
    /// Fire-and-forget: the only synchronous check is the socket state. The method returns before
    /// the event is sent, and the caller never sees send errors.
    /// </summary>
    public void Notify(IEvent @event)
    {
        if (_webSocket.State != WebSocketState.Open)
            throw new PrintRelayConnectionException("WebSocket is not open. Cannot send event.");

        _ = Task.Run(async () =>
        {
            Message message = new()
            {
                Type = MessageType.Event,
                Timestamp = DateTime.UtcNow,
                Payload = @event
            };

            await SendMessageAsync(message, _cancellationTokenSource.Token);
        }, _cancellationTokenSource.Token);
    }

    /// <summary>
    /// Reads one complete frame sequence and classifies it: a Close frame becomes Close, text is
    /// deserialized into a Message (null if the JSON is the literal null), and binary becomes
    /// Unhandled.
    /// </summary>
    protected async Task<ReceiveResult> ReceiveAsync(CancellationToken cancellationToken = default)
    {
        using var linkedCts =
            CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cancellationTokenSource.Token);

        try
        {
            (byte[] payload, WebSocketMessageType messageType) = await ReceiveFullMessageAsync(linkedCts.Token);

            switch (messageType)
            {
                case WebSocketMessageType.Close:
                    return new() { Type = ReceiveResultType.Close };
                case WebSocketMessageType.Text:
                    return new() { Type = ReceiveResultType.Message, Message = Deserialize(payload) };
                case WebSocketMessageType.Binary:
                default:
                    return new() { Type = ReceiveResultType.Unhandled };
            }
        }
        catch (JsonException jsonException)
        {
            throw new InvalidMessageException(
                "Received message is not a valid JSON or does not match the expected format.", jsonException);
        }
        catch (OperationCanceledException)
        {
            Logger.LogDebug("Receive operation was canceled. Considering connection closed.");
            return new() { Type = ReceiveResultType.Close };
        }
        catch (WebSocketException exception)
        {
            throw new PrintRelayConnectionException("WebSocket error occurred while receiving message.", exception);
        }
        catch (Exception exception)
        {
            throw new PrintRelayConnectionException("An error occurred while receiving message.", exception);
        }
    }

    /// <summary>
    /// Gathers fragments until EndOfMessage. Options.MessageBufferSize sets both the read buffer
    /// size and the total size allowed. With the 1048576-byte default, fragments of 800000 and
    /// 300000 bytes fail on the second one, because 1100000 exceeds the limit.
    /// </summary>
    private async Task<(byte[] Payload, WebSocketMessageType MessageType)> ReceiveFullMessageAsync(
        CancellationToken cancellationToken)
    {
        byte[] buffer = new byte[Options.MessageBufferSize];
        using MemoryStream stream = new();
        WebSocketReceiveResult result;

        do
        {
            result = await _webSocket.ReceiveAsync(buffer, cancellationToken);

            // A Close frame ends the read at once, and any fragments gathered so far are
            // discarded.
            if (result.MessageType == WebSocketMessageType.Close)
                return ([], result.MessageType);

            if (stream.Length + result.Count > Options.MessageBufferSize)
                throw new PrintRelayConnectionException(
                    $"Received message exceeds the maximum message size of {Options.MessageBufferSize} bytes.");

            // Accumulate fragments
            stream.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage && !cancellationToken.IsCancellationRequested);

        // The loop also exits on cancellation in mid-message; throwing here keeps a partial
        // payload from being returned.
        cancellationToken.ThrowIfCancellationRequested();
        return (stream.ToArray(), result.MessageType);
    }

    /// <summary>
    /// Entry point for each received message. Messages arriving after close are silently dropped,
    /// and in any state other than Ready or Closed this throws.
    /// </summary>
    protected void HandleMessage(Message message)
    {
        if (State is PrintRelayConnectionState.Closed) return;

        if (State is not PrintRelayConnectionState.Ready)
            throw new PrintRelayConnectionNotInitializedException();

        switch (message.Type)
        {
            case MessageType.Response:
                HandleResponseMessage(message);
                return;
            case MessageType.Heartbeat:
                HandleHeartbeatMessage(message);
                return;
            case MessageType.Request:
            case MessageType.Event:
                HandleInboundMessage(message);
                return;
            // Setup is not listed, so a Setup message reaching this method falls to the default
            // branch and throws.
            case MessageType.Unknown:
            case MessageType.Error:
            default:
                throw new InvalidOperationException($"Unexpected message type {message.Type} expected at this point.");
        }
    }

    private void HandleHeartbeatMessage(Message message)
    {
        if (message.Type != MessageType.Heartbeat)
            throw new InvalidOperationException($"Unexpected message type {message.Type} for heartbeat.");

        // Only inbound heartbeats refresh LastHeartbeat, and SendHeartbeatAsync measures the
        // timeout against this value.
        LastHeartbeat = DateTime.UtcNow;
    }

    private void HandleResponseMessage(Message message)
    {
        if (message.Type != MessageType.Response) return;
        // Responses with no correlation ID, or with one that is no longer pending (answered, timed
        // out or cancelled), are dropped silently. Removing the entry here also means a duplicate
        // response finds nothing.
        if (!message.CorrelationId.HasValue ||
            !_pendingRequests.TryRemove(message.CorrelationId.Value, out var pendingRequest)) return;

        try
        {
            Response? response = JsonSerializer.Deserialize<Response>(
                (message.Payload as JsonElement?).GetValueOrDefault(), SerializationOptions.Json);
            if (response == null)
            {
                pendingRequest.TrySetException(new RequestException("Response payload is null or invalid."));
                return;
            }

            // A success response goes through HandleSuccessResponse and an error response through
            // HandleErrorResponse. If the chosen path reports false, the request is failed with a
            // RequestException.
            if (response.IsSuccess && !HandleSuccessResponse(pendingRequest, response) ||
                !response.IsSuccess && !HandleErrorResponse(pendingRequest, response))
            {
                pendingRequest.TrySetException(new RequestException(
                    "Failed to set result for this request. Response is maybe not matching expected type."));
            }
        }
        catch (JsonException exception)
        {
            pendingRequest.TrySetException(new RequestException("Failed to deserialize response payload.", exception));
        }
    }

    /// <summary>
    /// Uses reflection to build RequestResult&lt;T&gt; for the pending request's result type,
    /// passing the error to its constructor. A missing error is replaced by a generic
    /// UNKNOWN_ERROR.
    /// </summary>
    private static bool HandleErrorResponse(IPendingRequest pendingRequest, Response response)
    {
        Type resultType = pendingRequest.ResultType;
        Type requestResultType = typeof(RequestResult<>).MakeGenericType(resultType);

        RequestError error = response.Error ?? new RequestError
        {
            Message = "An unknown error occurred. No details provided by called party.",
            Code = "UNKNOWN_ERROR"
        };

        object? requestResult = Activator.CreateInstance(requestResultType, error);
        return requestResult != null
            ? pendingRequest.TrySetResult(requestResult)
            : pendingRequest.TrySetException(new RequestException("Failed to create RequestResult instance."));
    }

    /// <summary>
    /// Result must arrive as a JsonElement, which is deserialized into the pending request's
    /// ResultType. For a string request, a result of "ok" becomes a RequestResult&lt;string&gt;
    /// built from "ok". An absent result, a non-JsonElement result or a JSON null gives null, and
    /// the request fails.
    /// </summary>
    private static bool HandleSuccessResponse(IPendingRequest pendingRequest, Response response)
    {
        Type resultType = pendingRequest.ResultType;
        Type requestResultType = typeof(RequestResult<>).MakeGenericType(resultType);

        object? responseResult = response.Result is JsonElement element
            ? JsonSerializer.Deserialize(element, resultType, SerializationOptions.Json)
            : null;

        object? requestResult = responseResult != null && responseResult.GetType().IsAssignableTo(resultType)
            ? Activator.CreateInstance(requestResultType, responseResult)
            : null;

        return requestResult != null
            ? pendingRequest.TrySetResult(requestResult)
            : pendingRequest.TrySetException(new RequestException("Failed to create RequestResult instance."));
    }

    /// <summary>
    /// Handles Request and Event messages. The payload must be a JsonElement, and it is read first
    /// as an Inbound envelope.
    /// </summary>
    private void HandleInboundMessage(Message message)
    {
        if (message?.Payload is not JsonElement element)
            throw new InvalidMessageException("Inbound message or inner payload is null or invalid.");

        try
        {
            // The converter later uses this envelope together with the raw payload to build the
            // typed request or event.
            Inbound? inbound = JsonSerializer.Deserialize<Inbound>(element, SerializationOptions.Json);
            if (inbound == null)
                throw new InvalidMessageException("Inbound message payload is null.");

            switch (message.Type)
            {
                case MessageType.Request:
                    HandleRequestInbound(inbound, message);
                    break;
                case MessageType.Event:
                    HandleEventInbound(inbound, message);
                    break;
                case MessageType.Unknown:
                case MessageType.Response:
                case MessageType.Error:
                case MessageType.Heartbeat:
                default:
                    throw new InvalidOperationException($"Message of type {message.Type} unexpected at this point.");
            }
        }
        catch (Serialization.Exceptions.InvalidRequestTypeException exception)
        {
            throw new InvalidMessageException("Invalid or unsupported request type in inbound message.", exception);
        }
        catch (Serialization.Exceptions.InvalidEventTypeException exception)
        {
            throw new InvalidMessageException("Invalid or unsupported event type in inbound message.", exception);
        }
    }

    /// <summary>
    /// Deserialization happens on the calling thread, so a bad payload throws there. The handler,
    /// reply and optional close run in the background.
    /// </summary>
    private void HandleRequestInbound(Inbound inbound, Message message)
    {
        IRequest request = _inboundConverter.DeserializeRequest(inbound, message.Payload);
        Guid? correlationId = message.CorrelationId;

        _ = Task.Run(async () =>
        {
            try
            {
                object response = await RequestHandler.HandleAsync(request, this, _cancellationTokenSource.Token);

                Type requestResultType = typeof(RequestResult<>).MakeGenericType(request.ResponseType);

                // The handler must return RequestResult<ResponseType> that is also the non-generic
                // RequestResult, which supplies IsSuccess.
                if (!response.GetType().IsAssignableTo(requestResultType) ||
                    response is not RequestResult requestResult)
                    throw new RequestException(
                        $"Response type {response.GetType().Name} does not match expected response type {request.ResponseType.Name} or is not a valid IRequestResult."
                    );

                Response responsePayload = new Response
                {
                    IsSuccess = false
                };

                // Properties are read by reflection from the closed generic type, because the
                // concrete result type is known only at run time. A missing CloseConnection
                // property counts as false.
                var closeConnectionProperty = requestResultType.GetProperty("CloseConnection");
                bool closeConnection = (closeConnectionProperty?.GetValue(response) as bool?) ?? false;

                if (requestResult.IsSuccess)
                {
                    var resultProperty = requestResultType.GetProperty("Result");
                    responsePayload.IsSuccess = true;
                    responsePayload.Result = resultProperty?.GetValue(response);
                }
                else
                {
                    var errorProperty = requestResultType.GetProperty("Error");
                    responsePayload.IsSuccess = false;
                    responsePayload.Error = errorProperty?.GetValue(response) as RequestError;
                }

                Message responseMessage = new()
                {
                    CorrelationId = correlationId,
                    Payload = responsePayload,
                    Timestamp = DateTime.UtcNow,
                    Type = MessageType.Response
                };

                // The reply is sent before any close, so the peer receives the answer to its
                // request first.
                await SendMessageAsync(responseMessage, _cancellationTokenSource.Token);

                if (closeConnection)
                    await CloseAsync("Request led to connection closure.",
                        _cancellationTokenSource.Token);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "An error occurred while handling request of type {RequestType}:{RequestVersion}.",
                    request.Identifier, request.Version);
            }
        });
    }

    /// <summary>
    /// Same split as for requests: the event is deserialized synchronously, then handled in the
    /// background, where failures are only logged.
    /// </summary>
    private void HandleEventInbound(Inbound inbound, Message message)
    {
        var @event = _inboundConverter.DeserializeEvent(inbound, message.Payload);

        _ = Task.Run(async () =>
        {
            try
            {
                await EventHandler.HandleAsync(@event, this, _cancellationTokenSource.Token);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "An error occurred while handling event of type {EventType}:{EventVersion}.",
                    @event.Identifier, @event.Version);
            }
        }, _cancellationTokenSource.Token);
    }

    /// <summary>
    /// Serializes the message to UTF-8 JSON and sends it as a single, complete text frame.
    /// </summary>
    protected async Task SendMessageAsync(Message message, CancellationToken cancellationToken = default)
    {
        var payload = Serialize(message);
        await _webSocket.SendAsync(payload, WebSocketMessageType.Text, true, cancellationToken);
    }

    /// <summary>
    /// Requires Setup. LastHeartbeat is reset to now so that the timeout window starts from this
    /// moment rather than from a stale or missing value.
    /// </summary>
    protected void SetupHeartbeatTimer()
    {
        if (Setup is null)
            throw new PrintRelayConnectionException("Setup is null. Cannot setup heartbeat timer.");

        LastHeartbeat = DateTime.UtcNow;
        _timer = new(Setup.HeartbeatInterval);
        // The returned task is discarded, so the timer never observes failures inside
        // SendHeartbeatAsync.
        _timer.OnHeartbeat += (_, _) => SendHeartbeatAsync().ConfigureAwait(false);
        _timer.Start();
    }

    /// <summary>
    /// On each tick in the Ready state, it either closes because the peer has gone silent or sends
    /// a heartbeat. With an interval of 10 seconds and the default threshold of 3, the timeout is
    /// 30 seconds, so 31 seconds without an inbound heartbeat closes the connection.
    /// </summary>
    private async Task SendHeartbeatAsync()
    {
        if (State is not PrintRelayConnectionState.Ready) return;
        if (Setup is null)
            throw new PrintRelayConnectionException(
                "Unexpected internal state. Setup is null while connection is ready.");

        // Computed once, so Setup or Options changes after the first tick have no effect.
        _heartbeatTimeout ??= Setup.HeartbeatInterval * Options.HeartbeatThreshold;

        var now = DateTime.UtcNow;
        // When LastHeartbeat is null, the difference is null and the comparison is false, so a
        // heartbeat is sent instead of closing.
        TimeSpan? lastHeartbeatDifference = now - LastHeartbeat;
        if (lastHeartbeatDifference > _heartbeatTimeout)
        {
            await CloseAsync("Heartbeat timeout exceeded.", _cancellationTokenSource.Token);
            return;
        }

        await SendMessageAsync(new() { Type = MessageType.Heartbeat, Timestamp = now });
    }

    private static byte[] Serialize(Message message) =>
        JsonSerializer.SerializeToUtf8Bytes(message, SerializationOptions.Json);

    private static Message? Deserialize(byte[] data) =>
        JsonSerializer.Deserialize<Message>(data, SerializationOptions.Json);

    /// <summary>
    /// A second call returns at once because the state is already Closed.
    /// </summary>
    public async Task CloseAsync(string reason, CancellationToken cancellationToken = default)
    {
        if (State == PrintRelayConnectionState.Closed) return;
        // State is set before any await, so HandleMessage drops messages and SendHeartbeatAsync
        // stops sending while the close is in progress.
        State = PrintRelayConnectionState.Closed;

        _timer?.Dispose();
        _timer = null;

        try
        {
            Logger.LogDebug("Closing WebSocket connection with reason: {Reason}. WebSocket have state: {State}", reason,
                _webSocket.State);
            // The close handshake starts only from Open or CloseReceived; other socket states go
            // straight to the finally block.
            if (_webSocket.State == WebSocketState.Open || _webSocket.State == WebSocketState.CloseReceived)
            {
                using var timeoutCancellationTokenSource = new CancellationTokenSource(Options.CloseTimeout);
                using var combinedCancellationTokenSource =
                    CancellationTokenSource.CreateLinkedTokenSource(timeoutCancellationTokenSource.Token,
                        cancellationToken);
                await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, reason,
                    combinedCancellationTokenSource.Token);
            }
        }
        catch (OperationCanceledException)
        {
            Logger.LogWarning("Connection aborted after {Time} elapsed. WebSocket state: {State}",
                Options.CloseTimeout,
                _webSocket.State);
            // The socket is aborted when the handshake does not finish within CloseTimeout or the
            // caller cancels.
            _webSocket.Abort();
        }
        finally
        {
            // Cancelling the connection token ends receives, request waits and background
            // handlers. OnDisconnected is raised even if the close handshake threw.
            await _cancellationTokenSource.CancelAsync();
            OnDisconnected?.Invoke(this, EventArgs.Empty);
        }
    }

    public override string ToString() => $"[Id={Id}, ConnectedAt={ConnectedAt}, LastHeartbeat={LastHeartbeat:u}]";

    /// <summary>
    /// Tears down without a close handshake, without setting State to Closed and without raising
    /// OnDisconnected.
    /// </summary>
    public void Dispose()
    {
        _cancellationTokenSource.Cancel();
        _cancellationTokenSource.Dispose();
        _timer?.Dispose();
        _webSocket.Dispose();
        GC.SuppressFinalize(this);
    }
}
