/*
 * JSON event announcing readiness, carrying a version string and a flag for whether FenlarioDirect
 * is installed.
 */
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.DTOs.Events
{
    internal class DTOEventReady : DTOEventBase
    {
        public const string EVENT_KEY = "ready";

        public DTOEventReady()
        {
            Event = EVENT_KEY;
        }

        [JsonProperty("version", Required = Required.Always)]
        public string Version { get; set; }

        [JsonProperty("fenlarioDirectInstalled", Required = Required.Always)]
        public bool FenlarioDirectInstalled { get; set; }
    }
}
