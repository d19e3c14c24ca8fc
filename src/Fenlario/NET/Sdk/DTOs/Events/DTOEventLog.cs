/*
 * JSON log event with a message, a level and a layer, all required.
 */
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.DTOs.Events
{
    internal class DTOEventLog : DTOEventBase
    {
        public const string EVENT_KEY = "log";

        public DTOEventLog()
        {
            Event = EVENT_KEY;
            // Default layer for events created in code; a layer present in incoming JSON replaces
            // it.
            Layer = "native-console";
        }

        [JsonProperty("message", Required = Required.Always)]
        public string Message { get; set; }

        [JsonProperty("level", Required = Required.Always)]
        public string Level { get; set; }

        [JsonProperty("layer", Required = Required.Always)]
        public string Layer { get; set; }
    }
}
