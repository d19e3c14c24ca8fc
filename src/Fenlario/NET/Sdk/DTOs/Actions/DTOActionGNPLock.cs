/*
 * Request message for a GNP lock. The constructor sets only the action key, so callers must fill
 * in Id and Token before the message is serialized.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using JsonException = System.Text.Json.JsonException;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace Fenlario.NET.Sdk.DTOs.Actions{
    internal class DTOActionGNPLock : DTOActionBase
    {
        public const string ACTION_KEY = "request-gnp-lock";
        public DTOActionGNPLock()
        {
            this.Action = ACTION_KEY;
        }

       /// <summary>
       /// Required.Always means a null Id or Token stops Newtonsoft from writing the message.
       /// </summary>
       [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }
       [JsonProperty("token", Required = Required.Always)]
        public string Token { get; set; }



    }
}
