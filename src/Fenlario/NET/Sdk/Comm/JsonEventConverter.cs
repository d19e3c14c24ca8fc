/*
 * Turns incoming JSON into event DTOs. The string in the 'event' field picks a factory from a
 * fixed table, and Newtonsoft then fills the new object's properties from the same JSON. A missing
 * 'event' field throws an UnexpectedError, while an unknown name logs a warning and returns null.
 * Writing is not supported.
 */
using CallControlSupport;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.DTOs.Events;
using Fenlario.NET.Sdk.ToolsAndHelpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenlario.NET.Sdk.Comm
{
    internal class JsonEventConverter : JsonConverter<DTOEventBase>
    {
        private readonly ILogEventStream logger;

        public JsonEventConverter(ILogEventStream logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Maps each 'event' string to a factory; the keys match case-sensitively, so 'Ready' finds
        /// nothing.
        /// </summary>
        private readonly Dictionary<string, Func<DTOEventBase>> makers = new()
        {
            {"ready", () => { return new DTOEventReady(); }},
            {"attach", () => { return new DTOEventAttach(); }},
            {"detach", () => { return new DTOEventDetach(); }},
            {"hid-input", () => { return new DTOEventHIDInput(); }},
            {"response-call-lock", () => { return new DTOEventCallLock(); }},
            {"response-gnp-lock", () => { return new DTOEventGnpLockAcquired(); }},
            {"response-hid-feature", () => { return new DTOEventHIDFeatureValue(); }},
            {"softphone-in-focus", () => { return new DTOEventSoftphoneInFocus(); }},

            {"log", () => { return new DTOEventLog(); }}
        };

        public override DTOEventBase? ReadJson(
            JsonReader reader,
            Type objectType,
            DTOEventBase? existingValue,
            bool hasExistingValue,
            JsonSerializer serializer)
        {
            // Loading a JObject lets the code read 'event' first and then replay the whole object
            // through CreateReader for Populate.
            var jObject = JObject.Load(reader);

            if (!jObject.ContainsKey("event"))
            {
                throw new FenlarioException(
                    "Unable to deserialize DTO. Reason: No 'event' property provided. Check letter casing.",
                    ErrorType.UnexpectedError);
            }

            // ToString on a string token gives its plain text, so {"event":"attach"} yields attach
            // and creates a DTOEventAttach.
            var evtType = jObject["event"].ToString();
            DTOEventBase? evt = null;

            if (makers.TryGetValue(evtType, out var create))
            {
                evt = create();

                // Populate existing properties with JSON values
                serializer.Populate(jObject.CreateReader(), evt);

                return evt;
            }

            LogExtensions.LogMessage(logger, $"Received an unknown event type: {evtType}.", LogLevel.Warning, StackLayer.NetLib);
            return null; // Dont throw on unknown event. We could be compatible with a device connector of newer version than the implementation
        }

        public override void WriteJson(JsonWriter writer, DTOEventBase? value, JsonSerializer serializer)
        {
            // Only reading is supported, so any attempt to serialize a DTOEventBase through this
            // converter throws.
            throw new NotImplementedException("Event classes should not be serialized.");
        }
    }
}
