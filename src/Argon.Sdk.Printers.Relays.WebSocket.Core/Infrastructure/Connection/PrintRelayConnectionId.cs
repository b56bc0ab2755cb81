/*
 * Strongly typed connection identifier wrapping a GUID, with string conversions. The explicit
 * string conversion and Parse throw on text that is not a GUID. TryParse returns false and the
 * default value instead, so use it for untrusted input.
 */
using System;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection;

public readonly record struct PrintRelayConnectionId
{
    public readonly Guid Value;

    public PrintRelayConnectionId(Guid value)
    {
        Value = value;
    }

    public static PrintRelayConnectionId CreateUnique() => new(Guid.NewGuid());

    public static explicit operator string(PrintRelayConnectionId printRelayConnectionId) =>
        printRelayConnectionId.Value.ToString();

    public static explicit operator PrintRelayConnectionId(string raw) => Parse(raw);

    public static PrintRelayConnectionId Parse(string value) => new(Guid.Parse(value));
    public override string ToString() => Value.ToString();
    public static bool TryParse(string value, out PrintRelayConnectionId printRelayConnectionId)
    {
        if (Guid.TryParse(value, out Guid result))
        {
            printRelayConnectionId = new(result);
            return true;
        }
        printRelayConnectionId = default;
        return false;
    }
}
