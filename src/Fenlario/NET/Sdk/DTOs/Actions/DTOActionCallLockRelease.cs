/*
 * Request message that releases a call lock on one transport connection. The constructor sets the
 * inherited Action to "release-call-lock" and stores the transport id.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using JsonException = System.Text.Json.JsonException;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace Fenlario.NET.Sdk.DTOs.Actions{
    internal class DTOActionCallLockRelease : DTOActionBase
    {
        public const string ACTION_KEY = "release-call-lock";

        public DTOActionCallLockRelease(string transportId)
        {
            this.Action = ACTION_KEY;
            this.TransportId = transportId;
        }
        /// <summary>
        /// Serialized as the required "id" property, so a null transport id fails when Newtonsoft
        /// writes the message.
        /// </summary>
        [JsonProperty("id", Required = Required.Always)]
        public string TransportId { get; set; }



    }
}
