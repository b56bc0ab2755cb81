/*
 * Holds the single JSON options instance shared by inbound deserialization: camelCase names,
 * compact output, nulls omitted when writing, and the two converters listed.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Serialization;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Serialization;

public static class SerializationOptions
{
    /// <summary>
    /// System.Text.Json locks these options on first use, and any later change throws
    /// InvalidOperationException.
    /// </summary>
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters =
        {
            new JsonPrintRelayIdConverter(),
            new JsonLabelProtocolVersionConverter()
        }
    };
}
