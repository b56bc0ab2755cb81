/*
 * Error payload with a required code and message and optional details.
 */
using System.Text.Json.Serialization;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures;

public class RequestError
{
    public required string Code { get; init; }
    public required string Message { get; init; }
    public string? Details { get; init; }
}
