/*
 * Base for read-only Json.NET converters that choose a concrete subclass from the JSON before
 * filling it. A subclass's Create inspects the loaded JObject and returns an empty instance, and
 * ReadJson then populates that instance from the same object. Trigger's converter uses it to
 * return a TimeTrigger or an EventTrigger according to triggerType.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalriZa.API.Utopia.DataClasses
{
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        /// <summary>
        /// Creates the instance that the json object is read into.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="jObject">The json object.</param>
        protected abstract T Create(Type objectType, JObject jObject);

        public override bool CanWrite
        {
            // False makes Json.NET serialize these types its usual way, so WriteJson is not
            // called.
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            // Accepts T and any type derived from it.
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // A JSON null yields null without calling Create.
                return null;
            }

            // Loading consumes the whole object from reader, so Populate below reads through a
            // fresh reader over the JObject.
            var jObject = JObject.Load(reader);
            var target = Create(objectType, jObject);
            serializer.Populate(jObject.CreateReader(), target);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException("This converter only reads json.");
        }
    }
}
