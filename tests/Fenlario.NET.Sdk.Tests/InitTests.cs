/*
 * Checks SDK start-up: the connector and SDK versions, the ready event, connector log lines
 * forwarded with their level and layer, the partner key warning, and the softphone registration
 * sent once a call control factory exists. The other tests call ConfigValidator and VersionChecker
 * directly. They pin the partner key, app id and app name rules and the fallback for versions that
 * do not parse.
 */
using System.Reactive.Linq;
using CallControlSupport;
using Fenlario.NET.Sdk.Comm.Helpers;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.Modules.CallControl;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using Implementation;
using NuGet.Versioning;
using Xunit;

namespace Fenlario.NET.Sdk.Tests;

public class InitTests
{
    [Fact]
    public async Task InitSdkReportsVersionsLogsAndRegistersWithFenlarioDirect()
    {
        // Forwarded as a log event, with warning mapped to LogLevel.Warning and native-console to
        // StackLayer.NativeConsole.
        var connectorLog = """{"event":"log","message":"connector says hi","level":"warning","layer":"native-console"}""";
        var config = new Config(partnerKey: "abcd-not-a-partner-key", appId: "my-softphone");
        var api = new StandIn(StandIn.Ready, connectorLog).Start(config);

        // The connector version is the one carried in the ready event.
        Assert.Equal("2.4.1", (await api.GetDeviceConnectorVersion()).ToString());
        Assert.Equal(new SemanticVersion(1, 0, 0), api.GetSdkVersion());
        Assert.True((await StandIn.Next(api.ReadyEvents)).FenlarioDirectInstalled);
        Assert.Equal("Fenlario.NET.Sdk is initializing...", (await StandIn.Next(api.LogEvents)).Message);
        var log = await StandIn.Next(api.LogEvents, e => e.Message == "connector says hi");
        Assert.Equal((LogLevel.Warning, StackLayer.NativeConsole), (log.Level, log.Layer));
        // A malformed partner key only warns, and the SDK still starts.
        await StandIn.Next(api.LogEvents, e => e.Level == LogLevel.Warning && e.Message.StartsWith("Invalid PartnerKey."));

        // The factory is created only for its effect, and the set-softphone-info check below waits
        // for it.
        _ = new CallControlFactory(api);

        // The stand-in notes every action it receives on stderr, which the SDK logs.
        var id = GuidFactory.FromName(GuidFactory.SoftphoneNamespace, "abcd-not-a-partner-key" + "my-softphone");
        await StandIn.Next(api.LogEvents, e => e.Message.Contains("set-softphone-info")
            && e.Message.Contains(id.ToString()) && e.Message.Contains("\"name\":\"my-softphone\""));
    }

    [Fact]
    public void PartnerKeyMissingOrMalformedOnlyWarns()
    {
        var logs = new LogPublisher();
        // Replay with Connect keeps the warnings logged below for the later Take.
        var messages = logs.Events.Select(e => (e.Level, e.Message)).Replay();
        messages.Connect();

        ConfigValidator.ValidateConfig(new Config(appId: "my-softphone"), logs);
        ConfigValidator.ValidateConfig(new Config("12ab-malformed", "my-softphone", "My Phone"), logs);

        // The config without a key gives the first warning, and the malformed key gives the
        // second.
        var warnings = messages.Take(2).ToEnumerable().ToList();
        Assert.All(warnings, w => Assert.Equal(LogLevel.Warning, w.Level));
        Assert.StartsWith("No PartnerKey provided.", warnings[0].Message);
        Assert.StartsWith("Invalid PartnerKey.", warnings[1].Message);
    }

    [Fact]
    public void AppIdIsThreeToHundredLettersDigitsDashesOrUnderscores()
    {
        ConfigValidator.ValidateAppId("my-soft_phone2");
        // The empty string throws NullReferenceException. "ab" is too short, 101 characters is too
        // long and a space is not allowed, and each of those is an InitError.
        Assert.Throws<NullReferenceException>(() => ConfigValidator.ValidateAppId(""));
        foreach (var appId in new[] { "ab", new string('a', 101), "my softphone" })
            Assert.Equal(ErrorType.InitError, Assert.Throws<FenlarioException>(() => ConfigValidator.ValidateAppId(appId)).Type);
    }

    [Fact]
    public void AppNameIsAsciiAndStartsWithALetterOrDigit()
    {
        ConfigValidator.ValidateAppName("My Phone & Co-2");
        Assert.Throws<NullReferenceException>(() => ConfigValidator.ValidateAppName(null));
        // Spaces, an ampersand and a dash are accepted inside a name. Too long, non-ASCII, a
        // leading space or an exclamation mark are refused.
        foreach (var appName in new[] { new string('a', 101), "Café", " Phone", "Phone!" })
            Assert.Equal(ErrorType.InitError, Assert.Throws<FenlarioException>(() => ConfigValidator.ValidateAppName(appName)).Type);
    }

    [Fact]
    public async Task VersionsThatDoNotParseFallBackToZero()
    {
        var logs = new LogPublisher();
        // Neither "two.four" from the ready event nor "not-a-version" parses, so both versions
        // become 0.0.0.
        var checker = new VersionChecker(Observable.Return(new EventReady { Version = "two.four" }), logs, () => "not-a-version");

        Assert.Equal(new SemanticVersion(0, 0, 0), checker.SdkVersion);
        Assert.Equal(new SemanticVersion(0, 0, 0), await checker.ConnectorVersions.FirstAsync());
    }
}
