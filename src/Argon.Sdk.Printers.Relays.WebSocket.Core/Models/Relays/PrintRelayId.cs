/*
 * Wraps a Guid as a distinct relay identifier, made fresh by CreateUnique or parsed from text; the
 * string casts, ToString and both parsers all use the Guid's text form.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Relays;

public readonly record struct PrintRelayId
{
    public readonly Guid Value;

    public PrintRelayId(Guid value)
    {
        Value = value;
    }

    public static PrintRelayId CreateUnique()
        => new(Guid.NewGuid());

    public static explicit operator string(PrintRelayId printRelayId)
        => printRelayId.Value.ToString();

    public static explicit operator PrintRelayId(string raw)
        => Parse(raw);

    public static PrintRelayId Parse(string value)
        => new(Guid.Parse(value));

    public override string ToString()
        => Value.ToString();

    /// <summary>
    /// Unlike Parse and the string cast, which throw on bad text, TryParse returns false and sets
    /// the out value to default.
    /// </summary>
    public static bool TryParse(string value, out PrintRelayId printRelayId)
    {
        if (Guid.TryParse(value, out var guid))
        {
            printRelayId = new PrintRelayId(guid);
            return true;
        }

        printRelayId = default;
        return false;
    }
}
