/*
 * Tests handler registration through dependency injection. AddRequestHandlers and AddEventHandlers
 * scan this assembly, which declares GetPrintersHandler and PrinterRemovedHandler. The tests
 * expect the resolved connection handlers to route each message to the matching typed handler.
 * Each test builds a fresh provider and uses the same resolved handlers on both ends of a
 * ConnectionPair. It then checks that a request gets the typed handler's answer and that an event
 * reaches the typed handler.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Extensions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Events;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Requests;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Tests;

internal sealed class GetPrintersHandler : IRequestHandler<GetPrintersRequest, GetPrintersResponse>
{
    /// <summary>
    /// A GetPrintersResponse is passed where a RequestResult is expected, so the result type must
    /// convert implicitly from its response.
    /// </summary>
    public Task<RequestResult<GetPrintersResponse>> HandleAsync(GetPrintersRequest request,
        IPrintRelayConnection connection, CancellationToken cancellationToken = default) =>
        Task.FromResult<RequestResult<GetPrintersResponse>>(new GetPrintersResponse
        {
            PrinterInfos =
            [
                new()
                {
                    // Resolution is left at its defaults; the test only reads the printer's name.
                    Printer = new() { Name = "Front desk", Manufacturer = new("Zebra"), Resolution = new() },
                    Status = PrinterStatus.Online
                }
            ]
        });
}

internal sealed class PrinterRemovedHandler(TaskCompletionSource<PrinterRemovedEvent> received)
    : IEventHandler<PrinterRemovedEvent>
{
    public Task HandleAsync(PrinterRemovedEvent @event, IPrintRelayConnection connection, CancellationToken token)
    {
        received.TrySetResult(@event);
        return Task.CompletedTask;
    }
}

public class DispatcherTests
{
    /// <summary>
    /// Each test gets its own class instance and provider, so this source is completed only by its
    /// own test's event.
    /// </summary>
    private readonly TaskCompletionSource<PrinterRemovedEvent> _received = new();

    private async Task<ConnectionPair> StartWithRegisteredHandlersAsync()
    {
        var services = new ServiceCollection();
        // Registering the source lets the container build PrinterRemovedHandler, which needs it.
        services.AddSingleton(_received);
        services.AddRequestHandlers(typeof(DispatcherTests).Assembly);
        services.AddEventHandlers(typeof(DispatcherTests).Assembly);
        var provider = services.BuildServiceProvider();

        var requestHandler = provider.GetRequiredService<IPrintRelayConnectionRequestHandler>();
        var eventHandler = provider.GetRequiredService<IPrintRelayConnectionEventHandler>();
        // Both ends get the same resolved handlers, so the server can answer requests and the
        // relay can receive events with the same setup.
        return await ConnectionPair.StartAsync(requestHandler, eventHandler, requestHandler, eventHandler);
    }

    [Fact]
    public async Task Request_ReachesItsRegisteredHandler()
    {
        using var pair = await StartWithRegisteredHandlersAsync();

        var result = await pair.Server.RequestAsync(new GetPrintersRequest());

        // Assert.Single also requires that exactly one printer came back, matching the handler's
        // fixed list.
        Assert.Equal("Front desk", Assert.Single(result.Result.PrinterInfos).Printer.Name);
    }

    [Fact]
    public async Task Event_ReachesItsRegisteredHandler()
    {
        using var pair = await StartWithRegisteredHandlersAsync();

        pair.Relay.Notify(new PrinterRemovedEvent { PrinterName = "Front desk" });

        Assert.Equal("Front desk", (await _received.Task.WaitAsync(TimeSpan.FromSeconds(10))).PrinterName);
    }
}
