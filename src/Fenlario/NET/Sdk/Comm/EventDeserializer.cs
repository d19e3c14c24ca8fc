/*
 * Parses JSON text into DTOEventBase objects. The parsing goes through a JsonEventConverter built
 * with the given logger, made once and reused for every call.
 */
using CallControlSupport;
using Fenlario.NET.Sdk.DTOs.Events;
using Newtonsoft.Json;

namespace Fenlario.NET.Sdk.Comm
{
    internal class EventDeserializer {
        private readonly JsonEventConverter jsonConverter;

        public EventDeserializer(ILogEventStream logger) {
            jsonConverter = new JsonEventConverter(logger);
        }

        public DTOEventBase Deserialize(string json) {
            return JsonConvert.DeserializeObject<DTOEventBase>(json, jsonConverter);
        }
    }
}
