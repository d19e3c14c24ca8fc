/*
 * JSON event carrying the token granted for a GNP lock request; the token is required.
 */
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.DTOs.Events
{
    internal class DTOEventGnpLockAcquired : DTOEventBase
    {
        public const string EVENT_KEY = "response-gnp-lock";

        public DTOEventGnpLockAcquired()
        {
            Event = EVENT_KEY;
        }

        [JsonProperty("token", Required = Required.Always)]
        public string Token { get; set; }
    }
}
