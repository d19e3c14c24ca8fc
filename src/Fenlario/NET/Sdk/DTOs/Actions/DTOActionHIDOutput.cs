/*
 * Message that sends a HID output report to a connection. It names the id, the usage page and
 * usage, and the bytes to send. Only the action key is set in the constructor.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using JsonException = System.Text.Json.JsonException;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace Fenlario.NET.Sdk.DTOs.Actions{
    internal class DTOActionHIDOutput : DTOActionBase
    {
        public const string ACTION_KEY = "hid-output";
        public DTOActionHIDOutput()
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
       /// The converter attribute replaces Newtonsoft's default handling of byte arrays, which is a
       /// base64 string. SingleOrArrayConverter&lt;Byte&gt; decides how Value appears in the JSON.
       /// </summary>
       [JsonProperty("value", Required = Required.Always), Newtonsoft.Json.JsonConverter(typeof(Fenlario.NET.Sdk.Comm.SingleOrArrayConverter<Byte>))] 
        public Byte[] Value { get; set; }



    }
}
