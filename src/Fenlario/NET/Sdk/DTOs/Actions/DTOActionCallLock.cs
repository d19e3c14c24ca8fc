/*
 * Request message that asks for a call lock on one transport connection. The constructor sets the
 * inherited Action to the "request-call-lock" key and stores the transport id.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using JsonException = System.Text.Json.JsonException;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace Fenlario.NET.Sdk.DTOs.Actions{
    internal class DTOActionCallLock : DTOActionBase
    {
        public const string ACTION_KEY = "request-call-lock";

        public DTOActionCallLock(string transportId)
        {
            this.Action = ACTION_KEY;
            this.TransportId = transportId;
        }
        /// <summary>
        /// Required.Always makes Newtonsoft refuse to write or read this message when "id" is null
        /// or absent.
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public string TransportId { get; set; }



    }
}
