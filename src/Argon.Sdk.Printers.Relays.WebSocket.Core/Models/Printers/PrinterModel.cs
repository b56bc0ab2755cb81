/*
 * Names a printer model together with its manufacturer; equality compares both, so same-named
 * models from different makers differ.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers;

public record struct PrinterModel
{
    public PrinterModel(PrinterManufacturer manufacturer, string name)
    {
        Manufacturer = manufacturer;
        Name = name;
    }

    public string Name { get; init; }

    public PrinterManufacturer Manufacturer { get; init; }
}
