/*
 * Base for incoming JSON events; each subclass sets Event to its own key in its constructor.
 */
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.DTOs.Events
{
    internal abstract class DTOEventBase
    {
        [JsonProperty("event", Required = Required.Always)]
        public string Event { get; protected set; }
    }
}
