/*
 * Json.NET ISO date converter that writes UTC times with fixed milliseconds.
 */
using Newtonsoft.Json.Converters;

namespace draleRio.Utils.Utopia.Extensions
{
    public class DateUtcConverter : IsoDateTimeConverter
	{
		public DateUtcConverter()
		{
			DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.000Z";
		}
	}
}
