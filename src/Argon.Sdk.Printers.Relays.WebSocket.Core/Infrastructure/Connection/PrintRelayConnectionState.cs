/*
 * Connection lifecycle states: awaiting setup, ready, or closed.
 */
namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection;

public enum PrintRelayConnectionState
{
    WaitingForSetup,
    Ready,
    Closed
}
