/*
 * Marks this event with identifier "printer.added" and version "1.0", which the Event base
 * exposes, and carries the added printer's information.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Events;

[Attributes.Event("printer.added", "1.0")]
public record PrinterAddedEvent : Event
{
    /// <summary>
    /// Information about the added printer.
    /// </summary>
    public required PrinterInfo PrinterInfo { get; set; }
}
