/*
 * Request message asking for a HID feature report on a connection, identified by id and token and
 * by the HID usage page and usage. Only the action key is set in the constructor, and the other
 * properties are filled in afterwards.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using JsonException = System.Text.Json.JsonException;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace Fenlario.NET.Sdk.DTOs.Actions{
    internal class DTOActionHIDGetFeature : DTOActionBase
    {
        public const string ACTION_KEY = "request-hid-feature";
        public DTOActionHIDGetFeature()
        {
            this.Action = ACTION_KEY;
        }

       [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }
       [JsonProperty("token", Required = Required.Always)]
        public string Token { get; set; }
       /// <summary>
       /// UsagePage and Usage are ints and cannot be null, so Required.Always is always met for
       /// them. They default to 0 if never set.
       /// </summary>
       [JsonProperty("usagePage", Required = Required.Always)]
        public int UsagePage { get; set; }
       [JsonProperty("usage", Required = Required.Always)]
        public int Usage { get; set; }



    }
}
