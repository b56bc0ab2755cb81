namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Attributes;

/// <summary>
/// Specifies the type identifier and version of a request or response for serialization purposes.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public class RequestAttribute(string identifier, string version) : Attribute
{
    /// <summary>
    /// The identifier of the request or response, which is used to identify the type in a serialized format.
    /// </summary>
    public string Identifier { get; } = identifier;

    /// <summary>
    /// The version of the request or response, which is used to identify the version of the payload in a serialized format.
    /// </summary>
    public string Version { get; } = version;
}
