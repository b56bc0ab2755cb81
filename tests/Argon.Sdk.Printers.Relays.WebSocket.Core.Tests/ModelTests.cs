/*
 * Checks that both identifier types keep their GUID through Parse, TryParse and explicit string
 * conversions, and that LabelProtocolVersion parses only three-part versions.
 */
using Argon.Sdk.Printers.Relays.WebSocket.Core.Infrastructure.Connection;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Labels;
using Argon.Sdk.Printers.Relays.WebSocket.Core.Models.Relays;

namespace Argon.Sdk.Printers.Relays.WebSocket.Core.Tests;

public class ModelTests
{
    [Fact]
    public void Identifiers_RoundTripTheirGuid()
    {
        var guid = Guid.NewGuid();

        Assert.Equal(guid, PrintRelayId.Parse(guid.ToString()).Value);
        // Converts explicitly from string to the id and back, and expects the GUID's original
        // string.
        Assert.Equal(guid.ToString(), (string)(PrintRelayId)guid.ToString());
        Assert.True(PrintRelayId.TryParse(guid.ToString(), out var printRelayId));
        Assert.Equal(guid, printRelayId.Value);
        // TryParse returns false for text that is not a GUID instead of throwing.
        Assert.False(PrintRelayId.TryParse("not-a-guid", out _));

        Assert.Equal(guid, PrintRelayConnectionId.Parse(guid.ToString()).Value);
        Assert.Equal(guid.ToString(), (string)(PrintRelayConnectionId)guid.ToString());
        Assert.True(PrintRelayConnectionId.TryParse(guid.ToString(), out var connectionId));
        Assert.Equal(guid, connectionId.Value);
        Assert.False(PrintRelayConnectionId.TryParse("not-a-guid", out _));
    }

    [Fact]
    public void LabelProtocolVersion_ParsesMajorMinorPatchOnly()
    {
        var version = LabelProtocolVersion.Parse("1.2.3");

        Assert.Equal((1u, 2u, 3u), (version.Major, version.Minor, version.Patch));
        Assert.Equal("1.2.3", version.ToString());
        // A two-part "1.0" is rejected with ArgumentException, because all three parts are
        // required.
        Assert.Throws<ArgumentException>(() => LabelProtocolVersion.Parse("1.0"));
        Assert.Equal("1.0.0", LabelProtocolVersion.Latest.ToString());
    }
}
