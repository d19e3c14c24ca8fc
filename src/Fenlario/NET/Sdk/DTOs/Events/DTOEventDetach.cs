/*
 * JSON event for a detached device, identified by transport id and serial number, both required.
 */
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.DTOs.Events
{
    internal class DTOEventDetach : DTOEventBase
    {
        public const string EVENT_KEY = "detach";

        public DTOEventDetach()
        {
            Event = EVENT_KEY;
        }

        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }

        [JsonProperty("serialNumber", Required = Required.Always)]
        public string SerialNumber { get; set; }
    }
}
