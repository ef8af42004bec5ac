/*
 * Json.NET converter that writes DateTimeOffset values as HTTP-header-style date strings. It is
 * write-only: CanRead is false, so Json.NET does not call ReadJson.
 */
using System;
using System.Globalization;
using Autodesk.Extensions;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Internals
{
	public class HttpHeaderStyleDateConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(DateTimeOffset);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			Check.IsNotNull(writer, nameof(writer));
			if (value is DateTimeOffset offset)
			{
				// The "r" format is the RFC 1123 pattern that HTTP headers use, expressed in GMT
				// after conversion to UTC.
				writer.WriteValue(offset.ToString("r", CultureInfo.InvariantCulture));
			}
		}

		public override bool CanRead => false;

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
			JsonSerializer serializer)
		{
			throw new NotImplementedException("HttpHeaderStyleDateConverter is only for writing");
		}
	}
}
