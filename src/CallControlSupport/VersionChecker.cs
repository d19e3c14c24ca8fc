/*
 * Determines the SDK's own semantic version and the connector's version, and logs both together
 * once the connector version is known. The SDK version comes from the informational version
 * attribute of the assembly containing Api, unless a delegate supplies it. The connector version
 * comes from the first ready event. Either value falls back to 0.0.0, after an initialization
 * error is logged, when it cannot be obtained or parsed.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using Implementation;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using NuGet.Versioning;

namespace CallControlSupport
{
    internal class VersionChecker
    {
        private readonly SemanticVersion _SDKVersion;
        private readonly IObservable<SemanticVersion> _connectorVersions;

        public SemanticVersion SdkVersion => _SDKVersion;

        public IObservable<SemanticVersion> ConnectorVersions =>
            _connectorVersions;

        internal VersionChecker(IObservable<EventReady> readyEvents, ILogEventStream reporter,
            Func<string> overridingSDKVersion = null)
        {
            var versionString = overridingSDKVersion == null ? GetSdkVersion() : overridingSDKVersion();

            try
            {
                // SemanticVersion.Parse throws on a string that is not a valid semantic version,
                // which lands in the catch below.
                _SDKVersion = SemanticVersion.Parse(versionString);
            }
            catch (Exception e)
            {
                reporter.LogException(new FenlarioException(e.Message,
                    ErrorType.InitError));
                _SDKVersion = new SemanticVersion(0, 0, 0);
            }

            _connectorVersions = ReadConnectorVersion(readyEvents, reporter);
            ConnectorVersions.Subscribe((conVer) =>
            {
                reporter.LogMessage(
                    $"Fenlario SDK version: {SdkVersion} | Fenlario Device Connector version: {conVer}");
            });
        }

        private string GetSdkVersion()
        {
            var str = typeof(Api).Assembly.GetCustomAttributes<AssemblyInformationalVersionAttribute>()
                .FirstOrDefault().InformationalVersion;
            return str;
        }

        private IObservable<SemanticVersion> ReadConnectorVersion(IObservable<EventReady> readyEvent, ILogEventStream reporter)
        {
            // The Timeout covers the whole sequence: if no ready event arrives within 1000 ms, or
            // its version string fails to parse, the Catch logs the error and emits 0.0.0 instead.
            return ObservableOperators.ShareReplayAndConnect(readyEvent
                .Take(1).Select((a) => SemanticVersion.Parse(a.Version))
                .Timeout(TimeSpan.FromMilliseconds(1000))
                .Catch<SemanticVersion, Exception>((exc) =>
                {
                    reporter.LogException(new FenlarioException(
                        exc.Message,
                        ErrorType.InitError));
                    return Observable.Return(new SemanticVersion(0, 0, 0));
                }), 1);
        }
    }
}
