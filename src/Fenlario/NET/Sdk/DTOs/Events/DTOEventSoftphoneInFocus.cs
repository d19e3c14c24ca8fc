/*
 * JSON event reporting whether the softphone is in focus; the infocus flag is required.
 */
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.DTOs.Events
{
    internal class DTOEventSoftphoneInFocus : DTOEventBase
    {
        public const string EVENT_KEY = "softphone-in-focus";

        public DTOEventSoftphoneInFocus()
        {
            Event = EVENT_KEY;
        }

        [JsonProperty("infocus", Required = Required.Always)]
        public bool InFocus { get; set; }
    }
}
