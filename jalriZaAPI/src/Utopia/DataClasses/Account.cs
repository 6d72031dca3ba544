/*
 * Account record exchanged as JSON through Newtonsoft attributes, which map the camelCase wire
 * names onto properties. It carries both an integer Id and a Guid Identifier, and it nests its
 * AccountFeature entries.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using jalriZa.API.Utopia.Enums;

namespace jalriZa.API.Utopia.DataClasses
{
	public class Account
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("identifier")]
		public Guid Identifier { get; set; }

		[JsonProperty("instanceId")]
		public Guid InstanceId { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("status")]
		public AccountStatusEnum Status { get; set; }

		[JsonProperty("accountType")]
		public AccountTypeEnum AccountType { get; set; }

		[JsonProperty("accountStorageType")]
		public PermanentFileStorageTypeEnum StorageType { get; set; }

		[JsonProperty("initialContactEmail")]
		public string InitialContactEmail { get; set; }

		/// <summary>
		/// Each entry's IsAssignable is computed from its FeatureType rather than read from the
		/// JSON.
		/// </summary>
		[JsonProperty("accountFeatures")]
		public List<AccountFeature> AccountFeatures { get; set; }
	}
}
