/*
 * Holds horizontal and vertical resolution as mutable integers, compared by value.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers;

public record struct PrinterResolution
{
    public int Horizontal { get; set; }

    public int Vertical { get; set; }
}
