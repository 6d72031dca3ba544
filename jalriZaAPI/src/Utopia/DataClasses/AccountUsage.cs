/*
 * Usage totals for an account as JSON, where files and data use long counters and users and guests
 * use int.
 */
using Newtonsoft.Json;

namespace jalriZa.API.Utopia.DataClasses
{
	public class AccountUsage
	{
		[JsonProperty("users")]
		public int Users { get; set; }

		[JsonProperty("guests")]
		public int Guests { get; set; }

		[JsonProperty("files")]
		public long Files { get; set; }

		[JsonProperty("data")]
		public long Data { get; set; }
	}
}
