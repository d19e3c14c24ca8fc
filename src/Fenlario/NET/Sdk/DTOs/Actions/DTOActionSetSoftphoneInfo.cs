/*
 * Message that tells the connector which app id and display name this softphone uses. Both are
 * required properties set through the constructor, and ToString prints them without the action
 * key.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using JsonException = System.Text.Json.JsonException;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace Fenlario.NET.Sdk.DTOs.Actions{
    internal class DTOActionSetSoftphoneInfo : DTOActionBase
    {
        public const string ACTION_KEY = "set-softphone-info";

       [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }
       [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// Null id or name is accepted here, but Required.Always stops Newtonsoft from writing the
        /// message with either one null.
        /// </summary>
        public DTOActionSetSoftphoneInfo(string id, string name)
        {
            this.Action = ACTION_KEY;
            this.Id = id;
            this.Name = name;
        }

        public override string ToString()
        {
            return $"id: {Id}, Name: {Name}";
        }
        

    }
}
