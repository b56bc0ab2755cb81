using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Attributes;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Procedures.Abstractions;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Abstractions;

/// Represents an abstract base record for requests that inherit from <see cref="IInbound"/>.
[SuppressMessage("ReSharper", "ConvertToPrimaryConstructor")]
public abstract record Request<TResult> : IRequest<TResult>
{
    private readonly Lazy<RequestAttribute> _metadata;

    protected Request()
    {
        // The lookup runs on the first Identifier or Version read and throws if the concrete type
        // lacks its own RequestAttribute. Subclasses of a concrete request do not inherit it.
        _metadata = new Lazy<RequestAttribute>(() =>
            GetType().GetCustomAttributes(typeof(RequestAttribute), false)
                .OfType<RequestAttribute>()
                .FirstOrDefault() ?? throw new InvalidOperationException("Request attribute not found."));
    }

    /// <summary>
    /// This comes from RequestAttribute.Identifier, while events read EventAttribute.Name.
    /// </summary>
    public string Identifier => _metadata.Value.Identifier;

    public string Version => _metadata.Value.Version;

    /// Gets the type of the result expected from executing this request.
    /// <returns>The <see cref="Type"/> representing the result of the request, derived from the generic type parameter <typeparamref name="TResult"/>.</returns>
    [JsonIgnore]
    public Type ResponseType => typeof(TResult);
}
