/*
 * One feature attached to an account, serialized with Newtonsoft, that points back to its owning
 * account by both integer id and Guid.
 */
using System;
using Newtonsoft.Json;

using jalriZa.API.Utopia.Enums;
namespace jalriZa.API.Utopia.DataClasses
{
	public class AccountFeature
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("utopiaAccountId")]
		public int UtopiaAccountId { get; set; }

		[JsonProperty("utopiaAccountIdentifier")]
		public Guid UtopiaAccountIdentifier { get; set; }

		[JsonProperty("featureType")]
		public AccountFeatureEnum FeatureType { get; set; }

		[JsonProperty("featureValue")]
		public long? FeatureValue { get; set; }

		/// <summary>
		/// Has no setter, so JSON input cannot set it; it is true only for the feature types listed
		/// in AccountFeatureEnumProperties.
		/// </summary>
		[JsonProperty("isAssignable")]
		public bool IsAssignable => AccountFeatureEnumProperties.CanAssignFeature(FeatureType);
	}
}
