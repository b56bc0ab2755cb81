/*
 * Wraps a manufacturer name in a value compared by Name.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers;

public record struct PrinterManufacturer
{
    public PrinterManufacturer(string name)
    {
        Name = name;
    }

    public string Name { get; init; }
}
