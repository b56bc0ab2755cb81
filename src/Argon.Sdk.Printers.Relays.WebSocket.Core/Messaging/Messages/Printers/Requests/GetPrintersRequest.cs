/*
 * Declares the printer-list request, tagged "printers.get" version 1.0; its response carries a
 * required list of PrinterInfo entries, each a printer with its status.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Attributes;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Printers;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Printers.Requests;

[Request("printers.get", "1.0")]
public record GetPrintersRequest : Request<GetPrintersResponse>;

public class GetPrintersResponse
{
    public required List<PrinterInfo> PrinterInfos { get; init; }
}
