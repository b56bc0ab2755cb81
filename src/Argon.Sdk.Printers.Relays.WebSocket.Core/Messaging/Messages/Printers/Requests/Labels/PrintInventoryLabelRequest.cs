/*
 * Asks the relay to print an inventory label on a printer chosen by name, tagged
 * "print.label.inventory" version 1.0; both fields must be set at construction.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Attributes;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Requests.Labels;

[Request("print.label.inventory", "1.0")]
public record PrintInventoryLabelRequest : Request<PrintLabelResponse>
{
    public required string         PrinterName { get; set; }
    public required InventoryLabel Label       { get; set; }
}

/// <summary>
/// The response declares no members.
/// </summary>
public class PrintLabelResponse;
