/*
 * Base for outgoing JSON actions; subclasses set Action, which must be present and non-null when
 * serialized.
 */
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.DTOs.Actions
{
    internal abstract class DTOActionBase
    {
        [JsonProperty("action", Required = Required.Always)]
        public string Action { get; protected set; }
    }
}
