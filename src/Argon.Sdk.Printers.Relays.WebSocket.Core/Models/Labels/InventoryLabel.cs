/*
 * Holds the data for an inventory label: an id, several text fields, including the quantity, and
 * the label protocol version. Type is fixed to Inventory and is not stored.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels.Enums;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels.Interfaces;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels;

public sealed class InventoryLabel : ILabel
{
    public required Guid Id { get; set; }
    public required string Title { get; set; }
    public required string Quantity { get; set; }
    public required string ItemType { get; set; }
    public required string Description { get; set; }
    public required LabelProtocolVersion ProtocolVersion { get; set; }

    public LabelType Type => LabelType.Inventory;
}
