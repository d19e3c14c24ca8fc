using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace Fenlario.NET.Sdk.Core
{
    /// <summary>
    /// Immutable holder of the partner key, app id and app name. All three may be null, because the
    /// check happens later in ConfigValidator and only logs a warning.
    /// </summary>
    public sealed class Config
    {
        public string PartnerKey { get; private set; }
        public string AppId { get; private set; }
        public string AppName { get; private set; }

        /// <summary>
        /// Fenlario NET SDK configuration.
        /// </summary>
        /// <param name="partnerKey">Unique Developer Partner Key for interoperability with other Fenlario apps and services. Request one on the Fenlario Developer Zone Portal if you don't have one.</param>
        /// <param name="appId">Valid Application ID. Min 3 chars. Max 100 chars. Valid characters: [A-Za-z0-9\-_]. Choose a sensible ID identifying this application</param>
        /// <param name="appName">Application Name. Max 100 chars. Valid characters: ASCII. Choose a user-friendly name that identifies this application.</param>
        /// <remarks>If you do not provide the optional parameters then the SDK will still work but you will not be able to interoperate with other Fenlario applications.</remarks>
        public Config(
            string partnerKey = null,
            string appId = null,
            string appName = null
        )
        {
            PartnerKey = partnerKey;
            AppId = appId;
            AppName = appName;
        }
    }
}
