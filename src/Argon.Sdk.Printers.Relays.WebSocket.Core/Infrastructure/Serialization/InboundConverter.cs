/*
 * Turns an inbound message's raw JSON payload into a concrete request or event object. Two static
 * registries are built once, when the type is first used, by scanning this assembly for classes
 * marked with RequestAttribute or EventAttribute. Each registry is keyed by an identifier and
 * version pair. DeserializeRequest and DeserializeEvent look up the pair from the Inbound header
 * and then deserialize the payload into the matching type with SerializationOptions.Json. An
 * unknown pair, a payload that is not a JsonElement, a null result and JSON errors each surface as
 * the request- or event-specific exception.
 */
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Reflection;
using System.Text.Json;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Serialization.Exceptions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Attributes;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Serialization;

internal class InboundConverter
{
    /// <summary>
    /// Inheriting Tuple gives value equality and hashing over both strings, compared ordinally and
    /// case-sensitively. For example, ("a", "2") built twice is the same dictionary key, but ("A",
    /// "2") is not.
    /// </summary>
    private class InboundTypeIdentifier(string identifier, string version) : Tuple<string, string>(identifier, version);

    /// <summary>
    /// Static caches for reflection-based type resolution.
    /// REFLECTION USAGE:
    /// 1. Type discovery: Assembly.GetTypes() to find all types with [Request] or [Event] attributes
    /// 2. Attribute inspection: GetCustomAttribute<RequestAttribute>() and GetCustomAttribute<EventAttribute>()
    /// 3. Assembly scanning: Assembly.GetExecutingAssembly() to access this assembly
    ///
    /// RATIONALE: We use reflection here because we need to dynamically discover all request/event types
    /// decorated with attributes at runtime, without having to hardcode every possible type. This enables
    /// a plugin-like architecture where new types can be added with [Request] or [Event] attributes and
    /// they will be automatically registered and discoverable by the serialization system.
    /// </summary>
    private static readonly Dictionary<InboundTypeIdentifier, Type> RequestTypesRegistry =
        Assembly.GetExecutingAssembly()
            .GetTypes()
            .Where(t => t is { IsClass: true } && t.GetCustomAttribute<RequestAttribute>() != null)
            .ToDictionary(
                t =>
                {
                    // The Where filter already ensures the attribute is present. ToDictionary
                    // throws if two classes share an identifier and version, which makes the
                    // static initialization fail, so every use of InboundConverter then throws.
                    var attr = t.GetCustomAttribute<RequestAttribute>()
                               ?? throw new InvalidOperationException($"Identifier {t.Name} does not have a RequestAttribute.");
                    return new InboundTypeIdentifier(attr.Identifier, attr.Version);
                },
                t => t);

    /// <summary>
    /// Events are keyed by the attribute's Name, but DeserializeEvent looks them up with
    /// inbound.Identifier.
    /// </summary>
    private static readonly Dictionary<InboundTypeIdentifier, Type> EventTypesRegistry =
        Assembly.GetExecutingAssembly()
            .GetTypes()
            .Where(t => t is { IsClass: true } && t.GetCustomAttribute<EventAttribute>() != null)
            .ToDictionary(
                t =>
                {
                    var attr = t.GetCustomAttribute<EventAttribute>()
                               ?? throw new InvalidOperationException($"Identifier {t.Name} does not have a EventAttribute.");
                    return new InboundTypeIdentifier(attr.Name, attr.Version);
                },
                t => t);

    /// <summary>
    /// The registry lookup runs before the payload is inspected, so an unregistered pair fails with
    /// the not-registered message even if the payload is valid JSON.
    /// </summary>
    public IRequest DeserializeRequest(Inbound inbound, object? rawInbound)
    {
        var identifier = new InboundTypeIdentifier(inbound.Identifier, inbound.Version);
        if (!RequestTypesRegistry.TryGetValue(identifier, out var type))
        {
            throw new InvalidRequestTypeException(
                $"The request type with identifier '{inbound.Identifier}' and version '{inbound.Version}' is not registered.");
        }

        try
        {
            // A payload that is not a JsonElement, such as null or an already-typed object, gives
            // null here. A JSON null literal also deserializes to null. Both cases are rejected by
            // the check below.
            var asRequest = rawInbound is JsonElement element
                ? JsonSerializer.Deserialize(element, type, SerializationOptions.Json)
                : null;

            if (asRequest == null)
            {
                throw new InvalidRequestTypeException(
                    $"Failed to deserialize request of type '{inbound.Identifier}' with version '{inbound.Version}'.");
            }

            // Only JsonException is wrapped, so an InvalidCastException from this cast, or any
            // other serializer exception, propagates unchanged.
            return (IRequest)asRequest;
        }
        catch (JsonException ex)
        {
            // The JsonException is kept as the inner exception so that parse details such as the
            // path are not lost.
            throw new InvalidRequestTypeException(
                $"Failed to deserialize request of type '{inbound.Identifier}' with version '{inbound.Version}'.",
                ex);
        }
    }

    /// <summary>
    /// Follows the same steps as DeserializeRequest, but uses the event registry and
    /// InvalidEventTypeException.
    /// </summary>
    public IEvent DeserializeEvent(Inbound inbound, object? rawInbound)
    {
        var identifier = new InboundTypeIdentifier(inbound.Identifier, inbound.Version);
        if (!EventTypesRegistry.TryGetValue(identifier, out var type))
        {
            throw new InvalidEventTypeException(
                $"The event type with identifier '{inbound.Identifier}' and version '{inbound.Version}' is not registered.");
        }

        try
        {
            var asEvent = rawInbound is JsonElement element
                ? JsonSerializer.Deserialize(element, type, SerializationOptions.Json)
                : null;

            if (asEvent == null)
            {
                throw new InvalidEventTypeException(
                    $"Failed to deserialize event of type '{inbound.Identifier}' with version '{inbound.Version}'.");
            }

            // As with requests, a registered class that does not implement IEvent throws an
            // unwrapped InvalidCastException here.
            return (IEvent)asEvent;
        }
        catch (JsonException ex)
        {
            throw new InvalidEventTypeException(
                $"Failed to deserialize event of type '{inbound.Identifier}' with version '{inbound.Version}'.",
                ex);
        }
    }
}
