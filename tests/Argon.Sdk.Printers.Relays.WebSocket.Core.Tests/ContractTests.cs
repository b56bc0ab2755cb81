/*
 * Checks the JSON wire contract for messages. Payloads are serialized with the library's options,
 * and their identifier and version header is read back into Inbound. InboundConverter is then
 * given both the header and the whole element to rebuild the concrete request or event. Each test
 * traces one message through this path, covering label versions, relay ids, printer events, and
 * identifiers with no registered type.
 */
using System.Text.Json;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Serialization;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Serialization.Exceptions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Authentication;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Events;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Requests.Labels;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers.Enums;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Relays;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Tests;

public class ContractTests
{
    /// <summary>
    /// xUnit creates a new test class instance for each test, so each test gets its own converter.
    /// </summary>
    private readonly InboundConverter _inboundConverter = new();

    // As the connection writes a message's payload: by its runtime type.
    private static JsonElement Serialize(object payload) =>
        JsonSerializer.SerializeToElement(payload, SerializationOptions.Json);

    /// <summary>
    /// Reads only the header fields from the same element; the null-forgiving operator assumes
    /// deserialization never yields null here.
    /// </summary>
    private static Inbound ReadInbound(JsonElement element) =>
        JsonSerializer.Deserialize<Inbound>(element, SerializationOptions.Json)!;

    [Fact]
    public void PrintInventoryLabelRequest_ReadsBackByItsIdentifier()
    {
        var label = new InventoryLabel
        {
            Id = Guid.NewGuid(), Title = "Drill", Quantity = "3", ItemType = "Tool", Description = "Cordless",
            ProtocolVersion = LabelProtocolVersion.Latest
        };
        var element = Serialize(new PrintInventoryLabelRequest { PrinterName = "Front desk", Label = label });

        var inbound = ReadInbound(element);
        var request = Assert.IsType<PrintInventoryLabelRequest>(_inboundConverter.DeserializeRequest(inbound, element));

        // The identifier and version come from the payload's own JSON, so the request type carries
        // its "print.label.inventory" and "1.0" header.
        Assert.Equal(("print.label.inventory", "1.0"), (inbound.Identifier, inbound.Version));
        // Property names are camelCase, and the label's version is written as a plain "1.0.0"
        // string rather than as an object.
        Assert.Equal("1.0.0", element.GetProperty("label").GetProperty("protocolVersion").GetString());
        Assert.Equal("Front desk", request.PrinterName);
        Assert.Equal((label.Id, "Drill", "1.0.0"), (request.Label.Id, request.Label.Title, request.Label.ProtocolVersion.ToString()));
    }

    [Fact]
    public void AuthenticateRequest_WritesRelayIdAsGuidString()
    {
        var relayId = PrintRelayId.CreateUnique();
        var element = Serialize(new AuthenticateRequest { RelayId = relayId, Secret = "secret" });

        // The relay id is written as its GUID's default string form, and reading it back gives an
        // equal PrintRelayId.
        Assert.Equal(relayId.Value.ToString(), element.GetProperty("relayId").GetString());
        var request = Assert.IsType<AuthenticateRequest>(_inboundConverter.DeserializeRequest(ReadInbound(element), element));
        Assert.Equal(relayId, request.RelayId);
    }

    [Fact]
    public void PrinterEvent_ReadsBackAsItsType()
    {
        var printer = new Printer
        {
            Name = "Front desk", Manufacturer = new PrinterManufacturer("Zebra"),
            Resolution = new PrinterResolution { Horizontal = 203, Vertical = 203 }
        };
        var element = Serialize(new PrinterStatusChangedEvent
        {
            PrinterInfo = new PrinterInfo { Printer = printer, Status = PrinterStatus.Offline }
        });

        var @event = Assert.IsType<PrinterStatusChangedEvent>(_inboundConverter.DeserializeEvent(ReadInbound(element), element));
        // PrinterInfo is nullable on the event, hence the null-forgiving operator after the
        // converter has rebuilt it.
        Assert.Equal(PrinterStatus.Offline, @event.PrinterInfo!.Status);
        Assert.Equal(("Front desk", "Zebra"), (@event.PrinterInfo.Printer.Name, @event.PrinterInfo.Printer.Manufacturer.Name));
    }

    [Fact]
    public void UnregisteredIdentifier_IsRefused()
    {
        // An anonymous object with only lowercase header fields, serialized without the library's
        // options, is enough to form a header with no body.
        var element = JsonSerializer.SerializeToElement(new { identifier = "printers.unknown", version = "1.0" });
        var inbound = ReadInbound(element);

        // Requests and events refuse an unregistered identifier with different exception types,
        // and both are checked against the same header.
        Assert.Throws<InvalidRequestTypeException>(() => _inboundConverter.DeserializeRequest(inbound, element));
        Assert.Throws<InvalidEventTypeException>(() => _inboundConverter.DeserializeEvent(inbound, element));
    }
}
