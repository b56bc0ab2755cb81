using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Relays;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Messages.Authentication;

/// <summary>
/// Response to an authentication request.
/// </summary>
public class AuthenticateResponse
{
    /// <summary>
    /// Relay information.
    /// </summary>
    public required PrintRelayInfo RelayInfo { get; init; }
}
