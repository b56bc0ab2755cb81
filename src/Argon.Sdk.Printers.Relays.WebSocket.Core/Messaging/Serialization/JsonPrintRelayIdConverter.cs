/*
 * Converts PrintRelayId to and from the text form of its Guid for System.Text.Json; Read throws
 * JsonException for any token that is not a string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Relays;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Serialization;

public class JsonPrintRelayIdConverter : JsonConverter<PrintRelayId>
{
    public override PrintRelayId Read(ref Utf8JsonReader reader,
                                      Type                typeToConvert,
                                      JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.String)
            throw new JsonException("Expected a string token for PrinterId.");

        // GetGuid throws FormatException when the string is not valid Guid text, so a malformed id
        // makes deserialization fail.
        return new PrintRelayId(reader.GetGuid());
    }

    public override void Write(Utf8JsonWriter     writer,
                               PrintRelayId      value,
                               JsonSerializerOptions options)
    {
        // The default Guid format gives hyphenated digits, which GetGuid reads back.
        writer.WriteStringValue(value.Value.ToString());
    }
}
