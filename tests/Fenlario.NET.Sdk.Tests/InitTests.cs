using System.Reactive.Linq;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;
using Xunit;

namespace Fenlario.NET.Sdk.Tests;

public class InitTests
{
    [Fact]
    public async Task InitSdkReportsTheConnectorVersion()
    {
        var api = new StandIn(StandIn.Ready).Start();

        Assert.Equal("2.4.1", (await api.GetDeviceConnectorVersion()).ToString());
    }
}
