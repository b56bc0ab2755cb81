/*
 * Carries one required, init-only setting: the interval between heartbeats of an exchange.
 */
using System.Diagnostics.CodeAnalysis;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure;

[SuppressMessage("ReSharper", "ConvertToPrimaryConstructor")]
internal record ExchangeSetup
{
    public required TimeSpan HeartbeatInterval { get; init; }
}
