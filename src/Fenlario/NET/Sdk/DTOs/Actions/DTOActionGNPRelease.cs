/*
 * Request message that releases a GNP lock. It has the same id and token shape as the lock request
 * and differs only in its action key.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using JsonException = System.Text.Json.JsonException;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace Fenlario.NET.Sdk.DTOs.Actions{
    internal class DTOActionGNPRelease : DTOActionBase
    {
        public const string ACTION_KEY = "release-gnp-lock";
        public DTOActionGNPRelease()
        {
            this.Action = ACTION_KEY;
        }

       /// <summary>
       /// Both Id and Token must be set after construction, because Required.Always rejects null
       /// values when Newtonsoft writes the message.
       /// </summary>
       [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }
       [JsonProperty("token", Required = Required.Always)]
        public string Token { get; set; }



    }
}
