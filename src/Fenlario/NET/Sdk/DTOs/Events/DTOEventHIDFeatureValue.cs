/*
 * JSON event returning the integer value of a HID feature read, together with a required token
 * string.
 */
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.DTOs.Events
{
    internal class DTOEventHIDFeatureValue : DTOEventBase
    {
        public const string EVENT_KEY = "response-hid-feature";

        public DTOEventHIDFeatureValue()
        {
            Event = EVENT_KEY;
        }

        [JsonProperty("token", Required = Required.Always)]
        public string Token { get; set; }

        [JsonProperty("value", Required = Required.Always)]
        public int Value { get; set; }
    }
}
