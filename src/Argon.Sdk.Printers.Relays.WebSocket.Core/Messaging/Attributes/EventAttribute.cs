namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Messaging.Attributes;

/// <summary>
/// Specifies the name and version of an event for serialization purposes.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public class EventAttribute(string name, string version) : Attribute
{
    /// <summary>
    /// The identifier of the event, which is used to identify the event in a serialized format.
    /// </summary>
    public string Name { get; } = name;

    /// <summary>
    /// The version of the event, which is used to identify the version of the event payload in a serialized format.
    /// </summary>
    public string Version { get; } = version;
}
