namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Relays;

/// <summary>
/// Init-only properties, so an instance is fixed after creation; use a with expression for changes.
/// </summary>
public record PrintRelayInfo
{
    /// <summary>
    ///     The unique ID of this PrintRelay
    /// </summary>
    public required PrintRelayId Id { get; init; }

    /// <summary>
    ///     The visible name for this relay
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    ///     Indicates whether printing is enabled or disabled
    /// </summary>
    public required bool Enabled { get; init; }
}
