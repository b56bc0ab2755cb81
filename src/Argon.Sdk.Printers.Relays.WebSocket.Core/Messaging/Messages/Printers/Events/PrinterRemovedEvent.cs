using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Events;

/// <summary>
/// This event carries only the printer name, not a PrinterInfo.
/// </summary>
[Attributes.Event("printer.removed", "1.0")]
public record PrinterRemovedEvent : Event
{
    /// <summary>
    /// Name of the removed printer.
    /// </summary>
    public required string PrinterName { get; set; }
}
