/*
 * Turns an outgoing action DTO into compact single-line JSON via Newtonsoft.Json, with no
 * indentation.
 */
using Fenlario.NET.Sdk.DTOs.Actions;
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.Comm
{
    internal class ActionSerializer
    {
        public string Serialize(DTOActionBase eventForOutput)
        {
            return JsonConvert.SerializeObject(eventForOutput, Formatting.None);
        }
    }
}
