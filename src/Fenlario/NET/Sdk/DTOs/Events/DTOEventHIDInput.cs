/*
 * JSON event carrying input data from a device, identified by id, usage page and usage.
 */
using Fenlario.NET.Sdk.Comm;
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.DTOs.Events
{
    internal class DTOEventHIDInput : DTOEventBase
    {
        public const string EVENT_KEY = "hid-input";

        public DTOEventHIDInput()
        {
            Event = EVENT_KEY;
        }

        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }

        [JsonProperty("usagePage", Required = Required.Always)]
        public int UsagePage { get; set; }

        [JsonProperty("usage", Required = Required.Always)]
        public int Usage { get; set; }

        /// <summary>
        /// The only property not marked required, so JSON without a value leaves it null.
        /// </summary>
        [JsonProperty("value")]
        [JsonConverter(typeof(SingleOrArrayConverter<byte>))]
        public byte[] Value { get; set; }
    }
}
