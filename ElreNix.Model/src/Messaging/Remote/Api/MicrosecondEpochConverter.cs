using System;
using Newtonsoft.Json;

namespace ElreNix.Model.Messaging.Remote.Api
{
	/// <summary>
	/// Reads and writes dates as a count of microseconds since the Unix epoch (UTC). A JSON null
	/// stays null for DateTime? properties.
	/// </summary>
	public class MicrosecondEpochConverter : JsonConverter
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}

			return Epoch.AddTicks(Convert.ToInt64(reader.Value) * (TimeSpan.TicksPerMillisecond / 1000));
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
			{
				writer.WriteNull();
				return;
			}

			writer.WriteValue((((DateTime) value).ToUniversalTime() - Epoch).Ticks / (TimeSpan.TicksPerMillisecond / 1000));
		}
	}
}
