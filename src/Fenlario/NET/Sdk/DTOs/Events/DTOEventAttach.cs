/*
 * JSON event describing an attached device: its transport id, serial number, vendor and product
 * ids, name and HID usage descriptors, all required.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.DTOs.Events
{
    internal class DTOEventAttach : DTOEventBase
    {
        public const string EVENT_KEY = "attach";

        /// <summary>
        /// Starts as an empty list, so a freshly constructed object has a non-null descriptor list.
        /// </summary>
        [JsonProperty("descriptor", Required = Required.Always)]
        public List<HidUsage> Descriptor { get; set; } = new List<HidUsage>();

        public DTOEventAttach()
        {
            Event = EVENT_KEY;
        }

        [JsonProperty("id", Required = Required.Always)]
        public string TransportId { get; set; }

        [JsonProperty("serialNumber", Required = Required.Always)]
        public string SerialNumber { get; set; }

        [JsonProperty("vid", Required = Required.Always)]
        public int Vid { get; set; }

        [JsonProperty("pid", Required = Required.Always)]
        public int Pid { get; set; }

        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// Formats every field on one line.
        /// </summary>
        public override string ToString()
        {
            return
                $"TransportId: {TransportId}, SerialNumber: {SerialNumber}, Vid: {Vid}, Pid: {Pid}, Name: {Name}, Descriptor: {Descriptor}";
        }
    }
}
