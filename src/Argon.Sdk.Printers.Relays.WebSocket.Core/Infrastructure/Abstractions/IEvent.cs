/*
 * Marks an inbound message as an event that carries the time it occurred.
 */
using System;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;

public interface IEvent : IInbound
{
    public DateTime OccurredAt { get; }
}
