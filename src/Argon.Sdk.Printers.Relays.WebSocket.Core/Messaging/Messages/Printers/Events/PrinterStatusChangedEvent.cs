using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Events;

/// <summary>
/// Event sent when printer status changes.
/// </summary>
[Attributes.Event("printer.status", "1.0")]
public record PrinterStatusChangedEvent : Event
{
    /// <summary>
    /// Current information about the printer.
    /// </summary>
    public required PrinterInfo? PrinterInfo { get; set; }
}
