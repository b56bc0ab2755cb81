using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels.Enums;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers;

/// <summary>
/// Record equality compares SupportedLabelTypes by list reference, so printers with equal contents
/// but separate lists are unequal.
/// </summary>
public record Printer
{
    /// <summary>
    ///     The name of the printer
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    ///     The manufacturer of the printer
    /// </summary>
    public required PrinterManufacturer Manufacturer { get; set; }

    /// <summary>
    ///     The printer's current resolution
    /// </summary>
    public required PrinterResolution Resolution { get; set; }

    /// <summary>
    ///     The supported label types
    /// </summary>
    public List<LabelType> SupportedLabelTypes { get; set; } = [];
}
