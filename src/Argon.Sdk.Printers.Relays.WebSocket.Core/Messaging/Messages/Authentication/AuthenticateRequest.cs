using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Attributes;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Relays;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Authentication;

/// <summary>
/// Request to authenticate a print relay client.
/// </summary>
[Request("authenticate", "1.0")]
public record AuthenticateRequest : Request<AuthenticateResponse>
{
    /// <summary>
    /// Relay identifier.
    /// </summary>
    public required PrintRelayId RelayId { get; init; }

    /// <summary>
    /// Authentication secret.
    /// </summary>
    public required string Secret { get; init; }
}
