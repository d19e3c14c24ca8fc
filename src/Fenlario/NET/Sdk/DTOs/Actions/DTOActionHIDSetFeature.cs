/*
 * Message that sets a HID feature on a connection by id, usage page and usage. Unlike the output
 * message, it carries a single int value rather than a byte array.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using JsonException = System.Text.Json.JsonException;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace Fenlario.NET.Sdk.DTOs.Actions{
    internal class DTOActionHIDSetFeature : DTOActionBase
    {
        public const string ACTION_KEY = "set-hid-feature";
        public DTOActionHIDSetFeature()
        {
            this.Action = ACTION_KEY;
        }

       [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }
       [JsonProperty("usagePage", Required = Required.Always)]
        public int UsagePage { get; set; }
       [JsonProperty("usage", Required = Required.Always)]
        public int Usage { get; set; }
       /// <summary>
       /// One integer value. There is no converter on it, so it is written as a plain JSON number.
       /// </summary>
       [JsonProperty("value", Required = Required.Always)]
        public int Value { get; set; }



    }
}
