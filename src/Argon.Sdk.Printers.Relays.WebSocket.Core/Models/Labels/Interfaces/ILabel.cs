/*
 * Every label exposes its LabelType, whose only value is Inventory.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels.Enums;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels.Interfaces;

public interface ILabel
{
    LabelType Type { get; }
}
