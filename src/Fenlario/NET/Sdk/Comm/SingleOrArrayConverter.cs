/*
 * Lets a JSON value be either one item or an array of items, reads both into a T array, and writes
 * a one-element array back out as a bare item.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenlario.NET.Sdk.Comm
{
    internal class SingleOrArrayConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(List<T>));
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object? existingValue,
            JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            // An array token becomes T[], and any other token is read as one T and wrapped, so 5
            // becomes [5].
            if (token.Type == JTokenType.Array)
            {
                return token.ToObject<List<T>>().ToArray();
            }

            return new[] { token.ToObject<T>() };
        }

        public override bool CanWrite => true;

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            T[] model = value as T[];
            // Exactly one element is written as the bare item, while zero or several are written
            // as a JSON array, so an empty array becomes [].
            if (model.Length == 1)
            {
                serializer.Serialize(writer, model[0]);
            }
            else
            {
                writer.WriteStartArray();
                for (int i = 0; i < model.Length; i++)
                {
                    serializer.Serialize(writer, model[i]);
                }
                writer.WriteEndArray();
            }
        }
    }
}
