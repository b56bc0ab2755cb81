/*
 * Converts LabelProtocolVersion to and from a JSON string such as "1.0.0" for System.Text.Json;
 * Read accepts only a string token, so a number or a JSON null throws JsonException.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Serialization;

public class JsonLabelProtocolVersionConverter : JsonConverter<LabelProtocolVersion>
{
    public override LabelProtocolVersion Read(ref Utf8JsonReader reader,
                                              Type                typeToConvert,
                                              JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.String)
            throw new JsonException("Expected string token for LabelProtocolVersion.");

        string? value = reader.GetString();

        if (value == null)
            throw new JsonException("LabelProtocolVersion cannot be null.");

        // Parse needs exactly three dot-separated unsigned parts, so "1.0" throws
        // ArgumentException rather than JsonException; "1.2.3" gives Major 1, Minor 2, Patch 3.
        return LabelProtocolVersion.Parse(value);
    }

    public override void Write(Utf8JsonWriter     writer,
                               LabelProtocolVersion value,
                               JsonSerializerOptions options)
    {
        // ToString writes the same dotted form that Read parses, so values round-trip.
        writer.WriteStringValue(value.ToString());
    }
}
