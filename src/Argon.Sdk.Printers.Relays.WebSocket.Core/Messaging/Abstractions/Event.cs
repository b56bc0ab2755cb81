/*
 * Events take their identifier and version from an EventAttribute placed directly on the concrete
 * event type.
 */
using System.Diagnostics.CodeAnalysis;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Attributes;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;

/// Represents an abstract base record for events that are exchanged between clients and servers.
[SuppressMessage("ReSharper", "ConvertToPrimaryConstructor")]
public abstract record Event : IEvent, IInbound
{
    private readonly Lazy<EventAttribute> _metadata;

    protected Event()
    {
        // The lookup runs once, on the first read of Identifier or Version. Because it passes
        // inherit false, a derived event without its own attribute throws
        // InvalidOperationException at that read, not at construction.
        _metadata = new Lazy<EventAttribute>(() =>
            GetType().GetCustomAttributes(typeof(EventAttribute), false)
                .OfType<EventAttribute>()
                .FirstOrDefault() ?? throw new InvalidOperationException("Event attribute not found."));
    }

    // Support IInbound.Identifier and IInbound.Version
    public string Identifier => _metadata.Value.Name;

    public string Version => _metadata.Value.Version;

    public DateTime OccurredAt { get; set; }
}
