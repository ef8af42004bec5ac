using System;
using Autodesk.Extensions;
using Newtonsoft.Json;

namespace Autodesk.Storage.Client.Internals
{
	public class HeaderStringConverter : JsonConverter
	{
		/// <summary>
		/// Accepts every type, so attach it to specific members instead of registering it globally.
		/// </summary>
		public override bool CanConvert(Type objectType)
		{
			return true;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			Check.IsNotNull(writer, nameof(writer));

			// we need to convert to string like this because many headers look like an number (dates) but take both technically strings and number, so numbers can screw up if sent with brackets.
			writer.WriteValue(value?.ToString());
		}

		/// <summary>
		/// Write-only: Json.NET does not call ReadJson when CanRead is false.
		/// </summary>
		public override bool CanRead => false;

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
			JsonSerializer serializer)
		{
			throw new NotImplementedException("HeaderStringConverter is only for writing");
		}
	}
}
