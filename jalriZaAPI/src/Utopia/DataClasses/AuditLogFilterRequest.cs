/*
 * Query for filtering audit logs: an optional paging window (Start, Count), an optional date
 * range, an ordering and a list of usernames.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
	public class AuditLogFilterRequest
	{
		[JsonProperty("start")]
		public int? Start { set; get; }

		[JsonProperty("count")]
		public int? Count { set; get; }

		[JsonProperty("startDate")]
		public DateTime? StartDate { set; get; }

		[JsonProperty("endDate")]
		public DateTime? EndDate { set; get; }

		/// <summary>
		/// Not nullable, so serialization always writes an orderBy value, which is the enum's
		/// default when nothing was set.
		/// </summary>
		[JsonProperty("orderBy")]
		public AuditLogOrderEnum OrderBy { set; get; }

		[JsonProperty("usernames")]
		public List<String> Usernames { set; get; }
	}
}
