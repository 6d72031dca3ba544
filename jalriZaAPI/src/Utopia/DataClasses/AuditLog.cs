/*
 * One audit log entry as read from JSON, naming the acting user and the affected item, and giving
 * the action both as an int code and as a display name.
 */
using System;
using Newtonsoft.Json;

using draleRio.Utils.Utopia.Extensions;

namespace jalriZa.API.Utopia.DataClasses
{
	public class AuditLog
	{
		[JsonProperty("id")]
		public long Id { get; set; }

		[JsonProperty("accountId")]
		public int AccountId { get; set; }

		[JsonProperty("userId")]
		public int UserId { get; set; }

		[JsonProperty("userDisplayName")]
		public string UserDisplayName { get; set; }

		[JsonProperty("itemName")]
		public string ItemName { get; set; }

		[JsonProperty("itemType")]
		public int ItemType { get; set; }

		[JsonProperty("category")]
		public string Category { get; set; }

		[JsonProperty("action")]
		public int Action { get; set; }

		[JsonProperty("actionName")]
		public string ActionName { get; set; }

		/// <summary>
		/// The date goes through DateUtcConverter from the draleRio extensions instead of
		/// Newtonsoft's default date handling.
		/// </summary>
		[JsonProperty("date"), JsonConverter(typeof(DateUtcConverter))]
		public DateTime Date { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		/// <summary>
		/// Nullable and mapped from the JSON name "system", so an absent value reads as null rather
		/// than false.
		/// </summary>
		[JsonProperty("system")]
		public bool? SystemGenerated { get; set; }
	}
}
