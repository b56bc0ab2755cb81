/*
 * Plain data shapes for the exchange: an inbound identifier and version pair, a typed and
 * timestamped message with an optional correlation id and an untyped payload, and a receive result
 * that wraps an optional message.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure;

internal class Inbound : IInbound
{
    public required string Identifier { get; init; }
    public required string Version { get; init; }
}

public sealed class Message
{
    public required MessageType Type { get; init; }

    public required DateTime Timestamp { get; init; }

    public Guid? CorrelationId { get; init; }

    public object? Payload { get; init; }
}

public record ReceiveResult
{
    public ReceiveResultType Type { get; init; }

    public Message? Message { get; init; }
}
