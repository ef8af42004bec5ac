// Stand-in for the outside library Autodesk.Extensions.Json.Converters: enums as their JsonEnumString strings.
using System;
using System.Reflection;
using Newtonsoft.Json;

namespace Autodesk.Extensions.Json.Converters
{
    public class JsonEnumStringConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (Nullable.GetUnderlyingType(objectType) ?? objectType).IsEnum;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            var name = value.ToString();
            var attribute = value.GetType().GetField(name)?.GetCustomAttribute<JsonEnumStringAttribute>();
            writer.WriteValue(attribute?.Value ?? name);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var enumType = Nullable.GetUnderlyingType(objectType) ?? objectType;
            if (reader.TokenType == JsonToken.Null)
            {
                return enumType == objectType ? Activator.CreateInstance(enumType) : null;
            }

            var text = reader.Value?.ToString();
            foreach (var field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attribute = field.GetCustomAttribute<JsonEnumStringAttribute>();
                if (string.Equals(attribute?.Value ?? field.Name, text, StringComparison.OrdinalIgnoreCase))
                {
                    return field.GetValue(null);
                }
            }

            throw new JsonSerializationException($"'{text}' is not a value of {enumType.Name}.");
        }
    }
}
