/*
 * Exposes identifier and version strings, both marked JsonIgnore so System.Text.Json leaves them
 * out.
 */
using System.Text.Json.Serialization;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Abstractions;

public interface IInbound
{
    [JsonIgnore]
    string Identifier { get; }
    [JsonIgnore]
    string Version { get; }
}
