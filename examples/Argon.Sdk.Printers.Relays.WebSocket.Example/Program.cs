// Plays both callers of the library over a real WebSocket on this machine:
// an HttpListener on 127.0.0.1 is the Argon server's end, a ClientWebSocket the print relay's end.
using System.Net;
using System.Net.WebSockets;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Authentication;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Events;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Requests;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Requests.Labels;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels.Enums;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers.Enums;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Relays;
using Microsoft.Extensions.Logging.Abstractions;

// The first argument, if given, is the port, else 5180. The listener prefix and the client URI
// both use it, so the two ends meet. A non-numeric argument makes int.Parse throw.
int port = args.Length > 0 ? int.Parse(args[0]) : 5180;
// The same id is given to the server's handler and sent in each authenticate request. Together
// with the secret, it decides which attempt is accepted.
var relayId = PrintRelayId.CreateUnique();
// This list object is handed to RelayRequestHandler, so printers.get returns it, and the status
// event below copies its first entry.
List<PrinterInfo> printers =
[
    new()
    {
        Printer = new()
        {
            Name = "Front desk", Manufacturer = new("Zebra"), Resolution = new() { Horizontal = 203, Vertical = 203 },
            SupportedLabelTypes = [LabelType.Inventory]
        },
        Status = PrinterStatus.Online
    }
];

// The listener must be started before the client connects, or the connection has nothing to reach.
using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
using var relaySocket = new ClientWebSocket();
// The connect is started but not awaited yet. Its handshake completes only once the listener
// accepts the context and the WebSocket below, so awaiting it first would wait forever.
Task connecting = relaySocket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None);
HttpListenerContext context = await listener.GetContextAsync();
System.Net.WebSockets.WebSocket serverSocket = (await context.AcceptWebSocketAsync(null)).WebSocket;
await connecting;

// Kept in a variable so that the program can later wait on its Received task.
var serverEvents = new PrintingEventHandler("server");
using var server = new WebSocketPrintRelayConnection(serverSocket, new(), NullLogger.Instance)
{
    RequestHandler = new ServerRequestHandler(relayId, "relay-secret"), EventHandler = serverEvents
};
// The two ends are swapped in role: the server end answers authentication, and the relay end
// answers printer requests.
using var relay = new WebSocketPrintRelayConnection(relaySocket, new(), NullLogger.Instance)
{
    RequestHandler = new RelayRequestHandler(printers), EventHandler = new PrintingEventHandler("relay")
};

var relayReady = new TaskCompletionSource();
// The relay end never calls SetupAsync. It becomes Ready inside ListenAsync when the server's
// Setup message arrives. The handler is attached before listening starts so that change is not
// missed. TrySetResult tolerates a second Ready.
relay.StateChanged += (_, state) =>
{
    if (state is PrintRelayConnectionState.Ready) relayReady.TrySetResult();
};
// Both loops run until their connection is Closed. They are awaited only at the end.
Task serverListening = server.ListenAsync();
Task relayListening = relay.ListenAsync();
// The server end becomes Ready at once and sends a 5-second heartbeat interval to the relay.
await server.SetupAsync(TimeSpan.FromSeconds(5));
await relayReady.Task;
Console.WriteLine($"setup: server {server.State}, relay {relay.State}");

// The first secret does not match, so the server answers UNAUTHORIZED. The second matches together
// with relayId and is accepted.
foreach (string secret in new[] { "wrong-secret", "relay-secret" })
{
    var authenticated = await relay.RequestAsync(new AuthenticateRequest { RelayId = relayId, Secret = secret });
    Console.WriteLine($"authenticate with '{secret}': {Show(authenticated, response => $"accepted as {response.RelayInfo.Name}")}");
}

var printersResult = await server.RequestAsync(new GetPrintersRequest());
Console.WriteLine($"printers.get: {Show(printersResult, response => string.Join(", ",
    response.PrinterInfos.Select(info => $"{info.Printer.Name} ({info.Printer.Manufacturer.Name}, {info.Status})")))}");

// The first name, Front desk, comes from the printers.get answer and is found. Back office is not
// in the list, so the relay answers PRINTER_NOT_FOUND.
foreach (string printerName in new[] { printersResult.Result.PrinterInfos[0].Printer.Name, "Back office" })
{
    var label = new InventoryLabel
    {
        Id = Guid.NewGuid(), Title = "Cordless drill", Quantity = "2", ItemType = "Tool", Description = "18 V",
        ProtocolVersion = LabelProtocolVersion.Latest
    };
    var printed = await server.RequestAsync(new PrintInventoryLabelRequest { PrinterName = printerName, Label = label });
    Console.WriteLine($"print.label.inventory on '{printerName}': {Show(printed, _ => "printed")}");
}

// The with expression makes a copy marked Offline, so the printers list itself keeps the printer
// Online.
relay.Notify(new PrinterStatusChangedEvent
{
    OccurredAt = DateTime.UtcNow, PrinterInfo = printers[0] with { Status = PrinterStatus.Offline }
});
// Notify is not awaited, so this waits until the server's event handler has actually run before
// closing.
await serverEvents.Received.Task;

// The server's ListenAsync receives the close and closes its own end, so both listen loops finish.
await relay.CloseAsync("Relay shutting down.");
// A connection error rethrown by either ListenAsync would surface here.
await Task.WhenAll(serverListening, relayListening);
Console.WriteLine($"close: relay {relay.State}, server {server.State}");

// On success the result goes through describe, otherwise the error code and message are shown.
static string Show<TResult>(RequestResult<TResult> result, Func<TResult, string> describe) =>
    result.IsSuccess ? describe(result.Result) : $"error {result.Error.Code}: {result.Error.Message}";

// The server's part: it answers the relay's authentication.
sealed class ServerRequestHandler(PrintRelayId relayId, string secret) : IPrintRelayConnectionRequestHandler
{
    public Task<object?> HandleAsync(IRequest request, IPrintRelayConnection connection,
        CancellationToken cancellationToken)
    {
        // Any request that is not an authenticate request with both the expected id and secret
        // gets the UNAUTHORIZED error. Both branches convert implicitly to the RequestResult.
        RequestResult<AuthenticateResponse> result =
            request is AuthenticateRequest authenticate && authenticate.RelayId == relayId && authenticate.Secret == secret
                ? new AuthenticateResponse { RelayInfo = new() { Id = relayId, Name = "Warehouse relay", Enabled = true } }
                : new RequestError { Code = "UNAUTHORIZED", Message = "Unknown relay or wrong secret." };
        return Task.FromResult<object?>(result);
    }
}

// The relay's part: it lists its printers and prints labels on them.
sealed class RelayRequestHandler(List<PrinterInfo> printers) : IPrintRelayConnectionRequestHandler
{
    /// <summary>
    /// Request types other than the two handled give a null result.
    /// </summary>
    public Task<object?> HandleAsync(IRequest request, IPrintRelayConnection connection,
        CancellationToken cancellationToken) => Task.FromResult<object?>(request switch
    {
        GetPrintersRequest => new RequestResult<GetPrintersResponse>(new GetPrintersResponse { PrinterInfos = printers }),
        PrintInventoryLabelRequest print => Print(print),
        _ => null
    });

    private RequestResult<PrintLabelResponse> Print(PrintInventoryLabelRequest request)
    {
        // Names are compared with ordinal string equality, so a difference only in case is not
        // found.
        if (!printers.Exists(info => info.Printer.Name == request.PrinterName))
            return new RequestError { Code = "PRINTER_NOT_FOUND", Message = $"No printer named '{request.PrinterName}'." };

        InventoryLabel label = request.Label;
        Console.WriteLine($"  relay prints on '{request.PrinterName}': {label.Title}, {label.Quantity} x {label.ItemType}, " +
                          $"{label.Description} (label protocol {label.ProtocolVersion})");
        // Printing here only writes to the console before answering with an empty response.
        return new PrintLabelResponse();
    }
}

sealed class PrintingEventHandler(string end) : IPrintRelayConnectionEventHandler
{
    public TaskCompletionSource Received { get; } = new();

    public Task HandleAsync(IEvent @event, IPrintRelayConnection connection, CancellationToken cancellationToken)
    {
        // The property pattern prints only status events whose PrinterInfo is not null.
        if (@event is PrinterStatusChangedEvent { PrinterInfo: { } info })
            Console.WriteLine($"{end} got {@event.Identifier}: '{info.Printer.Name}' is {info.Status}");
        // Received completes on any event, whatever its type. TrySetResult keeps later events from
        // throwing.
        Received.TrySetResult();
        return Task.CompletedTask;
    }
}
