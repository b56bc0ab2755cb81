/*
 * Unit of measure for labels: millimeters or inches.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels.Enums;

public enum LabelUnit
{
    Millimeters,
    Inches
}
