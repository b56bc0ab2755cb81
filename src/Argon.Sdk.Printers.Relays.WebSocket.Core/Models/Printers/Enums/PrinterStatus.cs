/*
 * Printer status with explicit values; Unknown is 0, so it is the default.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers.Enums;

public enum PrinterStatus
{
    Unknown = 0,

    Online = 1,

    Offline = 2,

    Error = 3,
}
