/*
 * JSON event answering a call lock request for one transport id, reporting whether the lock was
 * acquired.
 */
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.DTOs.Events
{
    internal class DTOEventCallLock : DTOEventBase
    {
        public const string EVENT_KEY = "response-call-lock";

        public DTOEventCallLock()
        {
            Event = EVENT_KEY;
        }

        [JsonProperty("id", Required = Required.Always)]
        public string TransportId { get; set; }

        [JsonProperty("acquired", Required = Required.Always)]
        public bool Acquired { get; set; }
    }
}
