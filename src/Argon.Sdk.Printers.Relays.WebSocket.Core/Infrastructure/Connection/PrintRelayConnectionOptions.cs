/*
 * Tunable limits: maximum message size, request and close timeouts, and missed-heartbeat
 * multiplier.
 */
using System;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection;

public class PrintRelayConnectionOptions
{
    public int MessageBufferSize { get; set; } = 1024 * 1024;
    public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(50);
    public TimeSpan CloseTimeout { get; set; } = TimeSpan.FromSeconds(10);
    public int HeartbeatThreshold { get; set; } = 3;
}
