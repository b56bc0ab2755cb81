using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers.Enums;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers;

/// <summary>
/// Equality includes Printer, which is itself compared as a record.
/// </summary>
public record PrinterInfo
{
    /// <summary>
    ///     The physical printer
    /// </summary>
    public required Printer Printer { get; set; }

    /// <summary>
    ///     The current printer status
    /// </summary>
    public required PrinterStatus Status { get; set; }
}
