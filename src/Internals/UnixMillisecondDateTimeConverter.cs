/*
 * A Newtonsoft.Json converter between DateTimeOffset and a JSON integer.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Internals
{
	/// <summary>
	/// Reads and writes a <see cref="DateTimeOffset"/>? as milliseconds since 1970-01-01 UTC.
	/// </summary>
	public class UnixMillisecondDateTimeConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(DateTimeOffset) || objectType == typeof(DateTimeOffset?);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value is DateTimeOffset date)
			{
				// ToUnixTimeMilliseconds counts in UTC whatever the offset, so
				// 1970-01-01T01:00:00+01:00 is written as 0.
				writer.WriteValue(date.ToUnixTimeMilliseconds());
			}
			else
			{
				// Any value that isn't a DateTimeOffset, null included, is written as JSON null.
				writer.WriteNull();
			}
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}

			// Convert.ToInt64 takes the reader's integer, or a numeric string parsed in the
			// invariant culture; the result always has offset zero, so 1000 reads as
			// 1970-01-01T00:00:01+00:00.
			var milliseconds = Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
			return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds);
		}
	}
}
