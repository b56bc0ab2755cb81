namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels;

/// <summary>
/// Mutable struct passed by copy; default is 0.0.0 because nothing validates it.
/// </summary>
public struct LabelProtocolVersion
{
    /// <summary>
    ///     The latest version that is supported
    /// </summary>
    public static LabelProtocolVersion Latest => new LabelProtocolVersion(1, 0, 0);

    public uint Major { get; private set; }
    public uint Minor { get; private set; }
    public uint Patch { get; private set; }

    public LabelProtocolVersion(uint major, uint minor, uint patch)
    {
        this.Major = major;
        this.Minor = minor;
        this.Patch = patch;
    }

    /// <summary>
    ///     Parses the major.minor.patch versioning to a LabelProtocol instance
    /// </summary>
    /// <param name="version">The version to parse</param>
    /// <returns>A corresponding LabelProtocol</returns>
    /// <exception cref="ArgumentException">
    ///     Thrown when the version format is invalid
    /// </exception>
    public static LabelProtocolVersion Parse(string version)
    {
        string[] parts = version.Split('.');

        if (parts.Length != 3)
            throw new ArgumentException("Invalid version format");

        // uint.Parse throws FormatException for a part like "x" and OverflowException for
        // negatives or values above uint.MaxValue.
        return new LabelProtocolVersion(uint.Parse(parts[0]), uint.Parse(parts[1]), uint.Parse(parts[2]));
    }

    public override string ToString()
        => $"{Major}.{Minor}.{Patch}";
}
